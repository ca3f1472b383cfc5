// Stand-in for Excel's Range (Microsoft.Office.Interop.Excel.Range): areas of one sheet whose cells live in ClosedXML.
// Dynamic, so that the interop's late-bound shapes (Address(RowAbsolute: …), Cells[r, c].Resize[…]) work as on COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind { Cells, Rows, Columns }

    public partial class Range : DynamicObject, IEnumerable
    {
        private readonly RangeKind _kind;

        internal Range(Worksheet sheet, List<Area> areas, RangeKind kind = RangeKind.Cells)
        {
            Worksheet = sheet;
            AreaList = areas;
            _kind = kind;
            Address = new AddressString(this);
            Resize = new RangeAccessor((rows, cols) => new Range(Worksheet, new List<Area>
            {
                new Area(Row, Column, Row + Convert.ToInt32(rows ?? First.Rows) - 1, Column + Convert.ToInt32(cols ?? First.Cols) - 1)
            }));
        }

        internal List<Area> AreaList { get; }
        internal Area First => AreaList[0];

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        /// <summary>Address, Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].</summary>
        public AddressString Address { get; }

        public int Row => First.Row1;
        public int Column => First.Col1;

        public int Count
        {
            get
            {
                switch (_kind)
                {
                    case RangeKind.Rows: return First.Rows;
                    case RangeKind.Columns: return First.Cols;
                    default: return checked((int)AreaList.Sum(a => (long)a.Rows * a.Cols));
                }
            }
        }

        public Range Cells => new Range(Worksheet, AreaList);
        public Range Rows => new Range(Worksheet, AreaList, RangeKind.Rows);
        public Range Columns => new Range(Worksheet, AreaList, RangeKind.Columns);
        public Areas Areas => new Areas(this);
        public Range EntireRow => new Range(Worksheet, AreaList.Select(a => new Area(a.Row1, 1, a.Row2, A1.MaxCols)).ToList());
        public Range EntireColumn => new Range(Worksheet, AreaList.Select(a => new Area(1, a.Col1, A1.MaxRows, a.Col2)).ToList());

        /// <summary>Resize[RowSize, ColumnSize].</summary>
        public RangeAccessor Resize { get; }

        /// <summary>The default member: Cells[row, column], Rows[i], Columns[i], Cells[i].</summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int i = Convert.ToInt32(RowIndex);
                if (_kind == RangeKind.Rows)
                    return new Range(Worksheet, new List<Area> { new Area(Row + i - 1, First.Col1, Row + i - 1, First.Col2) });
                if (_kind == RangeKind.Columns)
                    return new Range(Worksheet, new List<Area> { new Area(First.Row1, Column + i - 1, First.Row2, Column + i - 1) });
                if (ColumnIndex == null || ColumnIndex == Type.Missing)
                    return CellAt((i - 1) / First.Cols + 1, (i - 1) % First.Cols + 1);
                return CellAt(i, Convert.ToInt32(ColumnIndex));
            }
        }

        internal Range CellAt(int row, int col) =>
            new Range(Worksheet, new List<Area> { new Area(Row + row - 1, Column + col - 1, Row + row - 1, Column + col - 1) });

        internal IEnumerable<IXLCell> XLCells()
        {
            foreach (var a in AreaList)
                for (int r = a.Row1; r <= a.Row2; r++)
                    for (int c = a.Col1; c <= a.Col2; c++)
                        yield return Worksheet.CellAt(r, c);
        }

        public IEnumerator GetEnumerator()
        {
            switch (_kind)
            {
                case RangeKind.Rows:
                    for (int i = 1; i <= First.Rows; i++) yield return this[i];
                    break;
                case RangeKind.Columns:
                    for (int i = 1; i <= First.Cols; i++) yield return this[i];
                    break;
                default:
                    foreach (var a in AreaList)
                        for (int r = a.Row1; r <= a.Row2; r++)
                            for (int c = a.Col1; c <= a.Col2; c++)
                                yield return new Range(Worksheet, new List<Area> { new Area(r, c, r, c) });
                    break;
            }
        }

        // ---- contents ----

        public dynamic Formula
        {
            get => Read(FormulaOf);
            set => Write(value);
        }

        public dynamic Formula2
        {
            // Formula2 here gives and takes the same text as Formula, unlike Excel, where Formula
            // applies implicit intersection and Formula2 keeps dynamic-array behaviour.
            get => Formula;
            set => Formula = value;
        }

        /// <summary>The formula as the user's language shows it; the stand-in speaks English only.</summary>
        public dynamic FormulaLocal
        {
            get => Formula;
            set => Formula = value;
        }

        public dynamic FormulaR1C1
        {
            get => Read(c => c.HasFormula ? "=" + Worksheet.Workbook.ByBookName(c.FormulaR1C1) : FormulaOf(c));
            set => Write(value, true);
        }

        public dynamic Value
        {
            get => get_Value();
            set => Write(value);
        }

        public dynamic Value2
        {
            get => Read(c => Values.ToExcel(c.Value, true));
            set => Write(value);
        }

        /// <summary>
        /// RangeValueDataType is ignored in this stub, unlike Excel, which returns other forms for
        /// some of its values, such as XML for xlRangeValueXMLSpreadsheet.
        /// </summary>
        public dynamic get_Value(object RangeValueDataType = null) => Read(c => Values.ToExcel(c.Value, false));

        public dynamic Text => Read(c => c.GetFormattedString());

        public void Calculate()
        {
            // This stub recalculates every formula in the whole workbook, unlike Excel, whose
            // Range.Calculate recalculates only the cells of the range.
            lock (Application.Sync) Worksheet.Workbook.XL.RecalculateAllFormulas();
        }

        // ---- merge, select ----

        public dynamic MergeCells => Worksheet.CellAt(Row, Column).IsMerged();

        public Range MergeArea
        {
            get
            {
                var cell = Worksheet.CellAt(Row, Column);
                if (!cell.IsMerged()) return CellAt(1, 1);
                var a = cell.MergedRange().RangeAddress;
                return new Range(Worksheet, new List<Area> { new Area(a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber) });
            }
        }

        public dynamic Select()
        {
            if (Worksheet.Visible != XlSheetVisibility.xlSheetVisible) throw A1.Error();
            Worksheet.Activate();
            Worksheet.Workbook.Window.Select(this, null);
            Application.RaiseSelectionChange(Worksheet, this);
            return true;
        }

        public dynamic Activate()
        {
            Worksheet.Activate();
            Range selection = Worksheet.Workbook.Window.Selection;
            if (selection.AreaList.Any(a => a.Contains(Row, Column)))
                Worksheet.Workbook.Window.Select(selection, CellAt(1, 1));
            else
                Select();
            return true;
        }

        // ---- helpers ----

        private string FormulaOf(IXLCell c)
        {
            if (c.HasFormula) return "=" + Worksheet.Workbook.ByBookName(c.FormulaA1);
            var v = c.Value;
            switch (v.Type)
            {
                case XLDataType.Blank: return "";
                case XLDataType.Boolean: return v.GetBoolean() ? "TRUE" : "FALSE";
                case XLDataType.Number: return v.GetNumber().ToString(CultureInfo.InvariantCulture);
                case XLDataType.DateTime: return v.GetDateTime().ToOADate().ToString(CultureInfo.InvariantCulture);
                case XLDataType.Error: return v.ToString(CultureInfo.InvariantCulture);
                default: return v.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>One value for one cell, else a 1-based array of the first area.</summary>
        private object Read(Func<IXLCell, object> read)
        {
            lock (Application.Sync)
            {
                var a = First;
                if (a.Rows == 1 && a.Cols == 1) return read(Worksheet.CellAt(a.Row1, a.Col1));
                var array = Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
                for (int r = 1; r <= a.Rows; r++)
                    for (int c = 1; c <= a.Cols; c++)
                        array.SetValue(read(Worksheet.CellAt(a.Row1 + r - 1, a.Col1 + c - 1)), r, c);
                return array;
            }
        }

        /// <summary>Writes a value, a formula (relative references follow each cell, as Excel fills them) or an array.</summary>
        private void Write(object value, bool r1c1 = false)
        {
            lock (Application.Sync)
            {
                if (value is Array array && array.Rank == 2)
                {
                    // A two-dimensional array is written from the top-left cell at its own size,
                    // whatever the range's size, unlike Excel, which writes only into the range's
                    // own cells.
                    int r0 = array.GetLowerBound(0), c0 = array.GetLowerBound(1);
                    for (int r = 0; r < array.GetLength(0); r++)
                        for (int c = 0; c < array.GetLength(1); c++)
                            SetCell(Worksheet.CellAt(Row + r, Column + c), array.GetValue(r0 + r, c0 + c), r1c1);
                    return;
                }
                string text = value as string;
                if (text != null && text.StartsWith("=") && text.Length > 1 && !r1c1)
                {
                    var first = Worksheet.CellAt(Row, Column);
                    first.FormulaA1 = text.Substring(1);
                    text = "=" + first.FormulaR1C1;
                    r1c1 = true;
                }
                foreach (var cell in XLCells())
                    SetCell(cell, text ?? value, r1c1);
            }
        }

        private static void SetCell(IXLCell cell, object value, bool r1c1)
        {
            switch (value)
            {
                case null: cell.Clear(XLClearOptions.Contents); break;
                case string s when s.StartsWith("=") && s.Length > 1:
                    if (r1c1) cell.FormulaR1C1 = s.Substring(1); else cell.FormulaA1 = s.Substring(1);
                    break;
                case string s when s.Length == 0: cell.Clear(XLClearOptions.Contents); break;
                case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d): cell.Value = d; break;
                case string s when s.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || s.Equals("FALSE", StringComparison.OrdinalIgnoreCase):
                    cell.Value = s.Equals("TRUE", StringComparison.OrdinalIgnoreCase); break;
                case string s: cell.Value = s; break;
                case bool b: cell.Value = b; break;
                case DateTime dt: cell.Value = dt; break;
                default: cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
            }
        }

        /// <summary>The late-bound call Address(RowAbsolute: …, ColumnAbsolute: …, ReferenceStyle: …, External: …).</summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            if (binder.Name != "Address") return false;
            var names = new[] { "RowAbsolute", "ColumnAbsolute", "ReferenceStyle", "External", "RelativeTo" };
            var values = new object[5];
            int positional = args.Length - binder.CallInfo.ArgumentNames.Count;
            for (int i = 0; i < args.Length; i++)
                values[i < positional ? i : Array.IndexOf(names, binder.CallInfo.ArgumentNames[i - positional])] = args[i];
            result = Address[values[0], values[1], values[2] is XlReferenceStyle s ? s : XlReferenceStyle.xlA1, values[3], values[4]];
            return true;
        }

        public override string ToString() => Address;
    }

    public class Areas : IEnumerable
    {
        private readonly Range _range;
        internal Areas(Range range) { _range = range; }
        public int Count => _range.AreaList.Count;
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Range this[int Index] => new Range(_range.Worksheet, new List<Area> { _range.AreaList[Index - 1] });
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
    }

    /// <summary>Range.Address: a string, and the indexed property Address[RowAbsolute, ColumnAbsolute, …].</summary>
    public sealed class AddressString
    {
        private readonly Range _range;
        internal AddressString(Range range) { _range = range; }

        public string this[object RowAbsolute, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null]
        {
            get
            {
                // ReferenceStyle and RelativeTo are ignored in this stub, so the address is always
                // A1-style, unlike Excel, which gives an R1C1 address for xlR1C1.
                bool rowAbs = !(RowAbsolute is bool r) || r, colAbs = !(ColumnAbsolute is bool c) || c;
                string text = string.Join(",", _range.AreaList.Select(a => A1.Format(a, rowAbs, colAbs)));
                if (External is bool e && e)
                    text = A1.QuoteSheet("[" + _range.Worksheet.Workbook.Name + "]" + _range.Worksheet.Name) + "!" + text;
                return text;
            }
        }

        public override string ToString() => this[true, true];
        public static implicit operator string(AddressString a) => a?.ToString();
        public static bool operator ==(AddressString a, AddressString b) => a?.ToString() == b?.ToString();
        public static bool operator !=(AddressString a, AddressString b) => !(a == b);
        public override bool Equals(object obj) => obj?.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
        public string Replace(string oldValue, string newValue) => ToString().Replace(oldValue, newValue);
        public bool Contains(string value) => ToString().Contains(value);
        public int Length => ToString().Length;
    }
}
