/*
 * Checks the search for cells that depend on a given cell. ExcelController.SearchDependCells
 * starts from the selection and returns a tree whose children are named by address, and
 * FileAnalysisCalculator.CheckDependencies finds the dependents of a list of cells on one sheet.
 * The shared book has A1 used by three copies of one formula, by D5 and by a cell on a second
 * sheet, plus an unused F9. The last test covers closing the windows registered with FormManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrateLin.Entities;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class DependentsTests
    {
        private static void OpenBook(bool hideSecondSheet = false)
        {
            ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Лист1");
                s.Cell("A1").Value = 5;
                // The three equal formulas are expected back as a single range name, B1:B3.
                foreach (var cell in new[] { "B1", "B2", "B3" }) s.Cell(cell).FormulaA1 = "$A$1*2";
                s.Cell("D5").FormulaA1 = "A1+1";
                s.Cell("F9").Value = 1;
                var s2 = wb.AddWorksheet("Лист2");
                s2.Cell("C2").FormulaA1 = "Лист1!A1*3";
                if (hideSecondSheet) s2.Hide();
            });
        }

        private static string[] Search(string address, CancellationToken token = default)
        {
            // SearchDependCells takes no address, so the cell is selected first; only the root's
            // direct children are returned.
            ExcelBook.App.Range[address].Select();
            var root = new ExcelController(ExcelBook.App).SearchDependCells(token);
            return root.Children.Select(c => c.Name).ToArray();
        }

        [Fact]
        public void DependentsOfACellOnThisAndOtherSheetsAreFound()
        {
            OpenBook();
            // Dependents on another sheet carry a quoted sheet prefix, while those on the same
            // sheet have none.
            Assert.Equal(new[] { "B1:B3", "D5", "'Лист2'!C2" }, Search("Лист1!A1"));
        }

        [Fact]
        public void CellThatNobodyUsesGivesAnEmptyTree()
        {
            OpenBook();
            Assert.Empty(Search("Лист1!F9"));
        }

        [Fact]
        public void CancelledSearchReturnsWhatWasFound()
        {
            OpenBook();
            // A token that is already cancelled yields an empty tree instead of an exception.
            Assert.Empty(Search("Лист1!A1", new CancellationToken(true)));
        }

        [Fact]
        public void HiddenSheetsAreSearchedAndHiddenAgain()
        {
            OpenBook(hideSecondSheet: true);

            // The hidden sheet is still searched, and afterwards it is back to xlSheetHidden.
            Assert.Equal(new[] { "'Лист2'!C2" }, Search("Лист1!A1").Where(n => n.Contains("Лист2")));
            Assert.Equal(XlSheetVisibility.xlSheetHidden, ((Worksheet)ExcelBook.App.ActiveWorkbook.Worksheets["Лист2"]).Visible);
        }

        [Fact]
        public void FileSearchFindsEachDependentOnceByWholeAddressAndQuotedSheet()
        {
            var book = ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Мои данные");
                s.Cell("A1").Value = 1; s.Cell("A2").Value = 2; s.Cell("A10").Value = 3;
                // B2 reads A10, not A1, so a text match of "A1" inside "A10" must not count; B3
                // uses A1 only through the range A1:A3.
                s.Cell("B1").FormulaA1 = "A1+A2"; s.Cell("B2").FormulaA1 = "A10*2"; s.Cell("B3").FormulaA1 = "SUM(A1:A3)";
                var totals = wb.AddWorksheet("Итоги");
                totals.Cell("C1").FormulaA1 = "'Мои данные'!A1*2"; totals.Cell("C2").FormulaA1 = "'Мои данные'!A10";
            });
            var cells = new System.Collections.ObjectModel.ObservableCollection<CellNode>();
            int found = 0;

            // found is passed by ref and ends as the number of dependents added to cells.
            FileAnalysisCalculator.CheckDependencies(new List<string> { "A1", "A2" }, "Мои данные", book.Name, cells, 0, 2, ref found, CancellationToken.None);

            // B1 uses both A1 and A2 yet appears once, and C2, which reads A10, is left out.
            Assert.Equal(new[] { "'Итоги'!C1", "B1", "B3" }, cells.Select(c => c.Name).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(3, found);
        }

        [Fact]
        public void CloseWindowsClosesTheCurrentWorkbooksWindowsOnlyWhenSetSo()
        {
            OpenBook();
            string current = ExcelBook.App.ActiveWorkbook.Name;
            var mine = new Form();
            var other = new Form();
            FormManager.AddForm(mine, current);
            FormManager.AddForm(other, "Другая.xlsx");

            // With the setting on, only forms registered under the active workbook close; once it
            // is off, the next call closes the rest.
            SettingsManager.CloseAllCurrentWorkbookSet = true;
            ExcelCommands.CallShortCutCloseWindows();
            Assert.True(mine.IsDisposed);
            Assert.False(other.IsDisposed);

            SettingsManager.CloseAllCurrentWorkbookSet = false;
            ExcelCommands.CallShortCutCloseWindows();
            Assert.True(other.IsDisposed);
        }
    }
}
