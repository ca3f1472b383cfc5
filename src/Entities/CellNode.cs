/*
 * Holds one node of the dependent-cell tree and orders such nodes by sheet name (ordinal), then
 * row, then column read from the start of the cell link; a node without a parseable link counts as
 * row 0, column 0.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace BrateLin.Entities
{
    /// <summary>
    /// Узел дерева зависимых ячеек
    /// </summary>
    public class CellNode
    {
        public string Name { get; set; }
        public Location Location { get; set; }
        public int Depth { get; set; }
        public ObservableCollection<CellNode> Children { get; set; } = new ObservableCollection<CellNode>();
    }

    /// <summary>
    /// Порядок ячеек: лист, затем строка, затем столбец
    /// </summary>
    public class CellNodeComparer : IComparer<CellNode>
    {
        /// <summary>
        /// Anchored only at the start, so "B2:D9" sorts as B2; "$" markers are ignored.
        /// </summary>
        private static readonly Regex CellRegex = new Regex(@"^\$?([A-Z]+)\$?(\d+)", RegexOptions.IgnoreCase);

        public int Compare(CellNode x, CellNode y)
        {
            int bySheet = string.CompareOrdinal(x?.Location?.WorksheetName, y?.Location?.WorksheetName);
            if (bySheet != 0)
                return bySheet;

            var (xRow, xCol) = RowAndColumn(x?.Location?.CellsLink);
            var (yRow, yCol) = RowAndColumn(y?.Location?.CellsLink);
            return xRow != yRow ? xRow.CompareTo(yRow) : xCol.CompareTo(yCol);
        }

        private static (int row, int col) RowAndColumn(string cellsLink)
        {
            var m = CellRegex.Match(cellsLink ?? "");
            if (!m.Success)
                return (0, 0);
            // Letters are read as base 26 with A=1: "AB" gives 1*26+2 = 28.
            int col = 0;
            foreach (char ch in m.Groups[1].Value.ToUpperInvariant())
                col = col * 26 + (ch - 'A' + 1);
            return (int.Parse(m.Groups[2].Value), col);
        }
    }
}
