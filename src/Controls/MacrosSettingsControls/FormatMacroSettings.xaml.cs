/*
 * Backs a settings panel for the cell-format macro by keeping every format option in a
 * SettingsFormatMacroModel, which is filled from SettingsManager when the control is created.
 * Radio-button handlers and the public Set methods change only that model. Each format change
 * raises FormatModeChanged with a numeric index so a host can react to the selected mode.
 * ApplyButton_Click copies the model back into SettingsManager and reinitialises
 * ExcelCellFormatConverter, while ResetButton_Click writes fixed defaults into SettingsManager
 * directly. SetRadioButton brings the radio buttons in line with the model; the host has to call
 * it, because the constructor does not check any button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using BrateLin.Managers;
using BrateLin.Models;

namespace BrateLin.Controls.MacrosSettingsControls
{
        public partial class FormatMacroSettings
        {
            /// <summary>
            /// Raised with an index from 0 to 10 that identifies the chosen format, in the same
            /// order as the cases in SetRadioButton: General is 0, Number 1, Date 4 and AllFormats
            /// 10. Both SetRadioButton and the radio handlers send the same number for a given
            /// format, so a listener can key on the number alone, whether the format came from the
            /// saved settings or from a click.
            /// </summary>
            public event Action<int> FormatModeChanged;
            private readonly System.Windows.Forms.Form _form;

            /// <summary>
            /// Takes a snapshot of all nine format settings from SettingsManager. Later edits
            /// change only this snapshot until ApplyButton_Click copies it back, so closing without
            /// applying leaves SettingsManager as it was.
            /// </summary>
            public FormatMacroSettings(System.Windows.Forms.Form form)
            {
                InitializeComponent();
                _form = form;

                SettingsFormatMacroModel = new SettingsFormatMacroModel
                {
                    ExcelFormat             = SettingsManager.ExcelFormatSet,
                    DateFormat              = SettingsManager.DateFormat,
                    TimeFormat              = SettingsManager.TimeFormat,
                    FractionalFormat        = SettingsManager.FractionalFormat,
                    NumberOfDecimalPlaces   = SettingsManager.NumberOfDecimalPlaces,
                    SeparatorOfDigitsGroups = SettingsManager.SeparatorOfDigitsGroups,
                    CurrencyDesignation     = SettingsManager.CurrencyDesignation,
                    NegativeNumbersType     = SettingsManager.NegativeNumbersType,
                    AllFormats              = SettingsManager.AllFormats
                };
            }

            /// <summary>
            /// Working copy edited by the radio handlers and the Set methods. Assigning a new model
            /// here replaces any staged edits.
            /// </summary>
            public SettingsFormatMacroModel SettingsFormatMacroModel { get; set; }

            /// <summary>
            /// Checks the radio button that matches the model's format and raises FormatModeChanged
            /// with that format's index; for example, Date checks DateRb and sends 4. A format
            /// value with no case here checks nothing and raises no event.
            /// </summary>
            public void SetRadioButton()
            {
                switch (SettingsFormatMacroModel.ExcelFormat)
                {
                    case ExcelCellFormatHelper.ExcelFormat.General:
                        GeneralRb.IsChecked   = true;
                        FormatModeChanged?.Invoke(0);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Number:
                        NumberRb.IsChecked    = true;
                        FormatModeChanged?.Invoke(1);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Monetary:
                        MonetaryRb.IsChecked  = true;
                        FormatModeChanged?.Invoke(2);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Financial:
                        FinancialRb.IsChecked = true;
                        FormatModeChanged?.Invoke(3);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Date:
                        DateRb.IsChecked      = true;
                        FormatModeChanged?.Invoke(4);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Time:
                        TimeRb.IsChecked      = true;
                        FormatModeChanged?.Invoke(5);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Percentage:
                        PercentageRb.IsChecked = true;
                        FormatModeChanged?.Invoke(6);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Fractional:
                        FractionalRb.IsChecked = true;
                        FormatModeChanged?.Invoke(7);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Exponential:
                        ExponentialRb.IsChecked = true;
                        FormatModeChanged?.Invoke(8);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.Text:
                        TextRb.IsChecked = true;
                        FormatModeChanged?.Invoke(9);
                        break;
                    case ExcelCellFormatHelper.ExcelFormat.AllFormats:
                        AllFormatsRb.IsChecked = true;
                        FormatModeChanged?.Invoke(10);
                        break;
                }
            }

            /// <summary>
            /// Each Checked handler from here on stores its format in the model and raises the same
            /// index that SetRadioButton uses for it. Nothing reaches SettingsManager until
            /// ApplyButton_Click.
            /// </summary>
            private void GeneralRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.General;
                FormatModeChanged?.Invoke(0);
            }

            private void NumberRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Number;
                FormatModeChanged?.Invoke(1);
            }

            private void MonetaryRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Monetary;
                FormatModeChanged?.Invoke(2);
            }

            private void FinancialRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Financial;
                FormatModeChanged?.Invoke(3);
            }

            private void DateRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Date;
                FormatModeChanged?.Invoke(4);
            }

            private void TimeRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Time;
                FormatModeChanged?.Invoke(5);
            }

            private void PercentageRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Percentage;
                FormatModeChanged?.Invoke(6);
            }

            private void FractionalRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Fractional;
                FormatModeChanged?.Invoke(7);
            }

            private void ExponentialRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Exponential;
                FormatModeChanged?.Invoke(8);
            }

            private void TextRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.Text;
                FormatModeChanged?.Invoke(9);
            }

            private void AllFormatsRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsFormatMacroModel.ExcelFormat = ExcelCellFormatHelper.ExcelFormat.AllFormats;
                FormatModeChanged?.Invoke(10);
            }

            /// <summary>
            /// Commits the staged model to SettingsManager one field at a time. ReInit follows all
            /// nine writes, so the converter is reinitialised once, after the full set is in place.
            /// </summary>
            public void ApplyButton_Click()
            {
                SettingsManager.ExcelFormatSet         = SettingsFormatMacroModel.ExcelFormat;
                SettingsManager.DateFormat             = SettingsFormatMacroModel.DateFormat;
                SettingsManager.TimeFormat             = SettingsFormatMacroModel.TimeFormat;
                SettingsManager.FractionalFormat       = SettingsFormatMacroModel.FractionalFormat;
                SettingsManager.CurrencyDesignation    = SettingsFormatMacroModel.CurrencyDesignation;
                SettingsManager.NegativeNumbersType    = SettingsFormatMacroModel.NegativeNumbersType;
                SettingsManager.NumberOfDecimalPlaces  = SettingsFormatMacroModel.NumberOfDecimalPlaces;
                SettingsManager.SeparatorOfDigitsGroups= SettingsFormatMacroModel.SeparatorOfDigitsGroups;
                SettingsManager.AllFormats             = SettingsFormatMacroModel.AllFormats;
                ExcelCellFormatConverter.Instance.ReInit();
            }

            /// <summary>
            /// Writes the defaults straight to SettingsManager and skips the model: General format,
            /// two decimal places, no digit-group separator, and the listed date, time, fraction,
            /// currency and negative-number choices. The model and the radio buttons keep their
            /// previous values, so a later ApplyButton_Click would write those values back over the
            /// defaults.
            /// </summary>
            public void ResetButton_Click()
            {
                SettingsManager.ExcelFormatSet          = ExcelCellFormatHelper.ExcelFormat.General;
                SettingsManager.DateFormat              = ExcelCellFormatHelper.DateFormat.SystemWDMY;
                SettingsManager.TimeFormat              = ExcelCellFormatHelper.TimeFormat.SystemTimeHMS;
                SettingsManager.FractionalFormat        = ExcelCellFormatHelper.FractionalFormat.Simple;
                SettingsManager.CurrencyDesignation     = ExcelCellFormatHelper.CurrencyDesignation.Ruble;
                SettingsManager.NegativeNumbersType     = ExcelCellFormatHelper.NegativeNumbersType.Usualy;
                SettingsManager.NumberOfDecimalPlaces   = 2;
                SettingsManager.SeparatorOfDigitsGroups = false;
                SettingsManager.AllFormats              = "";
                // Reinitialises the converter after every default has been written, in the same
                // way as ApplyButton_Click.
                ExcelCellFormatConverter.Instance.ReInit();
            }

            /// <summary>
            /// These setters only stage a value in the model for ApplyButton_Click. None of them
            /// checks its argument, so a value such as a negative count of decimal places is stored
            /// as given.
            /// </summary>
            public void SetNumberOfDecimalPlaces(int value)
            {
                SettingsFormatMacroModel.NumberOfDecimalPlaces = value;
            }

            public void SetSeparatorOfDigitsGroups(bool value)
            {
                SettingsFormatMacroModel.SeparatorOfDigitsGroups = value;
            }

            public void SetDateFormat(ExcelCellFormatHelper.DateFormat key)
            {
                SettingsFormatMacroModel.DateFormat = key;
            }

            public void SetTimeFormat(ExcelCellFormatHelper.TimeFormat key)
            {
                SettingsFormatMacroModel.TimeFormat = key;
            }

            public void SetFractionalFormat(ExcelCellFormatHelper.FractionalFormat key)
            {
                SettingsFormatMacroModel.FractionalFormat = key;
            }

            public void SetCurrencyDesignation(ExcelCellFormatHelper.CurrencyDesignation key)
            {
                SettingsFormatMacroModel.CurrencyDesignation = key;
            }

            public void SetNegativeNumbersType(ExcelCellFormatHelper.NegativeNumbersType key)
            {
                SettingsFormatMacroModel.NegativeNumbersType = key;
            }

            public void SetAllFormats(string value)
            {
                SettingsFormatMacroModel.AllFormats = value;
            }
        }
}
