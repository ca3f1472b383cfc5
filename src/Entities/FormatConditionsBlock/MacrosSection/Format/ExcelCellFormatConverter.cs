/*
 * Builds the Excel number format chosen in the format macro settings and caches it in NumberFormat
 * on the single instance. It is computed at construction and again only on ReInit, so settings
 * changes take effect only after ReInit. Convert picks the pattern by format kind, inserting
 * decimal places and currency symbol, and Negative adds a negative-number section to the number
 * and monetary formats only.
 */
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format
{
    /// <summary>
    /// Строка числового формата Excel из настроек макроса "Формат"
    /// </summary>
    public sealed class ExcelCellFormatConverter
    {
        public static ExcelCellFormatConverter Instance { get; } = new ExcelCellFormatConverter();

        private ExcelCellFormatConverter()
        {
            ReInit();
        }

        public string NumberFormat { get; private set; }

        /// <summary>
        /// Перечитывает настройки формата
        /// </summary>
        public void ReInit()
        {
            NumberFormat = Convert();
        }

        private static string Convert()
        {
            int places = SettingsManager.NumberOfDecimalPlaces;
            // Two places give ".00"; zero or fewer give nothing, so "0" or "#,##0" stays whole.
            string decimals = places > 0 ? "." + new string('0', places) : "";
            string currency = ExcellCellFormatExamples.CurrencyDesignationExamples[SettingsManager.CurrencyDesignation];
            // The symbol is the sample text for the chosen currency; None maps to an empty string
            // and no symbol is appended.
            string symbol = currency.Length > 0 ? " \"" + currency + "\"" : "";

            switch (SettingsManager.ExcelFormatSet)
            {
                case ExcelCellFormatHelper.ExcelFormat.Number:
                    // With separators, two places and red negatives this yields
                    // "#,##0.00;[Red]#,##0.00".
                    return Negative((SettingsManager.SeparatorOfDigitsGroups ? "#,##0" : "0") + decimals);
                case ExcelCellFormatHelper.ExcelFormat.Monetary:
                    // Monetary always groups digits, whatever the separator setting.
                    return Negative("#,##0" + decimals + symbol);
                case ExcelCellFormatHelper.ExcelFormat.Financial:
                    // Four sections: positive; negative; zero; text. Zero shows a quoted dash plus
                    // one "?" per decimal place, e.g. "\"-\"??" for two places.
                    string zero = places > 0 ? "\"-\"" + new string('?', places) : "\"-\"";
                    return $"_-* #,##0{decimals}{symbol}_-;-* #,##0{decimals}{symbol}_-;_-* {zero}{symbol}_-;_-@_-";
                case ExcelCellFormatHelper.ExcelFormat.Date:
                    // Date, time and fraction strings come from the helper tables, which hold an
                    // entry for every member of their enums.
                    return ExcelCellFormatHelper.DateFormats[SettingsManager.DateFormat];
                case ExcelCellFormatHelper.ExcelFormat.Time:
                    return ExcelCellFormatHelper.TimeFormats[SettingsManager.TimeFormat];
                case ExcelCellFormatHelper.ExcelFormat.Percentage:
                    return "0" + decimals + "%";
                case ExcelCellFormatHelper.ExcelFormat.Fractional:
                    return ExcelCellFormatHelper.FractionalFormats[SettingsManager.FractionalFormat];
                case ExcelCellFormatHelper.ExcelFormat.Exponential:
                    return "0" + decimals + "E+00";
                case ExcelCellFormatHelper.ExcelFormat.Text:
                    return "@";
                case ExcelCellFormatHelper.ExcelFormat.AllFormats:
                    // A blank custom format falls back to "General"; any other text is used as is.
                    return string.IsNullOrWhiteSpace(SettingsManager.AllFormats) ? "General" : SettingsManager.AllFormats;
                default:
                    return "General";
            }
        }

        /// <summary>
        /// Вид отрицательных чисел: секция формата для них
        /// </summary>
        private static string Negative(string format)
        {
            // For "0": Red gives "0;[Red]0", Aligned gives "0_ ;-0\ ", RedMinus gives "0;[Red]-0",
            // and the usual type leaves one section, so Excel adds its own minus.
            switch (SettingsManager.NegativeNumbersType)
            {
                case ExcelCellFormatHelper.NegativeNumbersType.Red:
                    return format + ";[Red]" + format;
                case ExcelCellFormatHelper.NegativeNumbersType.Aligned:
                    return format + "_ ;-" + format + "\\ ";
                case ExcelCellFormatHelper.NegativeNumbersType.RedMinus:
                    return format + ";[Red]-" + format;
                default:
                    return format;
            }
        }
    }
}
