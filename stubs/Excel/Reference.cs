// Stand-in for Excel's A1 reference grammar: parses and prints the addresses the Excel stand-in accepts.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    public struct Area
    {
        public int Row1, Col1, Row2, Col2;
        public Area(int row1, int col1, int row2, int col2)
        {
            Row1 = Math.Min(row1, row2); Row2 = Math.Max(row1, row2);
            Col1 = Math.Min(col1, col2); Col2 = Math.Max(col1, col2);
        }
        public int Rows => Row2 - Row1 + 1;
        public int Cols => Col2 - Col1 + 1;
        public bool Contains(int row, int col) => row >= Row1 && row <= Row2 && col >= Col1 && col <= Col2;
        public bool Intersects(Area o) => Row1 <= o.Row2 && o.Row1 <= Row2 && Col1 <= o.Col2 && o.Col1 <= Col2;
        public Area Intersect(Area o) => new Area(Math.Max(Row1, o.Row1), Math.Max(Col1, o.Col1), Math.Min(Row2, o.Row2), Math.Min(Col2, o.Col2));
    }

    /// <summary>One part of a reference text: optional book and sheet, then an area, a spill mark or a name.</summary>
    internal sealed class RefPart
    {
        public string Book, Sheet, Name;
        public Area Area;
        public bool Spill;
    }

    internal static class A1
    {
        public const int MaxRows = 1048576, MaxCols = 16384;

        private static readonly Regex AreaRx = new Regex(
            @"^(?:\$?(?<c1>[A-Za-z]{1,3})\$?(?<r1>\d+)(?::\$?(?<c2>[A-Za-z]{1,3})\$?(?<r2>\d+))?|\$?(?<cc1>[A-Za-z]{1,3}):\$?(?<cc2>[A-Za-z]{1,3})|\$?(?<rr1>\d+):\$?(?<rr2>\d+))(?<spill>#)?$");

        public static COMException Error() => new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));

        public static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        public static string ColumnLetters(int col)
        {
            var sb = new StringBuilder();
            for (; col > 0; col = (col - 1) / 26) sb.Insert(0, (char)('A' + (col - 1) % 26));
            return sb.ToString();
        }

        /// <summary>Splits on ',' and ';' outside quotes and brackets.</summary>
        public static List<string> SplitList(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\'') quoted = !quoted;
                else if (!quoted && (ch == '[' || ch == '(')) depth++;
                else if (!quoted && (ch == ']' || ch == ')')) depth--;
                else if (!quoted && depth == 0 && (ch == ',' || ch == ';'))
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        public static RefPart Parse(string text)
        {
            var part = new RefPart();
            string rest = text.Trim();
            if (rest.StartsWith("=")) rest = rest.Substring(1).Trim();
            int bang = LastBangOutsideQuotes(rest);
            if (bang >= 0)
            {
                string prefix = rest.Substring(0, bang);
                rest = rest.Substring(bang + 1);
                if (prefix.StartsWith("'") && prefix.EndsWith("'") && prefix.Length >= 2)
                    prefix = prefix.Substring(1, prefix.Length - 2).Replace("''", "'");
                int close = prefix.IndexOf(']');
                if (prefix.StartsWith("[") && close > 0)
                {
                    part.Book = prefix.Substring(1, close - 1);
                    prefix = prefix.Substring(close + 1);
                }
                else if (close > 0 && prefix.IndexOf('[') > 0)
                {
                    // 'C:\path\[Book.xlsx]Sheet'
                    int open = prefix.IndexOf('[');
                    part.Book = prefix.Substring(open + 1, close - open - 1);
                    prefix = prefix.Substring(close + 1);
                }
                part.Sheet = prefix;
            }
            var m = AreaRx.Match(rest);
            if (!m.Success)
            {
                part.Name = rest;
                return part;
            }
            part.Spill = m.Groups["spill"].Success;
            if (m.Groups["c1"].Success)
            {
                int r1 = int.Parse(m.Groups["r1"].Value), c1 = ColumnNumber(m.Groups["c1"].Value);
                int r2 = m.Groups["r2"].Success ? int.Parse(m.Groups["r2"].Value) : r1;
                int c2 = m.Groups["c2"].Success ? ColumnNumber(m.Groups["c2"].Value) : c1;
                part.Area = new Area(r1, c1, r2, c2);
            }
            else if (m.Groups["cc1"].Success)
                part.Area = new Area(1, ColumnNumber(m.Groups["cc1"].Value), MaxRows, ColumnNumber(m.Groups["cc2"].Value));
            else
                part.Area = new Area(int.Parse(m.Groups["rr1"].Value), 1, int.Parse(m.Groups["rr2"].Value), MaxCols);
            if (part.Area.Row1 < 1 || part.Area.Col1 < 1 || part.Area.Row2 > MaxRows || part.Area.Col2 > MaxCols)
                part.Name = rest;
            return part;
        }

        private static int LastBangOutsideQuotes(string text)
        {
            bool quoted = false;
            int last = -1;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'') quoted = !quoted;
                else if (text[i] == '!' && !quoted) last = i;
            }
            return last;
        }

        public static string Format(Area a, bool rowAbs = true, bool colAbs = true)
        {
            string r = rowAbs ? "$" : "", c = colAbs ? "$" : "";
            if (a.Row1 == 1 && a.Row2 == MaxRows)
                return $"{c}{ColumnLetters(a.Col1)}:{c}{ColumnLetters(a.Col2)}";
            if (a.Col1 == 1 && a.Col2 == MaxCols)
                return $"{r}{a.Row1}:{r}{a.Row2}";
            string first = $"{c}{ColumnLetters(a.Col1)}{r}{a.Row1}";
            return a.Rows == 1 && a.Cols == 1 ? first : $"{first}:{c}{ColumnLetters(a.Col2)}{r}{a.Row2}";
        }

        public static string QuoteSheet(string prefix)
        {
            return Regex.IsMatch(prefix, @"^[A-Za-z_\u0400-\u04FF][\w.\u0400-\u04FF]*$") && !Regex.IsMatch(prefix, @"^[A-Za-z]{1,3}\d+$")
                ? prefix : "'" + prefix.Replace("'", "''") + "'";
        }
    }
}
