/*
 * Keeps the add-in's user settings as static properties with built-in defaults, stores them as one
 * JSON string under a per-user registry key, and binds keyboard shortcuts to macros through
 * Excel's OnKey. To save, every static value is copied into a new SettingsWrapper and serialized.
 * To load, the JSON is deserialized into a SettingsWrapper, copied back into the statics, and all
 * hotkeys are rebound. CreateDefaultSettingsIfNotExist reshapes the stored JSON to the current key
 * set, so added or removed settings still deserialize. Hotkey properties have private setters, so
 * the Update...Hotkey methods are the public way to change them; each moves the Excel binding
 * before storing the new key string.
 */
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace BrateLin.Managers
{
    /// <summary>
    /// All members are static, so there is one settings state per loaded add-in. The property
    /// initializers are the built-in defaults. ResetAllSettings repeats them by hand, so a changed
    /// default has to be edited in both places.
    /// </summary>
    static class SettingsManager // для сделанных без интерфейса настроек
    {
        /// <summary>
        /// The System.Drawing namespace is spelled out because, inside this class, the short name
        /// ColorConverter resolves to the nested JSON converter below. This field must stay above
        /// the color properties: static initializers run in text order, and those properties call
        /// it while initializing, so placed later it would still be null.
        /// </summary>
        private static System.Drawing.ColorConverter _colorConverter = new System.Drawing.ColorConverter();

        /// <summary>
        /// Name of the registry value, inside the key from GetRegistryProgramPath, that holds the
        /// whole serialized settings JSON.
        /// </summary>
        public static string RegKeySettings { get; } = "Settings";
        public static string RegKeyLicense { get; } = "License";
        
        // SettingsMacrosThisFile.cs
        public static bool FirstLaunch { get; set; } = true;
        public static bool useWpfForms = true; // форма, определяющая цвета заливки (если false, то запуск формы с настройками цветов, иначе этот параметр инициализируется в самой форме)
        /// <summary>
        /// Default colors are parsed from hex strings once, at type initialization.
        /// ResetAllSettings parses the same strings again.
        /// </summary>
        public static Color RootCellColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#FFBABE");
        public static Color InfluenceCellColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#8AF7EA");
        public static Color DependCellColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#FFFDC7");
        public static bool HighlitingCellsSet { get; set; } = true;
        public static bool LocalFormulaLanguageSet { get; set; } = true;
        public static bool CloseAllCurrentWorkbookSet { get; set; } = false; // true - закрывать только информационные окна с формулами, открытыми в текущей книге, false - закрыть все открытые формулы
        /// <summary>
        /// Hotkey strings use Excel OnKey notation, where ^, + and % stand for Ctrl, Shift and Alt.
        /// The setter is private, so changes go through UpdateInfluenceFormulaHotkey, which also
        /// moves the Excel binding.
        /// </summary>
        public static string InfluenceFormulaHotkey { get; private set; } = "^e";
        public static string DependFormulaHotkey { get; private set; } = "^d";
        public static string CloseAllDescribeFormulaWindowsHotkey { get; private set; } = "^+e";

        // BrateLin.Format.cs 
        public static ExcelCellFormatHelper.ExcelFormat ExcelFormatSet { get; set; } = ExcelCellFormatHelper.ExcelFormat.General;
        public static int NumberOfDecimalPlaces { get; set; } = 2; // Количество десятичных знаков после запятой (Применяется для числовых форматов: Числовой, Денежный, Денежный (бухгалтерский), Процентный, Научный)
        public static bool SeparatorOfDigitsGroups { get; set; } = false; // Разделитель групп разрядов (Применяется для числового и денежного форматов)
        public static ExcelCellFormatHelper.DateFormat DateFormat { get; set; } = ExcelCellFormatHelper.DateFormat.SystemWDMY;
        public static ExcelCellFormatHelper.TimeFormat TimeFormat { get; set; } = ExcelCellFormatHelper.TimeFormat.SystemTimeHMS;
        public static ExcelCellFormatHelper.FractionalFormat FractionalFormat { get; set; } = ExcelCellFormatHelper.FractionalFormat.Simple; // Применяется для дробного формата
        public static ExcelCellFormatHelper.CurrencyDesignation CurrencyDesignation { get; set; } = ExcelCellFormatHelper.CurrencyDesignation.Ruble; // Применяется для денежного и бухгалтерского формата
        public static ExcelCellFormatHelper.NegativeNumbersType NegativeNumbersType { get; set; } = ExcelCellFormatHelper.NegativeNumbersType.Usualy; // Применяется для денежного формата
        public static string AllFormats { get; set; } = "";
        public static string FormatMacroHotkey { get; private set; } = "^+a";

        // BrateLin.Insert.cs
        public static XlPasteType InsertionFormatSet { get; set; } = XlPasteType.xlPasteAll; // 0 - xlPasteAll, 4231 - xlPasteAllUsingSourceTheme, 4230 - xlPasteAllExceptBorders, 5 - xlPasteFormats, 4122 - xlPasteFormulas, 4131 - xlPasteFormulasAndNumberFormats, 17 - xlPasteValues, 4133 - xlPasteValuesAndNumberFormats, 18 - xlPasteColumnWidths, 12 - xlPasteComments, 7 - xlPasteValidation, 11 - xlPasteBorders
        // xlPasteFormulasAndNumberFormats - не работает в .NET взаимодействии
        // xlPasteValuesAndNumberFormats - не работает в .NET взаимодействии
        public static string PasteOperation { get; set; } = "none"; // none - обычный, Multiply - умножить, Divide - разделить, Add - сложить, Subtract - вычесть
        public static bool SkipEmptyCells { get; set; } = false; // пропускать пустые ячейки
        public static bool Transposition { get; set; } = false;
        public static string PasteMacroHotkey { get; private set; } = "^+s";

        // BrateLin.Fill.cs
        public static Color FillColorSet { get; set; } = Color.LightYellow;
        public static string FillMacroHotkey { get; private set; } = "^+d";

        // BrateLin.AxisInflAnalyze.cs
        private static bool _axesBothColorSet = false;
        /// <summary>
        /// Raised only by the AxesBothColorSet setter, only when the value actually changes, with
        /// the new value as argument. It therefore also fires when
        /// SettingsWrapper.UpdateStaticClass or ResetAllSettings write a different value.
        /// </summary>
        public static event Action<bool>? AxesBothColorSetChanged;
        public static bool AxesBothColorSet
        {
            get => _axesBothColorSet;
            set
            {
                // Equal writes are ignored so subscribers are not notified of no-op assignments,
                // such as UpdateStaticClass writing back an unchanged value on every load.
                if (_axesBothColorSet != value)
                {
                    _axesBothColorSet = value;
                    AxesBothColorSetChanged?.Invoke(value);
                }
            }
        }

        public static Color AxesColumnColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#B1FFC4");
        public static Color AxesRowColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#FFDEF5");
        public static string AxisMacroHotkey { get; private set; } = "^+f";

        // BrateLin.RemoveExternalLinks.cs
        public static bool RemoveLinksQueryTableSet { get; set; } = false;
        public static bool RemoveLinksPowerQuerySet { get; set; } = false;
        public static bool ForceAllStyles { get; set; } = false;
        public static bool HideAllNamedRanges { get; set; } = false;
        public static bool DeleteAllRangesWithExternalRefernces { get; set; } = false;
        public static string RemoveExternalLinksMacroHotkey { get; private set; } = "^+g";

        // BrateLin.Analyze/WeightAnalyze.cs
        public static string HighlightingCellsHotkey { get; private set; } = "^+%a";
        public static Color UniqueFormulaColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#DBFFB7");
        public static bool AnalyzeUniqueFormulaSet { get; set; } = true;
		public static Color FormulaRefAnotherWorksheetColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#FFDBAE");
        public static Color FormulaRefAnotherWorkbookColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#FFFDC7");
        public static Color FormulaWithoutRefColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#DED6D2");
        public static Color FormulaCopiedAcrossColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#97C2FF");
        public static Color FormulaCopiedDownColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#E7CAFF");
        public static Color FormulaCopiedAcrossDownColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#B2BCFF");
        public static Color CellDataValidationColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#A5E9F6");
        public static Color TextLabelColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#00FFFFFE");
        public static Color NumberCellColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#CBCCD4");
        public static Color EmptyCellColorSet { get; set; } = (Color)_colorConverter.ConvertFromString("#00FFFFFE");
        public static string WeightAnalyzeHotkey { get; private set; } = "^+%d";

        // Старая секция настроек
        private static string _version = string.Empty;
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        };

        /// <summary>
        /// Serializable mirror of the static properties. A static class cannot be passed to
        /// JsonConvert, so saving and loading copy values through an instance of this class. A
        /// setting is persisted only if it has a property here and a line in both
        /// UpdateFromStaticClass and UpdateStaticClass. Color properties get JSON names without the
        /// Set suffix and are written as integers by the nested ColorConverter. All other
        /// properties use their C# names as JSON keys.
        /// </summary>
        private class SettingsWrapper
        {            
            /// <summary>
            /// FirstLaunch is persisted, so a stored value replaces the true initializer on load.
            /// </summary>
            public bool FirstLaunch { get; set; }
            /// <summary>
            /// The JSON key is RootCellColor, not the property name. Stored settings and the merge
            /// in CreateDefaultSettingsIfNotExist match on this key, so renaming it would make the
            /// merge drop the saved value and substitute the current default.
            /// </summary>
            [JsonProperty("RootCellColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color RootCellColorSet { get; set; }

            [JsonProperty("InfluenceCellColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color InfluenceCellColorSet { get; set; }

            [JsonProperty("DependCellColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color DependCellColorSet { get; set; }
            public bool HighlitingCellsSet { get; set; }
            public bool LocalFormulaLanguageSet { get; set; }
            public bool CloseAllCurrentWorkbookSet { get; set; }
            /// <summary>
            /// Starts as an empty string so a new wrapper holds no null hotkeys. Deserialization or
            /// UpdateFromStaticClass overwrites it.
            /// </summary>
            public string InfluenceFormulaHotkey { get; set; } = "";
            public string DependFormulaHotkey { get; set; } = "";
            public string CloseAllDescribeFormulaWindowsHotkey { get; set; } = "";
            /// <summary>
            /// Enums here are written as their numeric values, since no string enum converter is
            /// applied. Renumbering an enum member changes what already stored settings mean.
            /// </summary>
            public ExcelCellFormatHelper.ExcelFormat ExcelFormatSet { get; set; }
            /// <summary>
            /// Restored as stored, with no range check at this level.
            /// </summary>
            public int NumberOfDecimalPlaces { get; set; }
            public bool SeparatorOfDigitsGroups { get; set; }
            public ExcelCellFormatHelper.DateFormat DateFormat { get; set; }
            public ExcelCellFormatHelper.TimeFormat TimeFormat { get; set; }            
            public ExcelCellFormatHelper.FractionalFormat FractionalFormat { get; set; }
            public ExcelCellFormatHelper.CurrencyDesignation CurrencyDesignation { get; set; }
            public ExcelCellFormatHelper.NegativeNumbersType NegativeNumbersType { get; set; }
            public string AllFormats { get; set; }
            public string FormatMacroHotkey { get; set; } = "";
            public XlPasteType InsertionFormatSet { get; set; } 
            public string PasteOperation { get; set; }
            public bool SkipEmptyCells { get; set; }
            public bool Transposition { get; set; }
            public string PasteMacroHotkey { get; set; } = "";
            [JsonProperty("FillColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FillColorSet { get; set; }
            public string FillMacroHotkey { get; set; } = "";
            /// <summary>
            /// Written back through the static setter, so restoring it can raise
            /// AxesBothColorSetChanged.
            /// </summary>
            public bool AxesBothColorSet { get; set; }
            [JsonProperty("AxesColumnColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color AxesColumnColorSet { get; set; }
            [JsonProperty("AxesRowColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color AxesRowColorSet { get; set; }
            public string AxisMacroHotkey { get; set; } = "";
            public bool RemoveLinksQueryTableSet { get; set; }
            public bool RemoveLinksPowerQuerySet { get; set; }
            public bool ForceAllStyles { get; set; }
            public bool HideAllNamedRanges { get; set; }
            public bool DeleteAllRangesWithExternalRefernces { get; set; }
            public string RemoveExternalLinksMacroHotkey { get; set; } = "";
            public string HighlightingCellsHotkey { get; set; } = "";
            [JsonProperty("UniqueFormulaColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color UniqueFormulaColorSet { get; set; }
            public bool AnalyzeUniqueFormulaSet { get; set; }
			[JsonProperty("FormulaRefAnotherWorksheetColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaRefAnotherWorksheetColorSet { get; set; }

            [JsonProperty("FormulaRefAnotherWorkbookColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaRefAnotherWorkbookColorSet { get; set; }

            [JsonProperty("FormulaWithoutRefColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaWithoutRefColorSet { get; set; }

            [JsonProperty("FormulaCopiedAcrossColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaCopiedAcrossColorSet { get; set; }

            [JsonProperty("FormulaCopiedDownColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaCopiedDownColorSet { get; set; }

            [JsonProperty("FormulaCopiedAcrossDownColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color FormulaCopiedAcrossDownColorSet { get; set; }

            [JsonProperty("CellDataValidationColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color CellDataValidationColorSet { get; set; }

            [JsonProperty("TextLabelColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color TextLabelColorSet { get; set; }

            [JsonProperty("NumberCellColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color NumberCellColorSet { get; set; }

            [JsonProperty("EmptyCellColor")]
            [JsonConverter(typeof(ColorConverter))]
            public Color EmptyCellColorSet { get; set; }

            public string WeightAnalyzeHotkey { get; set; } = "";
            /// <summary>
            /// Takes a snapshot of the current static values. SaveSettings and
            /// CreateDefaultSettingsIfNotExist call it on a new instance before serializing.
            /// LoadSettings calls it to keep a copy of the pre-load state as a fallback.
            /// </summary>
            public void UpdateFromStaticClass()
            {
                FirstLaunch = SettingsManager.FirstLaunch;
                RootCellColorSet = SettingsManager.RootCellColorSet;
                InfluenceCellColorSet = SettingsManager.InfluenceCellColorSet;
                DependCellColorSet = SettingsManager.DependCellColorSet;
                HighlitingCellsSet = SettingsManager.HighlitingCellsSet;
                LocalFormulaLanguageSet = SettingsManager.LocalFormulaLanguageSet;
                CloseAllCurrentWorkbookSet = SettingsManager.CloseAllCurrentWorkbookSet;
                InfluenceFormulaHotkey = SettingsManager.InfluenceFormulaHotkey;
                DependFormulaHotkey = SettingsManager.DependFormulaHotkey;
                CloseAllDescribeFormulaWindowsHotkey = SettingsManager.CloseAllDescribeFormulaWindowsHotkey;
                FormatMacroHotkey = SettingsManager.FormatMacroHotkey;
                ExcelFormatSet = SettingsManager.ExcelFormatSet;
                NumberOfDecimalPlaces = SettingsManager.NumberOfDecimalPlaces;
                SeparatorOfDigitsGroups = SettingsManager.SeparatorOfDigitsGroups;
                DateFormat = SettingsManager.DateFormat;
                TimeFormat = SettingsManager.TimeFormat;
                FractionalFormat = SettingsManager.FractionalFormat;
                CurrencyDesignation = SettingsManager.CurrencyDesignation;
                NegativeNumbersType = SettingsManager.NegativeNumbersType;
                AllFormats = SettingsManager.AllFormats;
                PasteMacroHotkey = SettingsManager.PasteMacroHotkey;
                InsertionFormatSet = SettingsManager.InsertionFormatSet;
                PasteOperation = SettingsManager.PasteOperation;
                SkipEmptyCells = SettingsManager.SkipEmptyCells;
                Transposition = SettingsManager.Transposition;
                FillMacroHotkey = SettingsManager.FillMacroHotkey;
                FillColorSet = SettingsManager.FillColorSet;
                AxisMacroHotkey = SettingsManager.AxisMacroHotkey;
                AxesBothColorSet = SettingsManager.AxesBothColorSet;
                AxesColumnColorSet = SettingsManager.AxesColumnColorSet;
                AxesRowColorSet = SettingsManager.AxesRowColorSet;
                RemoveExternalLinksMacroHotkey = SettingsManager.RemoveExternalLinksMacroHotkey;
                RemoveLinksQueryTableSet = SettingsManager.RemoveLinksQueryTableSet;
                RemoveLinksPowerQuerySet = SettingsManager.RemoveLinksPowerQuerySet;
                ForceAllStyles = SettingsManager.ForceAllStyles;
                HideAllNamedRanges = SettingsManager.HideAllNamedRanges;
                DeleteAllRangesWithExternalRefernces = SettingsManager.DeleteAllRangesWithExternalRefernces;
                HighlightingCellsHotkey = SettingsManager.HighlightingCellsHotkey;
                UniqueFormulaColorSet = SettingsManager.UniqueFormulaColorSet;
                AnalyzeUniqueFormulaSet = SettingsManager.AnalyzeUniqueFormulaSet;
				FormulaRefAnotherWorksheetColorSet = SettingsManager.FormulaRefAnotherWorksheetColorSet;
                FormulaRefAnotherWorkbookColorSet = SettingsManager.FormulaRefAnotherWorkbookColorSet;
                FormulaWithoutRefColorSet = SettingsManager.FormulaWithoutRefColorSet;
                FormulaCopiedAcrossColorSet = SettingsManager.FormulaCopiedAcrossColorSet;
                FormulaCopiedDownColorSet = SettingsManager.FormulaCopiedDownColorSet;
                FormulaCopiedAcrossDownColorSet = SettingsManager.FormulaCopiedAcrossDownColorSet;
                CellDataValidationColorSet = SettingsManager.CellDataValidationColorSet;
                TextLabelColorSet = SettingsManager.TextLabelColorSet;
                NumberCellColorSet = SettingsManager.NumberCellColorSet;
                EmptyCellColorSet = SettingsManager.EmptyCellColorSet;
                WeightAnalyzeHotkey = SettingsManager.WeightAnalyzeHotkey;
            }
            /// <summary>
            /// Assigns every property back into the static class in this order. Hotkey properties
            /// go straight through their private setters, which makes no OnKey call, so Excel keeps
            /// the old bindings until InitializeShortcuts runs. The AxesBothColorSet assignment can
            /// raise its event partway through, before the later properties are written.
            /// </summary>
            public void UpdateStaticClass()
            {
                SettingsManager.FirstLaunch = FirstLaunch;
                SettingsManager.RootCellColorSet = RootCellColorSet;
                SettingsManager.InfluenceCellColorSet = InfluenceCellColorSet;
                SettingsManager.DependCellColorSet = DependCellColorSet;
                SettingsManager.HighlitingCellsSet = HighlitingCellsSet;
                SettingsManager.LocalFormulaLanguageSet = LocalFormulaLanguageSet;
                SettingsManager.CloseAllCurrentWorkbookSet = CloseAllCurrentWorkbookSet;
                SettingsManager.InfluenceFormulaHotkey = InfluenceFormulaHotkey;
                SettingsManager.DependFormulaHotkey = DependFormulaHotkey;
                SettingsManager.CloseAllDescribeFormulaWindowsHotkey = CloseAllDescribeFormulaWindowsHotkey;
                SettingsManager.FormatMacroHotkey = FormatMacroHotkey;
                SettingsManager.ExcelFormatSet = ExcelFormatSet;
                SettingsManager.NumberOfDecimalPlaces = NumberOfDecimalPlaces;
                SettingsManager.SeparatorOfDigitsGroups = SeparatorOfDigitsGroups;
                SettingsManager.DateFormat = DateFormat;
                SettingsManager.TimeFormat = TimeFormat;
                SettingsManager.FractionalFormat = FractionalFormat;
                SettingsManager.CurrencyDesignation = CurrencyDesignation;
                SettingsManager.NegativeNumbersType = NegativeNumbersType;
                SettingsManager.AllFormats = AllFormats;
                SettingsManager.PasteMacroHotkey = PasteMacroHotkey;
                SettingsManager.InsertionFormatSet = InsertionFormatSet;
                SettingsManager.PasteOperation = PasteOperation;
                SettingsManager.SkipEmptyCells = SkipEmptyCells;
                SettingsManager.Transposition = Transposition;
                SettingsManager.FillMacroHotkey = FillMacroHotkey;
                SettingsManager.FillColorSet = FillColorSet;
                SettingsManager.AxisMacroHotkey = AxisMacroHotkey;
                SettingsManager.AxesBothColorSet = AxesBothColorSet;
                SettingsManager.AxesColumnColorSet = AxesColumnColorSet;
                SettingsManager.AxesRowColorSet = AxesRowColorSet;
                SettingsManager.RemoveExternalLinksMacroHotkey = RemoveExternalLinksMacroHotkey;
                SettingsManager.RemoveLinksQueryTableSet = RemoveLinksQueryTableSet;
                SettingsManager.RemoveLinksPowerQuerySet = RemoveLinksPowerQuerySet;
                SettingsManager.ForceAllStyles = ForceAllStyles;
                SettingsManager.HideAllNamedRanges = HideAllNamedRanges;
                SettingsManager.DeleteAllRangesWithExternalRefernces = DeleteAllRangesWithExternalRefernces;
                SettingsManager.HighlightingCellsHotkey = HighlightingCellsHotkey;
                SettingsManager.UniqueFormulaColorSet = UniqueFormulaColorSet;
                SettingsManager.AnalyzeUniqueFormulaSet = AnalyzeUniqueFormulaSet;
				SettingsManager.FormulaRefAnotherWorksheetColorSet = FormulaRefAnotherWorksheetColorSet;
                SettingsManager.FormulaRefAnotherWorkbookColorSet = FormulaRefAnotherWorkbookColorSet;
                SettingsManager.FormulaWithoutRefColorSet = FormulaWithoutRefColorSet;
                SettingsManager.FormulaCopiedAcrossColorSet = FormulaCopiedAcrossColorSet;
                SettingsManager.FormulaCopiedDownColorSet = FormulaCopiedDownColorSet;
                SettingsManager.FormulaCopiedAcrossDownColorSet = FormulaCopiedAcrossDownColorSet;
                SettingsManager.CellDataValidationColorSet = CellDataValidationColorSet;
                SettingsManager.TextLabelColorSet = TextLabelColorSet;
                SettingsManager.NumberCellColorSet = NumberCellColorSet;
                SettingsManager.EmptyCellColorSet = EmptyCellColorSet;
                SettingsManager.WeightAnalyzeHotkey = WeightAnalyzeHotkey;
            }
        }
        /// <summary>
        /// Newtonsoft converter that stores a Color as one signed 32-bit ARGB integer, attached per
        /// property by the JsonConverter attributes on SettingsWrapper. After a round trip, a named
        /// color such as Color.LightYellow comes back as an unnamed color with the same ARGB value.
        /// System.Drawing's Color equality takes naming into account, so == against the named
        /// constant is false even though ToArgb matches.
        /// </summary>
        public class ColorConverter : JsonConverter
        {
            /// <summary>
            /// Claims only the exact System.Drawing.Color type.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Color);
            }

            /// <summary>
            /// Reads JSON null as Color.Empty and an integer as packed ARGB. Any other token, such
            /// as a hex string, throws JsonException, which aborts deserialization of the whole
            /// SettingsWrapper.
            /// </summary>
            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return Color.Empty;
                }
                else if (reader.TokenType == JsonToken.Integer)
                {
                    // Newtonsoft reports JSON integers as a wider type, so Convert.ToInt32 narrows
                    // it. An opaque color has its alpha byte in the top bits, so ToArgb yields a
                    // negative number. That negative number is stored and converts back to the
                    // same bits here.
                    return Color.FromArgb(Convert.ToInt32(reader.Value));
                }

                throw new JsonException("Invalid color value.");
            }

            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            {
                if (value is Color color)
                {
                    // Mirror of ReadJson: the color becomes the same integer that Color.FromArgb
                    // accepts back.
                    writer.WriteValue(color.ToArgb());
                }
            }
        }

        /// <summary>
        /// Computed once and cached in _version. It tries the registry value named Version under
        /// the program key, then the assembly's AssemblyInformationalVersionAttribute, then the
        /// literal 0.0.0.0. Registry exceptions are swallowed, so a failed read falls through to
        /// the attribute.
        /// </summary>
        public static string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_version))
                {
                    string? version = null;
                    // GetRegistryProgramPath uses CreateSubKey, so merely reading the version
                    // creates the program key when it does not exist yet.
                    using (RegistryKey? registryKey = GetRegistryProgramPath())
                    {
                        try
                        {
                            // A value stored with a non-string registry type becomes null through
                            // the as cast and is handled like a missing value.
                            version = registryKey?.GetValue(nameof(SettingsManager.Version)) as string;
                        }
                        catch
                        {
                        }
                    }

                    if (version == null)
                    {
                        // Получаем из AssemblyInformationalVersionAttribute (или другого атрибута с информацией о версии вашей сборки)
                        var versionAttribute = Assembly.GetAssembly(typeof(SettingsManager)).CustomAttributes.FirstOrDefault(x => x.AttributeType.Name == nameof(AssemblyInformationalVersionAttribute));
                        // The attribute is matched by type name, and its first constructor
                        // argument is taken as the version text. With no such attribute,
                        // versionAttribute is null and version stays null.
                        version = versionAttribute?.ConstructorArguments[0].Value as string;
                    }

                    // The fallback guarantees a non-empty cache, so later reads skip the registry
                    // and the assembly scan.
                    _version = version ?? "0.0.0.0";
                }

                return _version;
            }
        }
        /// <summary>
        /// Returns an open, writable key, not a path string: HKEY_CURRENT_USER\SOFTWARE\ plus the
        /// executing assembly's name up to its first dot. For example, an assembly named A.B.C maps
        /// to SOFTWARE\A, and a name with no dot is used whole. CreateSubKey creates the key when
        /// missing and opens it otherwise. Callers still check for null and dispose the key with
        /// using.
        /// </summary>
        public static RegistryKey? GetRegistryProgramPath()
        {
            string nameRegKeyProgram = Assembly.GetExecutingAssembly().GetName().Name.Split('.').FirstOrDefault();
            return Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + nameRegKeyProgram, true);
        }
        /// <summary>
        /// Reconciles the stored JSON with the in-memory settings. With no stored value, it just
        /// saves the current state. Otherwise it makes the stored JSON's key set equal the current
        /// SettingsWrapper keys, deserializes and applies it, and writes it back. Hotkey values
        /// change only in memory here; no OnKey call is made, so Excel's bindings are not refreshed
        /// by this method.
        /// </summary>
        public static void CreateDefaultSettingsIfNotExist()
        {
            using (RegistryKey? registryKey = GetRegistryProgramPath())
            {
                if (registryKey is not null)
                {
                    // Чтение данных настроек
                    string? oldSettingsValue = registryKey.GetValue(RegKeySettings) as string;
                    // Closed right after reading because SaveSettings later opens its own handle
                    // through GetRegistryProgramPath. Disposing the already closed key at the end
                    // of the using block is harmless.
                    registryKey.Close();

                    // These defaults are whatever the static properties hold at this moment, which
                    // are the initializer values if nothing has changed them yet.
                    SettingsWrapper defaultSettings = new SettingsWrapper();
                    defaultSettings.UpdateFromStaticClass();

                    // Serialized through the same attributes as SaveSettings, so its keys are the
                    // JSON names that SaveSettings writes, such as RootCellColor.
                    string defaultSettingsValue = JsonConvert.SerializeObject(defaultSettings);

                    if (oldSettingsValue is null)
                    {
                        // Если настроек в реестре нет, создаем новый ключ с настройками
                        SaveSettings();
                    }
                    else
                    {
                        // Добавляем недостающие параметры в oldSettingsValue, используя значения по умолчанию из defaultSettingsValue
                        // Чтобы при добавлении нового параметра программа не пыталась его найти у пользователя в настройках, вместо чего настройки невозможно десериализовать 
                        JObject savedSettings = JObject.Parse(oldSettingsValue);
                        // Both sides are parsed as JObjects so keys can be compared and patched
                        // without going through SettingsWrapper.
                        JObject defaults = JObject.Parse(defaultSettingsValue);

                        // Находим параметры, которые есть в savedSettings, но отсутствуют в defaults
                        var keysToRemove = savedSettings.Properties().Where(p => !defaults.ContainsKey(p.Name)).Select(p => p.Name).ToList();

                        // Удаляем эти параметры из savedSettings
                        foreach (var key in keysToRemove)
                        {
                            // The names were first gathered into a list with ToList because
                            // removing properties while enumerating Properties() would break that
                            // enumeration.
                            savedSettings.Remove(key);
                        }

                        // Example: stored {"FirstLaunch":false,"OldKey":1} and defaults
                        // {"FirstLaunch":true,"FillColor":123} become
                        // {"FirstLaunch":false,"FillColor":123}. OldKey is dropped, FirstLaunch
                        // keeps the stored value, and FillColor takes the default.
                        foreach (var property in defaults.Properties())
                        {
                            if (!savedSettings.ContainsKey(property.Name))
                            {
                                savedSettings[property.Name] = property.Value;
                            }
                        }
                        // A stored value of the wrong JSON type, such as a string for a color,
                        // still makes this throw. The exception is not caught in this method.
                        SettingsWrapper settings = JsonConvert.DeserializeObject<SettingsWrapper>(savedSettings.ToString(Formatting.None));
                        if (settings != null)
                        {
                            // Applies the merged values to the static properties.
                            settings.UpdateStaticClass();
                        }

                        // Writes the reconciled set back, so the registry now holds exactly the
                        // current key set.
                        SaveSettings();
                    }
                }
            }
        }
        /// <summary>
        /// Returns all ten hotkeys to their built-in strings, with each Update method moving its
        /// Excel binding, and then saves. LoadSettings then reads the just-saved JSON and runs
        /// InitializeShortcuts, which binds all ten keys once more.
        /// </summary>
        public static void SetDefaultShortCutsSettings()
        {
            UpdateInfluenceFormulaHotkey("^e");
            UpdateDependFormulaHotkey("^d");
            UpdateCloseAllDescribeFormulaWindowsHotkey("^+e");

            UpdateFormatMacroHotkey("^+a");
            UpdatePasteMacroHotkey("^+s");
            UpdateFillMacroHotkey("^+d");
            UpdateAxisMacroHotkey("^+f");
            UpdateRemoveExternalLinksMacroHotkey("^+g");
            UpdateHighlightingCellsHotkey("^+%a");
            UpdateWeightAnalyzeHotkey("^+%d");

            SaveSettings();
            LoadSettings();
        }
        /// <summary>
        /// Reads the stored JSON, applies it to the static properties and rebinds every hotkey. A
        /// missing or empty value leaves the in-memory settings as they are. The fallback snapshot
        /// is the state at entry, not the initializer defaults. Only errors from applying values
        /// and binding keys are caught. A deserialization error passes to the caller once the
        /// finally block has closed the key.
        /// </summary>
        public static void LoadSettings()
        { 
            using (RegistryKey? registryKey = GetRegistryProgramPath())
            {
                if (registryKey != null)
                {
                    try
                    {
                        SettingsWrapper defaultSettings = new SettingsWrapper();
                        defaultSettings.UpdateFromStaticClass();

                        // A missing value becomes an empty string, which skips loading.
                        string settingsValue = registryKey.GetValue(RegKeySettings)?.ToString() ?? "";

                        if (!string.IsNullOrEmpty(settingsValue))
                        {
                            SettingsWrapper? settings = JsonConvert.DeserializeObject<SettingsWrapper>(settingsValue);
                            if (settings != null)
                            {
                                try
                                {
                                    settings.UpdateStaticClass();
                                    // Must follow UpdateStaticClass: it binds the hotkey strings
                                    // just loaded, because assigning them alone makes no OnKey
                                    // call.
                                    InitializeShortcuts(); // Переинициализация горячих клавиш
                                }
                                catch
                                {
                                    // Если настройки не найдены или есть ошибка при их чтении, установим значения по умолчанию
                                    defaultSettings.UpdateStaticClass();
                                }
                            }
                        }
                    }
                    finally
                    {
                        registryKey.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Restores every persisted setting except FirstLaunch to the initializer values, then
        /// saves and reloads. Hotkeys go through their Update methods so each old Excel binding is
        /// released before the default one is set; assigning the private setters directly would
        /// leave the old keys bound. Setting AxesBothColorSet to false raises its event only if it
        /// was true.
        /// </summary>
        public static void ResetAllSettings()
        {
            UpdateInfluenceFormulaHotkey("^e");
            UpdateDependFormulaHotkey("^d");
            UpdateCloseAllDescribeFormulaWindowsHotkey("^+e");

            RootCellColorSet = (Color)_colorConverter.ConvertFromString("#FFBABE");
            InfluenceCellColorSet = (Color)_colorConverter.ConvertFromString("#8AF7EA");
            DependCellColorSet = (Color)_colorConverter.ConvertFromString("#FFFDC7");
            HighlitingCellsSet = true;
            LocalFormulaLanguageSet = true;
            CloseAllCurrentWorkbookSet = false;

            UpdateFormatMacroHotkey("^+a");

            ExcelFormatSet = ExcelCellFormatHelper.ExcelFormat.General;
            NumberOfDecimalPlaces = 2;
            SeparatorOfDigitsGroups = false;
            DateFormat = ExcelCellFormatHelper.DateFormat.SystemWDMY;
            TimeFormat = ExcelCellFormatHelper.TimeFormat.SystemTimeHMS;
            FractionalFormat = ExcelCellFormatHelper.FractionalFormat.Simple;
            CurrencyDesignation = ExcelCellFormatHelper.CurrencyDesignation.Ruble;
            NegativeNumbersType = ExcelCellFormatHelper.NegativeNumbersType.Usualy;
            AllFormats = "";

            UpdatePasteMacroHotkey("^+s");

            InsertionFormatSet = XlPasteType.xlPasteAll;
            PasteOperation = "none";
            SkipEmptyCells = false;
            Transposition = false;

            UpdateFillMacroHotkey("^+d");

            FillColorSet = Color.LightYellow;

            UpdateAxisMacroHotkey("^+f");

            AxesBothColorSet = false;
            AxesColumnColorSet = (Color)_colorConverter.ConvertFromString("#B1FFC4");
            AxesRowColorSet = (Color)_colorConverter.ConvertFromString("#FFDEF5");

            UpdateRemoveExternalLinksMacroHotkey("^+g");

            RemoveLinksQueryTableSet = false;
            RemoveLinksPowerQuerySet = false;
            ForceAllStyles = false;
            HideAllNamedRanges = false;
            DeleteAllRangesWithExternalRefernces = false;

            UpdateHighlightingCellsHotkey("^+%a");
            UpdateWeightAnalyzeHotkey("^+%d");

            UniqueFormulaColorSet = (Color)_colorConverter.ConvertFromString("#DBFFB7");
            AnalyzeUniqueFormulaSet = true;
            FormulaRefAnotherWorksheetColorSet = (Color)_colorConverter.ConvertFromString("#FFDBAE");
            FormulaRefAnotherWorkbookColorSet = (Color)_colorConverter.ConvertFromString("#FFFDC7");
            FormulaWithoutRefColorSet = (Color)_colorConverter.ConvertFromString("#DED6D2");
            FormulaCopiedAcrossColorSet = (Color)_colorConverter.ConvertFromString("#97C2FF");
            FormulaCopiedDownColorSet = (Color)_colorConverter.ConvertFromString("#E7CAFF");
            FormulaCopiedAcrossDownColorSet = (Color)_colorConverter.ConvertFromString("#B2BCFF");
            CellDataValidationColorSet = (Color)_colorConverter.ConvertFromString("#A5E9F6");
            TextLabelColorSet = (Color)_colorConverter.ConvertFromString("#00FFFFFE");
            NumberCellColorSet = (Color)_colorConverter.ConvertFromString("#CBCCD4");
            EmptyCellColorSet = (Color)_colorConverter.ConvertFromString("#00FFFFFE");

            SaveSettings();
            // Reading back what was just saved also reruns InitializeShortcuts, so all hotkeys end
            // up bound to the stored strings.
            LoadSettings();
        }

        /// <summary>
        /// Snapshots all static values into a new SettingsWrapper and overwrites the registry value
        /// named by RegKeySettings with the JSON. The finally block closes the key even when
        /// serialization or the write throws; the exception still reaches the caller.
        /// </summary>
        public static void SaveSettings()
        {
            using (RegistryKey? registryKey = GetRegistryProgramPath())
            {
                if (registryKey != null)
                {
                    SettingsWrapper settings = new SettingsWrapper();
                    settings.UpdateFromStaticClass();

                    try
                    {
                        string newSettingsValue = JsonConvert.SerializeObject(settings);
                        registryKey.SetValue(RegKeySettings, newSettingsValue);
                    }
                    finally
                    {
                        registryKey.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Binds each of the ten current hotkey strings to its macro through SetForceShortcut. It
        /// touches only the current keys. A key used earlier and since replaced is released only by
        /// the Update methods.
        /// </summary>
        public static void InitializeShortcuts()
        {
            // The second argument is the macro name Excel runs when the key is pressed, so it must
            // match a macro Excel can find under that exact name.
            SetForceShortcut(InfluenceFormulaHotkey, "CallShortCutCreateInfluence");
            SetForceShortcut(DependFormulaHotkey, "CallShortCutCreateDepend");
            SetForceShortcut(CloseAllDescribeFormulaWindowsHotkey, "CallShortCutCloseWindows");

            SetForceShortcut(FormatMacroHotkey, "CallShortCutFormatMacro");
            SetForceShortcut(PasteMacroHotkey, "CallShortCutPasteMacro");
            SetForceShortcut(FillMacroHotkey, "CallShortCutFillMacro");
            SetForceShortcut(AxisMacroHotkey, "CallShortCutAxisMacro");
            SetForceShortcut(RemoveExternalLinksMacroHotkey, "CallShortCutRemoveExternalLinksMacro");
            SetForceShortcut(HighlightingCellsHotkey, "CallShortCutHighlightingCells");
            SetForceShortcut(WeightAnalyzeHotkey, "CallShortCutWeightAnalyze");
        }

        /// <summary>
        /// UpdateShortcut reads the property's old key before the assignment, so the old binding is
        /// released. Assigning first would pass the new key twice and leave the old key bound. The
        /// nine methods below follow the same order.
        /// </summary>
        public static void UpdateInfluenceFormulaHotkey(string newKey)
        {
            UpdateShortcut(InfluenceFormulaHotkey, newKey, "CallShortCutCreateInfluence");
            InfluenceFormulaHotkey = newKey;
        }
        public static void UpdateDependFormulaHotkey(string newKey)
        {
            UpdateShortcut(DependFormulaHotkey, newKey, "CallShortCutCreateDepend");
            DependFormulaHotkey = newKey;
        }
        public static void UpdateCloseAllDescribeFormulaWindowsHotkey(string newKey)
        {
            UpdateShortcut(CloseAllDescribeFormulaWindowsHotkey, newKey, "CallShortCutCloseWindows");
            CloseAllDescribeFormulaWindowsHotkey = newKey;
        }
        public static void UpdateFormatMacroHotkey(string newKey)
        {
            UpdateShortcut(FormatMacroHotkey, newKey, "CallShortCutFormatMacro");
            FormatMacroHotkey = newKey;
        }
        public static void UpdatePasteMacroHotkey(string newKey)
        {
            UpdateShortcut(PasteMacroHotkey, newKey, "CallShortCutPasteMacro");
            PasteMacroHotkey = newKey;
        }
        public static void UpdateFillMacroHotkey(string newKey)
        {
            UpdateShortcut(FillMacroHotkey, newKey, "CallShortCutFillMacro");
            FillMacroHotkey = newKey;
        }
        public static void UpdateAxisMacroHotkey(string newKey)
        {
            UpdateShortcut(AxisMacroHotkey, newKey, "CallShortCutAxisMacro");
            AxisMacroHotkey = newKey;
        }
        public static void UpdateRemoveExternalLinksMacroHotkey(string newKey)
        {
            UpdateShortcut(RemoveExternalLinksMacroHotkey, newKey, "CallShortCutRemoveExternalLinksMacro");
            RemoveExternalLinksMacroHotkey = newKey;
        }
        public static void UpdateHighlightingCellsHotkey(string newKey)
        {
            UpdateShortcut(HighlightingCellsHotkey, newKey, "CallShortCutHighlightingCells");
            HighlightingCellsHotkey = newKey;
        }
        public static void UpdateWeightAnalyzeHotkey(string newKey)
        {
            UpdateShortcut(WeightAnalyzeHotkey, newKey, "CallShortCutWeightAnalyze");
            WeightAnalyzeHotkey = newKey;
        }
        private static void ClearShortcut(string hotKey)
        {
            Microsoft.Office.Interop.Excel.Application app = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            // Calling OnKey with only the key argument leaves no macro on it, so the key goes back
            // to its normal Excel action.
            app.OnKey(hotKey); // без процедуры клавиша возвращает обычное действие Excel
        }
        private static void SetShortcut(string hotKey, string macroName)
        {
            Microsoft.Office.Interop.Excel.Application app = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            app.OnKey(hotKey, macroName);
        }
        /// <summary>
        /// Resets the key to Excel's default, then binds macroName to it. Whatever macro the key
        /// carried before is released first.
        /// </summary>
        private static void SetForceShortcut(string hotKey, string macroName)
        {
            ClearShortcut(hotKey);

            Microsoft.Office.Interop.Excel.Application app = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            app.OnKey(hotKey, macroName);
        }
        /// <summary>
        /// Releases oldKey before binding newKey. In this order an unchanged key, where oldKey
        /// equals newKey, ends up bound; the reverse order would clear the binding just made.
        /// </summary>
        private static void UpdateShortcut(string oldKey, string newKey, string macroName)
        {
            ClearShortcut(oldKey);
            SetForceShortcut(newKey, macroName);
        }
    }
}
