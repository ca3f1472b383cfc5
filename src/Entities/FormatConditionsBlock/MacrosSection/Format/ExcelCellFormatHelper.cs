/*
 * Defines the format macro's choices as enums and maps them to Excel format strings,
 * settings-window samples and ribbon tooltip names. ExcelCellFormatConverter reads the date, time
 * and fraction tables and inserts the currency samples into its formats, so those samples shape
 * output, not only display. Each dictionary here has exactly one entry per member of its key enum,
 * so any declared member can be looked up; an undeclared numeric value would throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format
{
    /// <summary>
    /// Числовые форматы макроса "Формат" (хранятся в настройках числами: порядок не менять)
    /// </summary>
    public class ExcelCellFormatHelper
    {
        /// <summary>
        /// The converter switches on these: General and any unlisted value give "General", and
        /// AllFormats uses the user's own format text.
        /// </summary>
        public enum ExcelFormat { General, Number, Monetary, Financial, Date, Time, Percentage, Fractional, Exponential, Text, AllFormats }

        /// <summary>
        /// SystemWDMY carries Excel's "[$-x-sysdate]" tag, so that long date follows the system
        /// settings; the other entries are fixed patterns.
        /// </summary>
        public enum DateFormat { SystemWDMY, SystemDMY, DMY, DMonthY, DMonth, MonthY, DMYHM }

        /// <summary>
        /// TotalHMS puts hours in brackets so durations over 24 hours are not wrapped, as its
        /// 37-hour sample shows; MS adds tenths of a second.
        /// </summary>
        public enum TimeFormat { SystemTimeHMS, HM, HMAmPm, HMSAmPm, MS, TotalHMS }

        /// <summary>
        /// Each "?" is a digit placeholder padded with a space; the last six kinds fix the
        /// denominator, e.g. "# ?/4" shows quarters.
        /// </summary>
        public enum FractionalFormat { Simple, TwoDigits, ThreeDigits, Halves, Quarters, Eighths, Sixteenths, Tenths, Hundredths }

        /// <summary>
        /// Keys of CurrencyDesignationExamples; None is the only member mapped to an empty symbol.
        /// </summary>
        public enum CurrencyDesignation { Ruble, None, Dollar, Euro, Yuan, Tenge, Hryvnia, Pound }

        /// <summary>
        /// Chooses how the converter builds the negative section; Usualy adds none.
        /// </summary>
        public enum NegativeNumbersType { Usualy, Red, Aligned, RedMinus }

        /// <summary>
        /// Строки форматов Excel для дат, времени, дробей; обозначения валют и виды отрицательных чисел
        /// </summary>
        public static readonly Dictionary<DateFormat, string> DateFormats = new Dictionary<DateFormat, string>
        {
            [DateFormat.SystemWDMY] = "[$-x-sysdate]dddd, mmmm dd, yyyy",
            [DateFormat.SystemDMY] = "m/d/yyyy",
            [DateFormat.DMY] = "dd.mm.yy",
            [DateFormat.DMonthY] = "d mmmm yyyy",
            [DateFormat.DMonth] = "d mmm",
            [DateFormat.MonthY] = "mmmm yyyy",
            [DateFormat.DMYHM] = "dd.mm.yyyy h:mm",
        };

        /// <summary>
        /// SystemTimeHMS uses Excel's "[$-x-systime]" tag, so it follows the system time settings.
        /// </summary>
        public static readonly Dictionary<TimeFormat, string> TimeFormats = new Dictionary<TimeFormat, string>
        {
            [TimeFormat.SystemTimeHMS] = "[$-x-systime]h:mm:ss",
            [TimeFormat.HM] = "h:mm",
            [TimeFormat.HMAmPm] = "h:mm AM/PM",
            [TimeFormat.HMSAmPm] = "h:mm:ss AM/PM",
            [TimeFormat.MS] = "mm:ss.0",
            [TimeFormat.TotalHMS] = "[h]:mm:ss",
        };

        /// <summary>
        /// The leading "#" shows the whole-number part before the fraction.
        /// </summary>
        public static readonly Dictionary<FractionalFormat, string> FractionalFormats = new Dictionary<FractionalFormat, string>
        {
            [FractionalFormat.Simple] = "# ?/?",
            [FractionalFormat.TwoDigits] = "# ??/??",
            [FractionalFormat.ThreeDigits] = "# ???/???",
            [FractionalFormat.Halves] = "# ?/2",
            [FractionalFormat.Quarters] = "# ?/4",
            [FractionalFormat.Eighths] = "# ?/8",
            [FractionalFormat.Sixteenths] = "# ??/16",
            [FractionalFormat.Tenths] = "# ?/10",
            [FractionalFormat.Hundredths] = "# ??/100",
        };
    }

    /// <summary>
    /// Примеры форматов, которые показывает окно настроек макросов
    /// </summary>
    public static class ExcellCellFormatExamples
    {
        /// <summary>
        /// Fixed Russian sample texts for one moment in time; they are not generated from
        /// DateFormats, so editing a format string leaves its sample unchanged.
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.DateFormat, string> DateExamples { get; } = new Dictionary<ExcelCellFormatHelper.DateFormat, string>
        {
            [ExcelCellFormatHelper.DateFormat.SystemWDMY] = "среда, 14 марта 2012 г.",
            [ExcelCellFormatHelper.DateFormat.SystemDMY] = "14.03.2012",
            [ExcelCellFormatHelper.DateFormat.DMY] = "14.03.12",
            [ExcelCellFormatHelper.DateFormat.DMonthY] = "14 марта 2012 г.",
            [ExcelCellFormatHelper.DateFormat.DMonth] = "14 мар",
            [ExcelCellFormatHelper.DateFormat.MonthY] = "Март 2012",
            [ExcelCellFormatHelper.DateFormat.DMYHM] = "14.03.2012 13:30",
        };

        /// <summary>
        /// Hand-written samples for TimeFormats; the MS sample uses a decimal comma.
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.TimeFormat, string> TimeExamples { get; } = new Dictionary<ExcelCellFormatHelper.TimeFormat, string>
        {
            [ExcelCellFormatHelper.TimeFormat.SystemTimeHMS] = "13:30:55",
            [ExcelCellFormatHelper.TimeFormat.HM] = "13:30",
            [ExcelCellFormatHelper.TimeFormat.HMAmPm] = "1:30 PM",
            [ExcelCellFormatHelper.TimeFormat.HMSAmPm] = "1:30:55 PM",
            [ExcelCellFormatHelper.TimeFormat.MS] = "30:55,2",
            [ExcelCellFormatHelper.TimeFormat.TotalHMS] = "37:30:55",
        };

        /// <summary>
        /// Each entry is a label followed by a sample fraction.
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.FractionalFormat, string> FractionExamples { get; } = new Dictionary<ExcelCellFormatHelper.FractionalFormat, string>
        {
            [ExcelCellFormatHelper.FractionalFormat.Simple] = "Простыми дробями (1/4)",
            [ExcelCellFormatHelper.FractionalFormat.TwoDigits] = "Двухзначными дробями (21/25)",
            [ExcelCellFormatHelper.FractionalFormat.ThreeDigits] = "Трехзначными дробями (312/943)",
            [ExcelCellFormatHelper.FractionalFormat.Halves] = "Половинными долями (1/2)",
            [ExcelCellFormatHelper.FractionalFormat.Quarters] = "Четвертыми долями (2/4)",
            [ExcelCellFormatHelper.FractionalFormat.Eighths] = "Восьмыми долями (4/8)",
            [ExcelCellFormatHelper.FractionalFormat.Sixteenths] = "Шестнадцатыми долями (8/16)",
            [ExcelCellFormatHelper.FractionalFormat.Tenths] = "Десятыми долями (3/10)",
            [ExcelCellFormatHelper.FractionalFormat.Hundredths] = "Сотыми долями (30/100)",
        };

        /// <summary>
        /// Besides being shown, these strings are inserted by the converter as the currency symbol
        /// of the monetary and financial formats.
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.CurrencyDesignation, string> CurrencyDesignationExamples { get; } = new Dictionary<ExcelCellFormatHelper.CurrencyDesignation, string>
        {
            [ExcelCellFormatHelper.CurrencyDesignation.Ruble] = "₽",
            [ExcelCellFormatHelper.CurrencyDesignation.None] = "",
            [ExcelCellFormatHelper.CurrencyDesignation.Dollar] = "$",
            [ExcelCellFormatHelper.CurrencyDesignation.Euro] = "€",
            [ExcelCellFormatHelper.CurrencyDesignation.Yuan] = "¥",
            [ExcelCellFormatHelper.CurrencyDesignation.Tenge] = "₸",
            [ExcelCellFormatHelper.CurrencyDesignation.Hryvnia] = "₴",
            [ExcelCellFormatHelper.CurrencyDesignation.Pound] = "£",
        };

        /// <summary>
        /// Образцы: "-" в начале - отрицательное число; второй и четвёртый окно рисует красным
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.NegativeNumbersType, string> NegativeNumbersTypeExamples { get; } = new Dictionary<ExcelCellFormatHelper.NegativeNumbersType, string>
        {
            [ExcelCellFormatHelper.NegativeNumbersType.Usualy] = "-1234",
            [ExcelCellFormatHelper.NegativeNumbersType.Red] = "1234",
            [ExcelCellFormatHelper.NegativeNumbersType.Aligned] = "-1234",
            [ExcelCellFormatHelper.NegativeNumbersType.RedMinus] = "-1234",
        };
    }

    /// <summary>
    /// Названия форматов для подсказки ленты
    /// </summary>
    public static class ExcelFormatMapping
    {
        /// <summary>
        /// Russian display names, one per ExcelFormat member.
        /// </summary>
        public static Dictionary<ExcelCellFormatHelper.ExcelFormat, string> FormatNames { get; } = new Dictionary<ExcelCellFormatHelper.ExcelFormat, string>
        {
            [ExcelCellFormatHelper.ExcelFormat.General] = "Общий",
            [ExcelCellFormatHelper.ExcelFormat.Number] = "Числовой",
            [ExcelCellFormatHelper.ExcelFormat.Monetary] = "Денежный",
            [ExcelCellFormatHelper.ExcelFormat.Financial] = "Финансовый",
            [ExcelCellFormatHelper.ExcelFormat.Date] = "Дата",
            [ExcelCellFormatHelper.ExcelFormat.Time] = "Время",
            [ExcelCellFormatHelper.ExcelFormat.Percentage] = "Процентный",
            [ExcelCellFormatHelper.ExcelFormat.Fractional] = "Дробный",
            [ExcelCellFormatHelper.ExcelFormat.Exponential] = "Экспоненциальный",
            [ExcelCellFormatHelper.ExcelFormat.Text] = "Текстовый",
            [ExcelCellFormatHelper.ExcelFormat.AllFormats] = "Все форматы",
        };
    }
}
