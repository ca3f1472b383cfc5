// Stand-in for Excel's Worksheet (Microsoft.Office.Interop.Excel.Worksheet / _Worksheet) over a ClosedXML sheet.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using XRange = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        RangeAccessor Range { get; }
        void Unprotect(object Password = null);
    }

    public partial class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook wb, IXLWorksheet xl)
        {
            Workbook = wb;
            XL = xl;
            // A reference to another sheet, as in Range["Sheet2!A1"], resolves to that sheet here,
            // while Excel's Worksheet.Range raises an error for it.
            Range = new RangeAccessor((cell1, cell2) => Application.Resolve(cell1, cell2, this));
        }

        internal IXLWorksheet XL { get; }
        internal Workbook Workbook { get; }

        public Application Application => Workbook.Application;
        public dynamic Parent => Workbook;
        public string Name
        {
            get => XL.Name;
            set => XL.Name = value;
        }
        public int Index => Workbook.Worksheets.Items.IndexOf(this) + 1;

        public XlSheetVisibility Visible
        {
            get => XL.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
                : XL.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVeryHidden;
            set => XL.Visibility = value == XlSheetVisibility.xlSheetVisible ? XLWorksheetVisibility.Visible
                : value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden : XLWorksheetVisibility.VeryHidden;
        }

        public bool ProtectContents => XL.IsProtected;
        public void Unprotect(object Password = null) => XL.Unprotect(Password as string);

        /// <summary>Worksheet.Range[Cell1, Cell2].</summary>
        public RangeAccessor Range { get; }

        /// <summary>Worksheet[address, null]: the same as Range[address].</summary>
        public XRange this[object Cell1, object Cell2] => Range[Cell1, Cell2];

        public XRange Cells => Whole(RangeKind.Cells);
        public XRange Rows => Whole(RangeKind.Rows);
        public XRange Columns => Whole(RangeKind.Columns);

        /// <summary>From A1 to the last used cell, as Excel counts it.</summary>
        public XRange UsedRange
        {
            get
            {
                var used = XL.RangeUsed(XLCellsUsedOptions.All);
                if (used == null) return Range["A1"];
                var last = used.RangeAddress.LastAddress;
                var first = used.RangeAddress.FirstAddress;
                return new XRange(this, new List<Area> { new Area(first.RowNumber, first.ColumnNumber, last.RowNumber, last.ColumnNumber) });
            }
        }

        public void Activate()
        {
            Workbook.SetActiveSheet(this);
        }

        internal IXLCell CellAt(int row, int col) => XL.Cell(row, col);

        internal DefinedName FindName(string name) =>
            XL.DefinedNames.TryGetValue(name, out var n) ? new DefinedName(n, Workbook) : null;

        internal XRange Span(XRange a, XRange b)
        {
            var all = a.AreaList.Concat(b.AreaList).ToList();
            return new XRange(this, new List<Area> { new Area(all.Min(x => x.Row1), all.Min(x => x.Col1), all.Max(x => x.Row2), all.Max(x => x.Col2)) });
        }

        private XRange Whole(RangeKind kind) =>
            new XRange(this, new List<Area> { new Area(1, 1, A1.MaxRows, A1.MaxCols) }, kind);
    }
}
