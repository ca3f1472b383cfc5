/*
 * Tests set the shared SettingsManager values, rebuild ExcelCellFormatConverter from them and
 * check the number-format string it produces. Some tests check that string directly. Others check
 * it after MacrosLib.FormatMacro applies it to a live workbook, which is then saved and reread
 * with ClosedXML. Further tests save, load and reset settings, and check that hotkey updates
 * rewrite the application's KeyBindings. Settings and the Excel application are process-wide, so
 * each test sets the values it relies on and puts back any shared binding or application it swaps.
 */
using System.Drawing;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Format = BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format.ExcelCellFormatHelper;

namespace BrateLin.Tests
{
    public class SettingsAndFormatTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so ExcelBook.App is evaluated before every test
        /// body, ahead of any setting or macro that touches Excel.
        /// </summary>
        public SettingsAndFormatTests() => _ = ExcelBook.App;

        /// <summary>
        /// Writes the five settings that shape a numeric format, then asks the shared converter to
        /// rebuild and returns its NumberFormat. ReInit comes after the writes so the string
        /// reflects these values. Date, time, fraction and custom-format settings keep whatever
        /// they were last set to.
        /// </summary>
        private static string FormatFor(Format.ExcelFormat format, int places = 2, bool separator = false,
            Format.NegativeNumbersType negative = Format.NegativeNumbersType.Usualy, Format.CurrencyDesignation currency = Format.CurrencyDesignation.Ruble)
        {
            SettingsManager.ExcelFormatSet = format;
            SettingsManager.NumberOfDecimalPlaces = places;
            SettingsManager.SeparatorOfDigitsGroups = separator;
            SettingsManager.NegativeNumbersType = negative;
            SettingsManager.CurrencyDesignation = currency;
            ExcelCellFormatConverter.Instance.ReInit();
            return ExcelCellFormatConverter.Instance.NumberFormat;
        }

        [Fact]
        public void ConverterGivesExcelFormatForEachMode()
        {
            // These four settings are not parameters of FormatFor, so they are fixed once here for
            // the Date, Time, Fractional and AllFormats cases.
            SettingsManager.DateFormat = Format.DateFormat.DMY;
            SettingsManager.TimeFormat = Format.TimeFormat.HM;
            SettingsManager.FractionalFormat = Format.FractionalFormat.Quarters;
            SettingsManager.AllFormats = "0.0\" кг\"";

            Assert.Equal("General", FormatFor(Format.ExcelFormat.General));
            // Three places give .000, the separator gives #,##0, and Red adds a second, negative
            // section prefixed with [Red] and without a minus sign.
            Assert.Equal("#,##0.000;[Red]#,##0.000", FormatFor(Format.ExcelFormat.Number, 3, true, Format.NegativeNumbersType.Red));
            // Zero places with no separator give just 0, with no decimal point.
            Assert.Equal("0", FormatFor(Format.ExcelFormat.Number, 0));
            // RedMinus keeps the minus inside the red section, and the dollar sign is appended in
            // quotes to both sections.
            Assert.Equal("#,##0.00 \"$\";[Red]-#,##0.00 \"$\"", FormatFor(Format.ExcelFormat.Monetary, 2, false, Format.NegativeNumbersType.RedMinus, Format.CurrencyDesignation.Dollar));
            Assert.Equal("_-* #,##0.00 \"₽\"_-;-* #,##0.00 \"₽\"_-;_-* \"-\"?? \"₽\"_-;_-@_-", FormatFor(Format.ExcelFormat.Financial));
            Assert.Equal("dd.mm.yy", FormatFor(Format.ExcelFormat.Date));
            Assert.Equal("h:mm", FormatFor(Format.ExcelFormat.Time));
            Assert.Equal("0.0%", FormatFor(Format.ExcelFormat.Percentage, 1));
            Assert.Equal("# ?/4", FormatFor(Format.ExcelFormat.Fractional));
            Assert.Equal("0.00E+00", FormatFor(Format.ExcelFormat.Exponential));
            Assert.Equal("@", FormatFor(Format.ExcelFormat.Text));
            // AllFormats returns the SettingsManager.AllFormats string unchanged.
            Assert.Equal("0.0\" кг\"", FormatFor(Format.ExcelFormat.AllFormats));
        }

