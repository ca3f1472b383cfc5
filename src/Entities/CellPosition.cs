/*
 * Stores a cell as a sheet name with nullable row and column, and expands a reference text into
 * (column, row) pairs. The parser splits on commas and semicolons, drops any sheet prefix up to
 * the last '!', and enumerates each rectangle column by column, rows within each column. A null
 * coordinate means a whole row or column.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BrateLin.Entities
{
    /// <summary>
    /// Ячейка листа: номер строки и столбца (null - вся строка или весь столбец)
    /// </summary>
    public sealed class CellPosition
    {
        /// <summary>
        /// Every group is optional, so even an empty piece matches; the check below skips pieces
        /// with neither a first column nor a first row.
        /// </summary>
        private static readonly Regex CellRegex = new Regex(
            @"^\$?(?<c1>[A-Z]{1,3})?\$?(?<r1>\d+)?(?::\$?(?<c2>[A-Z]{1,3})?\$?(?<r2>\d+)?)?$", RegexOptions.IgnoreCase);

        public CellPosition(string worksheetName, uint? row, uint? col)
        {
            WorksheetName = worksheetName;
            Row = row;
            Column = col;
        }

        public string WorksheetName { get; }
        public uint? Row { get; }
        public uint? Column { get; }

        /// <summary>
        /// Разбирает ссылку вида "A1", "$A$1:$B$3", "A:C", "1:3", "Лист1!A1;B2" на ячейки (столбец, строка)
        /// </summary>
        public static List<(uint? col, uint? row)> ParseCellRangeRegex(string cellsLink)
        {
            var cells = new List<(uint? col, uint? row)>();
            if (string.IsNullOrWhiteSpace(cellsLink))
                return cells;

            foreach (var part in cellsLink.Split(',', ';'))
            {
                var link = part.Trim();
                int bang = link.LastIndexOf('!');
                if (bang >= 0)
                    link = link.Substring(bang + 1);

                var m = CellRegex.Match(link);
                if (!m.Success || (!m.Groups["c1"].Success && !m.Groups["r1"].Success))
                    continue;

                uint? col1 = m.Groups["c1"].Success ? ColumnNumber(m.Groups["c1"].Value) : (uint?)null;
                uint? row1 = m.Groups["r1"].Success ? uint.Parse(m.Groups["r1"].Value) : (uint?)null;
                // A missing second corner repeats the first: "A1" gives only (1, 1), and "A:C"
                // gives (1, null), (2, null), (3, null).
                uint? col2 = m.Groups["c2"].Success ? ColumnNumber(m.Groups["c2"].Value) : col1;
                uint? row2 = m.Groups["r2"].Success ? uint.Parse(m.Groups["r2"].Value) : row1;

                // Each loop ends on a null coordinate or on reaching the second corner: "A1:B2"
                // yields (1,1), (1,2), (2,1), (2,2), while a reversed "B2:A1" yields only (2,2).
                for (uint? col = col1; ; col++)
                {
                    for (uint? row = row1; ; row++)
                    {
                        cells.Add((col, row));
                        if (row == null || row >= row2) break;
                    }
                    if (col == null || col >= col2) break;
                }
            }

            return cells;
        }

        private static uint ColumnNumber(string letters)
        {
            uint n = 0;
            foreach (char ch in letters.ToUpperInvariant())
                n = n * 26 + (uint)(ch - 'A' + 1);
            return n;
        }
    }
}
