/*
 * Exercises conditional-format highlighting on a real workbook: axes that follow the selection,
 * colouring by cell kind, clearing the last or every run, and dropping window painting when its
 * sheet or book goes away. Each test opens a fresh two-sheet book with ExcelBook.Open, calls
 * MacrosLib or FCFormManager, then reads FormatConditions on chosen cells. SettingsManager colours
 * and ChiefAxesFCMacros.Instance are shared by all tests, which is why ExcelBook turns off
 * parallel test runs.
 */
using System.Drawing;
using System.Linq;
using BrateLin.Entities.FormatConditionsBlock;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class AxesAndHighlightingTests
    {
        /// <summary>
        /// Collects the colour of each format condition on the range whose Interior.Color is set;
        /// conditions with a null colour (transparent fill) are left out, so a cell can give an
        /// empty array and still carry conditions.
        /// </summary>
        private static int[] Colours(Range range) =>
            range.FormatConditions.Cast<FormatCondition>().Where(f => f.Interior.Color != null).Select(f => (int)f.Interior.Color).ToArray();

        /// <summary>
        /// Converts a System.Drawing colour to the OLE integer that Interior.Color holds, so
        /// setting colours compare directly with it.
        /// </summary>
        private static int Ole(Color color) => ColorTranslator.ToOle(color);

        private static Worksheet OpenBook()
        {
            // The book gives one cell of each kind: numbers in A1:A2, the same relative formula in
            // B1 and B2, a one-off formula in C1, text in D1, equal numbers in E1:E2, and a second
            // sheet.
            ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Лист1");
                s.Cell("A1").Value = 1; s.Cell("A2").Value = 2;
                s.Cell("B1").FormulaA1 = "A1*2"; s.Cell("B2").FormulaA1 = "A2*2";
                s.Cell("C1").FormulaA1 = "SUM(A1:A2)+7";
                s.Cell("D1").Value = "метка=1"; s.Cell("E1").Value = 3; s.Cell("E2").Value = 3;
                wb.AddWorksheet("Лист2").Cell("A1").Value = 5;
            });
            return (Worksheet)ExcelBook.App.ActiveSheet;
        }

        [Fact]
        public void AxesFollowTheSelectionAndAreRemovedWhenTurnedOff()
        {
            var sheet = OpenBook();
            // The both-axes setting makes FormatAxis colour the active cell's column and row, so
            // B40 (same column) and Z2 (same row) are checked for the column and row colours.
            SettingsManager.AxesBothColorSet = true;
            sheet.Range["B2"].Select();

            MacrosLib.FormatAxis(sheet);
            Assert.True(ChiefAxesFCMacros.Instance.AxesFlag);
            Assert.Contains(Ole(SettingsManager.AxesColumnColorSet), Colours(sheet.Range["B40"]));
            Assert.Contains(Ole(SettingsManager.AxesRowColorSet), Colours(sheet.Range["Z2"]));

            // Only the selection moves here, with no second FormatAxis call: column B loses its
            // colour while column D and row 5 gain it.
            sheet.Range["D5"].Select();
            Assert.Empty(Colours(sheet.Range["B40"]));
            Assert.Contains(Ole(SettingsManager.AxesColumnColorSet), Colours(sheet.Range["D40"]));
            Assert.Contains(Ole(SettingsManager.AxesRowColorSet), Colours(sheet.Range["Z5"]));

            // A second call toggles the axes off and removes their conditions from the whole
            // sheet.
            MacrosLib.FormatAxis(sheet);
            Assert.False(ChiefAxesFCMacros.Instance.AxesFlag);
            Assert.Empty(Colours(sheet.Cells));
        }

        [Fact]
        public void HighlightingColoursEachKindOfCell()
        {
            var sheet = OpenBook();

            MacrosLib.HighlightingCells();

            Assert.Equal(Ole(SettingsManager.NumberCellColorSet), Colours(sheet.Range["A1"]).First());
            // B2 repeats B1's relative formula and counts as copied down, while C1's formula has
            // no such match and counts as unique.
            Assert.Equal(Ole(SettingsManager.FormulaCopiedDownColorSet), Colours(sheet.Range["B2"]).First());
            Assert.Equal(Ole(SettingsManager.UniqueFormulaColorSet), Colours(sheet.Range["C1"]).First());
            Assert.Empty(Colours(sheet.Range["D1"])); // текст и пустые - без заливки (прозрачный цвет)
            Assert.True(sheet.Range["D1"].FormatConditions.Count > 0);
            Assert.Equal(new[] { Ole(SettingsManager.NumberCellColorSet) }, Colours(sheet.Range["E2"])); // равные числа - не копия формулы
            // Clears this run so later tests start without its conditions.
            MacrosLib.RemoveAllHighlighting();
        }

        [Fact]
        public void ClearLastRemovesOnlyTheLastRunAndClearAllRemovesEveryRun()
        {
            var sheet = OpenBook();
            MacrosLib.HighlightingCells();
            int firstRun = sheet.Range["A1"].FormatConditions.Count;
            MacrosLib.HighlightingCells();
            // Each run adds its own conditions, so two runs give A1 twice the first count, and
            // RemoveLastHighlighting takes back exactly one run.
            Assert.Equal(2 * firstRun, sheet.Range["A1"].FormatConditions.Count);

            MacrosLib.RemoveLastHighlighting();
            Assert.Equal(firstRun, sheet.Range["A1"].FormatConditions.Count);

            MacrosLib.HighlightingCells();
            // RemoveAllHighlighting removes every remaining run, including the first one that
            // survived the earlier clear.
            MacrosLib.RemoveAllHighlighting();
            Assert.Equal(0, sheet.Cells.FormatConditions.Count);
        }

        [Fact]
        public void WindowPaintingIsRemovedWhenItsSheetIsDeletedOrItsBookClosed()
        {
            var sheet = OpenBook();
            var onSecond = ((Worksheet)ExcelBook.App.ActiveWorkbook.Worksheets["Лист2"]).Range["A1"];
            new FCFormManager().PaintAndSelect(onSecond, onSecond, SettingsManager.InfluenceCellColorSet);
            var onFirst = sheet.Range["A1:A2"];
            // Paintings now exist on two different sheets of the same book.
            new FCFormManager().PaintAndSelect(onFirst, onFirst, SettingsManager.InfluenceCellColorSet);

            onSecond.Worksheet.Delete();
            // Deleting Лист2 must also remove the painting made on it.
            Assert.Equal(0, onSecond.FormatConditions.Count);

            new FCFormManager().PaintAndSelect(onFirst, onFirst, SettingsManager.InfluenceCellColorSet);
            OpenBook(); // закрывается не последняя книга
            ((Workbook)sheet.Parent).Close(false);
            Assert.Equal(0, onFirst.FormatConditions.Count);
        }

        [Fact]
        public void DeletedSheetLeavesTheHighlightingBookkeeping()
        {
            var sheet = OpenBook();
            MacrosLib.HighlightingCells();
            var second = (Worksheet)ExcelBook.App.ActiveWorkbook.Worksheets["Лист2"];
            second.Activate();
            // The second run is made while Лист2 is the active sheet.
            MacrosLib.HighlightingCells();

            second.Delete();
            // Deleting Лист2 drops its run from the list of runs, so removing the last run now
            // removes the one on Лист1, which leaves that sheet with no conditions.
            MacrosLib.RemoveLastHighlighting();

            Assert.Equal(0, sheet.Cells.FormatConditions.Count);
        }
    }
}