        [Fact]
        public void FormatMacroSetsTheSelectionsNumberFormatInTheSavedWorkbook()
        {
            var book = ExcelBook.Open(wb => { var s = wb.AddWorksheet("Лист1"); s.Cell("A1").Value = 1234.5; s.Cell("B2").Value = -7; });
            // One place, separators and the default negative type give the single-section #,##0.0,
            // so the negative value in B2 gets the same format as A1.
            FormatFor(Format.ExcelFormat.Number, 1, true);
            ExcelBook.App.Range["A1:B2"].Select();

            MacrosLib.FormatMacro();
            // After the reset, the second macro run on C3 must write General.
            SettingsManager.ResetAllSettings();
            ExcelBook.App.Range["C3"].Select();
            MacrosLib.FormatMacro();

            // book.xlsx becomes book.out.xlsx beside it, and the reread goes through ClosedXML
            // rather than through Excel.
            string saved = System.IO.Path.ChangeExtension(book.FullName, ".out.xlsx");
            book.SaveAs(saved);
            using (var reread = new ClosedXML.Excel.XLWorkbook(saved))
            {
                Assert.Equal("#,##0.0", reread.Worksheet("Лист1").Cell("A1").Style.NumberFormat.Format);
                Assert.Equal("#,##0.0", reread.Worksheet("Лист1").Cell("B2").Style.NumberFormat.Format);
                Assert.Equal("General", reread.Worksheet("Лист1").Cell("C3").Style.NumberFormat.Format);
            }
        }

        [Fact]
        public void FormatMacroWithoutSelectionDoesNothing()
        {
            // A fresh Application with no workbook gives FormatMacro no selection, and the test
            // passes only if the call returns without throwing.
            var noWorkbook = new Microsoft.Office.Interop.Excel.Application();
            var app = MacrosLib.ExApp;
            MacrosLib.ExApp = noWorkbook;
            try
            {
                MacrosLib.FormatMacro();
            }
            finally
            {
                // Restores the shared application so later tests drive the same Excel instance.
                MacrosLib.ExApp = app;
            }
        }

        [Fact]
        public void SettingsSavedToTheRegistryComeBack()
        {
            SettingsManager.FillColorSet = Color.FromArgb(255, 10, 20, 30);
            SettingsManager.PasteOperation = "division";
            SettingsManager.UpdatePasteMacroHotkey("^+q");
            // All three values are overwritten before LoadSettings, so the asserts pass only if
            // loading brought the saved values back.
            SettingsManager.SaveSettings();

            SettingsManager.FillColorSet = Color.Red;
            SettingsManager.PasteOperation = "none";
            SettingsManager.UpdatePasteMacroHotkey("^+s");
            SettingsManager.LoadSettings();

            // Color equality also compares names, so the colors are compared through ToArgb.
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), SettingsManager.FillColorSet.ToArgb());
            Assert.Equal("division", SettingsManager.PasteOperation);
            Assert.Equal("^+q", SettingsManager.PasteMacroHotkey);
            // Loading the hotkey also rebinds the paste macro in the application's KeyBindings,
            // not just the stored string.
            Assert.Equal("CallShortCutPasteMacro", ExcelBook.App.KeyBindings["^+q"]);

            SettingsManager.ForceAllStyles = SettingsManager.HideAllNamedRanges = SettingsManager.DeleteAllRangesWithExternalRefernces = true;
            SettingsManager.ResetAllSettings();
            Assert.False(SettingsManager.ForceAllStyles || SettingsManager.HideAllNamedRanges || SettingsManager.DeleteAllRangesWithExternalRefernces);
        }

        [Fact]
        public void RebindingAHotkeyMovesTheMacroToTheNewKey()
        {
            SettingsManager.UpdateFillMacroHotkey("^+d");
            SettingsManager.UpdateFillMacroHotkey("^+j");

            // Rebinding removes the previous key rather than leaving a second binding.
            Assert.False(ExcelBook.App.KeyBindings.ContainsKey("^+d"));
            Assert.Equal("CallShortCutFillMacro", ExcelBook.App.KeyBindings["^+j"]);
            // Puts the fill macro back on ^+d, the key this test first gave it.
            SettingsManager.UpdateFillMacroHotkey("^+d");
        }
    }
}
