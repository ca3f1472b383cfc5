/*
 * Data holders for the settings screens: colours for highlighting and tracing cells, options of
 * the format, paste, fill and axes macros, and the rows of the shortcut table. Only the shortcut
 * row raises change notifications; the other classes raise none, so a bound view does not see
 * later changes made to them.
 */
using System.ComponentModel;
using System.Windows.Media;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Models
{
    /// <summary>
    /// Строка таблицы горячих клавиш: строка-заголовок имеет только название
    /// </summary>
    public class SettingsShortCutModel : INotifyPropertyChanged
    {
        private string _mainCombination;
        private string _additionalKey;
        private string _alarm;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name raises no notification, so renaming a row after binding does not update the view.
        /// </summary>
        public string Name { get; set; }

        public string MainCombination
        {
            get => _mainCombination;
            // Changing either part also notifies Combination, which is derived from both, so a
            // bound view redraws the combined text.
            set { _mainCombination = value; OnPropertyChanged(nameof(MainCombination)); OnPropertyChanged(nameof(Combination)); }
        }

        public string AdditionalKey
        {
            get => _additionalKey;
            set { _additionalKey = value; OnPropertyChanged(nameof(AdditionalKey)); OnPropertyChanged(nameof(Combination)); }
        }

        /// <summary>
        /// The parts are joined with no separator and null counts as empty; for example,
        /// "Ctrl+Shift+" and "K" give "Ctrl+Shift+K", and a heading row with both parts null gives
        /// "".
        /// </summary>
        public string Combination => MainCombination + AdditionalKey;

        public string Alarm
        {
            get => _alarm;
            set { _alarm = value; OnPropertyChanged(nameof(Alarm)); }
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class SettingsColorModel
    {
        public bool CloseAllCurrentWorkbook { get; set; }
        public bool LocalFormulaLanguage { get; set; }
        public bool HighlightCells { get; set; }
        /// <summary>
        /// These colours are WPF System.Windows.Media.Color values, not System.Drawing ones.
        /// </summary>
        public Color RootCellColor { get; set; }
        public Color DependCellColor { get; set; }
        public Color InfluenceCellColor { get; set; }
    }

    public class SettingsFormatMacroModel
    {
        public ExcelCellFormatHelper.ExcelFormat ExcelFormat { get; set; }
        public ExcelCellFormatHelper.DateFormat DateFormat { get; set; }
        public ExcelCellFormatHelper.TimeFormat TimeFormat { get; set; }
        public ExcelCellFormatHelper.FractionalFormat FractionalFormat { get; set; }
        public int NumberOfDecimalPlaces { get; set; }
        public bool SeparatorOfDigitsGroups { get; set; }
        public ExcelCellFormatHelper.CurrencyDesignation CurrencyDesignation { get; set; }
        public ExcelCellFormatHelper.NegativeNumbersType NegativeNumbersType { get; set; }
        public string AllFormats { get; set; }
    }

    public class SettingsPasteMacroModel
    {
        /// <summary>
        /// InsertionFormat holds an interop XlPasteType value, while PasteOperation is free text.
        /// </summary>
        public XlPasteType InsertionFormat { get; set; }
        public string PasteOperation { get; set; }
        public bool SkipEmptyCells { get; set; }
        public bool Transposition { get; set; }
    }

    public class SettingsFillMacroModel
    {
        public Color FillColor { get; set; }
    }

    public class SettingsAxesMacroModel
    {
        public bool AxesBothColors { get; set; }
        public Color AxesColumnColor { get; set; }
        public Color AxesRowColor { get; set; }
    }

    public class SettingsHighlightingCellsModel
    {
        public Color UniqueFormulaColor { get; set; }
        public bool AnalyzeUniqueFormula { get; set; }
        public Color FormulaRefAnotherWorksheetColor { get; set; }
        public Color FormulaRefAnotherWorkbookColor { get; set; }
        public Color FormulaWithoutRefColor { get; set; }
        public Color FormulaCopiedAcrossColor { get; set; }
        public Color FormulaCopiedDownColor { get; set; }
        public Color FormulaCopiedAcrossDownColor { get; set; }
        public Color CellDataValidationColor { get; set; }
        public Color TextLabelColor { get; set; }
        public Color NumberCellColor { get; set; }
        public Color EmptyCellColor { get; set; }
    }
}
