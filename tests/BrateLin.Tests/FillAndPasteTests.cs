/*
 * Checks the fill macro and the staged paste. EqualCellContent turns each empty cell of the
 * selection into a link to the cell above, or to the left in a row, and marks it with the fill
 * colour; CallShortCutFillMacroOff removes the marks but keeps the formulas. PasteErrorHandling
 * pastes values and number formats in separate steps with the chosen arithmetic operation.
 */
using System.Drawing;
using System.Linq;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class FillAndPasteTests
    {
        private static Worksheet OpenBook()
        {
            ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Лист1");
                s.Cell("A1").Value = 1; s.Cell("A3").Value = 3;
                s.Cell("B1").Value = 10; s.Cell("C1").Value = 30;
                s.Cell("E1").Value = 1; s.Cell("E2").Value = 2;
            });
            return (Worksheet)ExcelBook.App.ActiveSheet;
        }

        /// <summary>
        /// Counts the cells that carry at least one condition in the fill colour.
        /// </summary>
        private static int FillMarks(Range range) =>
            range.Cells.Cast<Range>().Count(c => c.FormatConditions.Cast<FormatCondition>()
                .Any(f => (int)f.Interior.Color == ColorTranslator.ToOle(SettingsManager.FillColorSet)));

        [Fact]
        public void FillLinksEmptyCellsToTheCellAboveOrLeftAndDeleteFillingsRemovesTheMarks()
        {
            var sheet = OpenBook();
            // A2 and A4 are empty, so they become =A1 and =A3; A4 then shows 3, and exactly these
            // two cells get the fill mark.
            sheet.Range["A1:A4"].Select();
            Range filled = MacrosLib.EqualCellContent(sheet, ExcelBook.App.ActiveCell);

            Assert.Equal("$A$2,$A$4", (string)filled.Address);
            Assert.Equal("=A1", sheet.Range["A2"].Formula);
            Assert.Equal(3.0, sheet.Range["A4"].Value);
            Assert.Equal(2, FillMarks(sheet.Range["A1:A4"]));

            // In a row the link goes left: C1 keeps its constant 30 and the empty D1 becomes =C1.
            sheet.Range["B1:D1"].Select();
            MacrosLib.EqualCellContent(sheet, ExcelBook.App.ActiveCell);
            Assert.Equal("30", sheet.Range["C1"].Formula);
            Assert.Equal("=C1", sheet.Range["D1"].Formula);

            // Only the marks go; A2 keeps its =A1 link.
            ExcelCommands.CallShortCutFillMacroOff();
            Assert.Equal(0, FillMarks(sheet.Range["A1:D4"]));
            Assert.Equal("=A1", sheet.Range["A2"].Formula);
        }

        [Fact]
        public void SelectionWithoutEmptyCellsIsLeftAlone()
        {
            var sheet = OpenBook();
            sheet.Range["E1:E2"].Select();

            // With no empty cell the macro returns null and neither writes nor marks anything.
            Assert.Null(MacrosLib.EqualCellContent(sheet, ExcelBook.App.ActiveCell));
            Assert.Equal("1", sheet.Range["E1"].Formula);
            Assert.Equal(0, sheet.Range["E1:E2"].FormatConditions.Count);
        }

        [Fact]
        public void ValuesAndNumberFormatsArePastedInTwoStepsWithTheChosenOperation()
        {
            var sheet = OpenBook();
            sheet.Range["E1"].NumberFormat = "0.00";
            sheet.Range["E1:E2"].Copy();
            sheet.Range["A1"].Select();
            SettingsManager.InsertionFormatSet = XlPasteType.xlPasteValuesAndNumberFormats;
            SettingsManager.PasteOperation = "addition";

            // E1:E2 (1 and 2) land on A1:A2 (1 and empty) with addition, giving 1+1=2 and 0+2=2,
            // and E1's 0.00 format comes along.
            MacrosLib.PasteErrorHandling(sheet, ExcelBook.App.ActiveCell);

            Assert.Equal(2.0, sheet.Range["A1"].Value);
            Assert.Equal(2.0, sheet.Range["A2"].Value);
            Assert.Equal("0.00", sheet.Range["A1"].NumberFormat);
            // Excel must be interactive again once the paste is done.
            Assert.True(ExcelBook.App.Interactive);
            // The shared settings go back to their defaults so later tests are unaffected.
            SettingsManager.InsertionFormatSet = XlPasteType.xlPasteAll;
            SettingsManager.PasteOperation = "none";
        }
    }
}
