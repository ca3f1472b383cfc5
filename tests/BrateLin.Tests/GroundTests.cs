/*
 * Checks the base helpers: ExcelState switching Excel's state for an operation and putting it back
 * on Dispose, expanding a Location into cell positions, parsing whole-column ranges, and the
 * ordering of CellNodeComparer.
 */
using System.Linq;
using BrateLin.Entities;
using BrateLin.Support;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class GroundTests
    {
        [Fact]
        public void ExcelStateSwitchesExcelForTheOperationAndRestoresIt()
        {
            ExcelBook.Open(wb => wb.AddWorksheet("Лист1"));
            var app = ExcelBook.App;
            // Inside the using block screen updating, events and automatic calculation are off and
            // the wait cursor shows; after Dispose every asserted default is back.
            using (new ExcelState(app, ExcelStateFlags.All))
            {
                Assert.False(app.ScreenUpdating);
                Assert.False(app.EnableEvents);
                Assert.Equal(XlCalculation.xlCalculationManual, app.Calculation);
                Assert.Equal(XlMousePointer.xlWait, app.Cursor);
            }
            Assert.True(app.ScreenUpdating);
            Assert.True(app.DisplayAlerts);
            Assert.True(app.EnableEvents);
            Assert.Equal(XlCalculation.xlCalculationAutomatic, app.Calculation);
            Assert.Equal(XlMousePointer.xlDefault, app.Cursor);
        }

        [Fact]
        public void CellPositionsOfALocationKeepRowsAndColumnsApart()
        {
            // Positions go down each column before the next, as 1-based (row, column) pairs: B1,
            // B2, C1, C2.
            var cells = (CellPosition[])new Location("Лист1", "$B$1:$C$2");
            Assert.Equal(new[] { (1u, 2u), (2u, 2u), (1u, 3u), (2u, 3u) },
                cells.Select(c => (c.Row.Value, c.Column.Value)));

            // A whole-column range gives one pair per column, 1 and 2, with null for the missing
            // part.
            var wholeColumns = CellPosition.ParseCellRangeRegex("A:B");
            Assert.Equal(new (uint?, uint?)[] { (1, null), (2, null) }, wholeColumns);
        }

        [Fact]
        public void CellNodesAreOrderedBySheetThenRowThenColumn()
        {
            CellNode Node(string sheet, string cell) => new CellNode { Name = cell, Location = new Location(sheet, cell) };
            var nodes = new[] { Node("Лист2", "A1"), Node("Лист1", "B2"), Node("Лист1", "C1"), Node("Лист1", "AA1") };

            // The comparer sorts by sheet, then row, then column, so C1 and AA1 (row 1) come
            // before B2, and AA follows C as column 27 rather than as text.
            var ordered = nodes.OrderBy(n => n, new CellNodeComparer()).Select(n => n.Location.WorksheetName + "!" + n.Name);

            Assert.Equal(new[] { "Лист1!C1", "Лист1!AA1", "Лист1!B2", "Лист2!A1" }, ordered);
        }
    }
}
