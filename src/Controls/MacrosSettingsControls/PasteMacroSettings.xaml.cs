/*
 * Backs a settings panel for the paste macro in the same staged way. The constructor copies the
 * four paste settings from SettingsManager into a SettingsPasteMacroModel and makes it the
 * DataContext. Radio handlers and Set methods edit only that model, and ApplyButton_Click copies
 * it back. Every paste-type change raises PasteModeChanged with 0 or 1, which splits the paste
 * types into two groups a host can react to. ResetButton_Click writes fixed defaults to
 * SettingsManager without touching the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrateLin.Managers;
using BrateLin.Models;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Controls.MacrosSettingsControls
{
        public partial class PasteMacroSettings
        {
            /// <summary>
            /// Carries 0 for the comments, formats and validation paste types and 1 for every other
            /// type handled here. SetRadioButton and the Checked handlers send the same value for
            /// each type, so a listener gets one answer whether the type came from saved settings
            /// or from a click.
            /// </summary>
            public event Action<int> PasteModeChanged;
            private readonly System.Windows.Forms.Form _form;

            public PasteMacroSettings(System.Windows.Forms.Form form)
            {
                InitializeComponent();
                _form = form;

                SettingsPasteMacroModel = new SettingsPasteMacroModel
                {
                    InsertionFormat = SettingsManager.InsertionFormatSet,
                    PasteOperation  = SettingsManager.PasteOperation,
                    SkipEmptyCells  = SettingsManager.SkipEmptyCells,
                    Transposition   = SettingsManager.Transposition
                };

                // Set as DataContext so that bindings in the view read and write this model.
                // Assigning a new model to the property later does not update DataContext, because
                // the property is a plain auto-property.
                DataContext = SettingsPasteMacroModel;
            }

            public SettingsPasteMacroModel SettingsPasteMacroModel { get; set; }

            /// <summary>
            /// Checks the radio button that matches the model's paste type and raises
            /// PasteModeChanged for it. For example, xlPasteFormats checks FormatRb and sends 0,
            /// while xlPasteValues checks ValuesRb and sends 1. A paste type with no case here
            /// checks nothing and raises nothing. The constructor does not call this method, so the
            /// host must call it for the view to show the saved type.
            /// </summary>
            public void SetRadioButton()
            {
                switch (SettingsPasteMacroModel.InsertionFormat)
                {
                    case XlPasteType.xlPasteValues:
                        ValuesRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteComments:
                        CommentsRb.IsChecked = true;
                        PasteModeChanged?.Invoke(0);
                        break;

                    case XlPasteType.xlPasteFormulas:
                        FormulaRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteFormats:
                        FormatRb.IsChecked = true;
                        PasteModeChanged?.Invoke(0);
                        break;

                    case XlPasteType.xlPasteAll:
                        AllRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteValidation:
                        ValidationRb.IsChecked = true;
                        PasteModeChanged?.Invoke(0);
                        break;

                    case XlPasteType.xlPasteAllExceptBorders:
                        ExceptBordersRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteColumnWidths:
                        ColumnWidthsRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteFormulasAndNumberFormats:
                        FormulaAndNumberRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteValuesAndNumberFormats:
                        ValuesAndNumberFormatsRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteAllUsingSourceTheme:
                        UsingSourceThemeRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;

                    case XlPasteType.xlPasteAllMergingConditionalFormats:
                        MergingConditionalFormatsRb.IsChecked = true;
                        PasteModeChanged?.Invoke(1);
                        break;
                }
            }

            /// <summary>
            /// Each Checked handler from here on records its paste type in the model and raises the
            /// same 0 or 1 that SetRadioButton uses for that type. The handlers are listed in a
            /// different order from the switch, but each type keeps the same value.
            /// </summary>
            private void AllRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteAll;
                PasteModeChanged?.Invoke(1);
            }

            private void ValuesRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteValues;
                PasteModeChanged?.Invoke(1);
            }

            private void FormulaRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteFormulas;
                PasteModeChanged?.Invoke(1);
            }

            private void FormulaAndNumberRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteFormulasAndNumberFormats;
                PasteModeChanged?.Invoke(1);
            }

            /// <summary>
            /// Formats, comments and validation are the only handlers that send 0.
            /// </summary>
            private void FormatRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteFormats;
                PasteModeChanged?.Invoke(0);
            }

            private void ExceptBordersRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteAllExceptBorders;
                PasteModeChanged?.Invoke(1);
            }

            private void MergingConditionalFormatsRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteAllMergingConditionalFormats;
                PasteModeChanged?.Invoke(1);
            }

            private void UsingSourceThemeRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteAllUsingSourceTheme;
                PasteModeChanged?.Invoke(1);
            }

            private void ColumnWidthsRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteColumnWidths;
                PasteModeChanged?.Invoke(1);
            }

            private void CommentsRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteComments;
                PasteModeChanged?.Invoke(0);
            }

            private void ValidationRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteValidation;
                PasteModeChanged?.Invoke(0);
            }

            private void ValuesAndNumberFormatsRbChecked(object sender, RoutedEventArgs e)
            {
                SettingsPasteMacroModel.InsertionFormat = XlPasteType.xlPasteValuesAndNumberFormats;
                PasteModeChanged?.Invoke(1);
            }

            /// <summary>
            /// Commits the four staged values to SettingsManager and does nothing more.
            /// </summary>
            public void ApplyButton_Click()
            {
                SettingsManager.InsertionFormatSet = SettingsPasteMacroModel.InsertionFormat;
                SettingsManager.PasteOperation     = SettingsPasteMacroModel.PasteOperation;
                SettingsManager.SkipEmptyCells     = SettingsPasteMacroModel.SkipEmptyCells;
                SettingsManager.Transposition      = SettingsPasteMacroModel.Transposition;
            }

            /// <summary>
            /// Writes the defaults straight to SettingsManager: paste everything, operation "none",
            /// no skipping of empty cells and no transposition. The model, the DataContext and the
            /// radio buttons keep their old values, so an apply made after this would overwrite the
            /// defaults with those values.
            /// </summary>
            public void ResetButton_Click()
            {
                SettingsManager.InsertionFormatSet = XlPasteType.xlPasteAll;
                SettingsManager.PasteOperation = "none";
                SettingsManager.SkipEmptyCells = false;
                SettingsManager.Transposition = false;
            }

            /// <summary>
            /// These setters only stage values in the model for ApplyButton_Click. The operation
            /// string is stored without any check.
            /// </summary>
            public void SetPasteOperation(string pasteOperation)
            {
                SettingsPasteMacroModel.PasteOperation = pasteOperation;
            }

            public void SetSkipEmptyCells(bool value)
            {
                SettingsPasteMacroModel.SkipEmptyCells = value;
            }

            public void SetTransposition(bool value)
            {
                SettingsPasteMacroModel.Transposition = value;
            }
    }
}
