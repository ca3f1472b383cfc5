// Stand-in for Excel's Application object (Microsoft.Office.Interop.Excel.Application): holds the open workbooks,
// the active window, selection and application flags; formulas are calculated by ClosedXML.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using XRange = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);

    public interface AppEvents_Event
    {
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
    }

    public interface _Application
    {
    }

    public partial class Application : _Application, AppEvents_Event
    {
        internal readonly object Sync = new object();
        private Workbook _activeWorkbook;

        public Application()
        {
            Workbooks = new Workbooks(this);
            Range = new RangeAccessor((cell1, cell2) => Resolve(cell1, cell2, ActiveSheet as Worksheet));
        }

        public event AppEvents_WindowActivateEventHandler WindowActivate;

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => _activeWorkbook;
        public dynamic ActiveSheet => _activeWorkbook?.ActiveSheetObject;
        public Window ActiveWindow => _activeWorkbook?.Window;
        public XRange ActiveCell => ActiveWindow?.ActiveCell;
        public dynamic Selection => ActiveWindow?.Selection;

        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool Visible { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        /// <summary>
        /// Always "16.0" here; Excel returns the version of the running installation.
        /// </summary>
        public string Version => "16.0";

        /// <summary>Keys bound by OnKey: key text → macro name ("" — the key does nothing).</summary>
        public Dictionary<string, string> KeyBindings { get; } = new Dictionary<string, string>();

        /// <summary>Without a procedure the key gets back its normal Excel action.</summary>
        public void OnKey(string Key, object Procedure = null)
        {
            // OnKey only records the binding in KeyBindings, whereas Excel hooks the key itself so
            // that pressing it runs the macro.
            if (Procedure == null)
                KeyBindings.Remove(Key);
            else
                KeyBindings[Key] = (string)Procedure;
        }

        /// <summary>Application.Range[Cell1, Cell2].</summary>
        public RangeAccessor Range { get; }

        /// <summary>Application[address, null]: the same as Range[address].</summary>
        public XRange this[object Cell1, object Cell2] => Range[Cell1, Cell2];

        public XRange Union(XRange Arg1, XRange Arg2, params XRange[] more)
        {
            // Null arguments are dropped here, whereas Excel's Union raises an error when given
            // Nothing.
            var all = new[] { Arg1, Arg2 }.Concat(more).Where(r => r != null).ToList();
            if (all.Any(r => r.Worksheet != all[0].Worksheet))
                throw A1.Error();
            return new XRange(all[0].Worksheet, all.SelectMany(r => r.AreaList).ToList());
        }

        public XRange Intersect(XRange Arg1, XRange Arg2)
        {
            if (Arg1.Worksheet != Arg2.Worksheet) throw A1.Error();
            var areas = (from a in Arg1.AreaList from b in Arg2.AreaList where a.Intersects(b) select a.Intersect(b)).ToList();
            return areas.Count == 0 ? null : new XRange(Arg1.Worksheet, areas);
        }

        /// <summary>Evaluates a formula on the active sheet: Excel's value types, or a Range for a pure reference.</summary>
        public dynamic Evaluate(object Name)
        {
            // No length check is made, whereas Excel's Evaluate fails on text longer than 255
            // characters.
            string text = Convert.ToString(Name).Trim();
            if (text.StartsWith("=")) text = text.Substring(1);
            var sheet = (Worksheet)ActiveSheet;
            try
            {
                return Resolve(text, sheet);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            try
            {
                lock (Sync)
                    return Values.FromEvaluation(sheet.XL.Evaluate(text, ActiveCell?.Address[false, false]), this, sheet);
            }
            catch (Exception)
            {
                return Values.NameError;
            }
        }

        internal void SetActive(Workbook workbook)
        {
            if (_activeWorkbook == workbook) return;
            _activeWorkbook = workbook;
            // WindowActivate is raised here even when EnableEvents is false, unlike Excel, which
            // raises no events then.
            if (workbook != null) WindowActivate?.Invoke(workbook, workbook.Window);
        }

        /// <summary>Range[Cell1, Cell2]: a reference text or a range, spanned to the second one when given.</summary>
        internal XRange Resolve(object cell1, object cell2, Worksheet context)
        {
            if (cell1 is XRange r1)
                return cell2 is XRange r2 ? r1.Worksheet.Span(r1, r2) : r1;
            var range = Resolve(Convert.ToString(cell1), context);
            return cell2 == null || cell2 == Type.Missing ? range : range.Worksheet.Span(range, Resolve(Convert.ToString(cell2), range.Worksheet));
        }

        /// <summary>Resolves a reference text ("A1", "'[Book.xlsx]Sheet'!A1:B2", "Name", "A1,B2") against a sheet.</summary>
        internal XRange Resolve(string text, Worksheet context)
        {
            if (string.IsNullOrWhiteSpace(text)) throw A1.Error();
            var areas = new List<Area>();
            Worksheet sheet = null;
            foreach (string piece in A1.SplitList(text))
            {
                XRange r = ResolvePart(A1.Parse(piece), context);
                if (sheet != null && r.Worksheet != sheet) throw A1.Error();
                sheet = r.Worksheet;
                areas.AddRange(r.AreaList);
            }
            return new XRange(sheet, areas);
        }

        private XRange ResolvePart(RefPart part, Worksheet context)
        {
            Workbook book = part.Book != null ? Workbooks.Find(part.Book) : context?.Workbook ?? ActiveWorkbook;
            if (book == null) throw A1.Error();
            Worksheet sheet = part.Sheet != null ? book.Worksheets.Find(part.Sheet) : (part.Book != null ? null : context) ?? book.ActiveSheetObject;
            if (sheet == null) throw A1.Error();
            if (part.Name != null)
            {
                var name = sheet.FindName(part.Name) ?? book.FindName(part.Name);
                if (name == null) throw A1.Error();
                return Resolve(name.RefersToRange, sheet);
            }
            var range = new XRange(sheet, new List<Area> { part.Area });
            // A spill reference gives only the anchor cell here, while Excel's A1# refers to the
            // whole spilled array and fails when the cell does not spill.
            return part.Spill && !sheet.CellAt(part.Area.Row1, part.Area.Col1).HasFormula ? throw A1.Error() : range;
        }
    }

    /// <summary>A named indexed property: Range[Cell1, Cell2], Resize[rows, cols].</summary>
    public class RangeAccessor
    {
        private readonly Func<object, object, XRange> _get;
        internal RangeAccessor(Func<object, object, XRange> get) { _get = get; }
        public XRange this[object Cell1, object Cell2 = null] => _get(Cell1, Cell2);
    }

    /// <summary>Excel's value types from ClosedXML values.</summary>
    internal static class Values
    {
        public static readonly int NameError = -2146826259;

        public static object ToExcel(XLCellValue v, bool value2)
        {
            switch (v.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Text: return v.GetText();
                case XLDataType.Error: return ErrorCode(v.GetError());
                case XLDataType.DateTime: return value2 ? (object)v.GetDateTime().ToOADate() : v.GetDateTime();
                case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
            }
            return null;
        }

        public static int ErrorCode(XLError e)
        {
            switch (e)
            {
                case XLError.NullValue: return -2146826288;
                case XLError.DivisionByZero: return -2146826281;
                case XLError.IncompatibleValue: return -2146826273;
                case XLError.CellReference: return -2146826265;
                case XLError.NameNotRecognized: return -2146826259;
                case XLError.NumberInvalid: return -2146826252;
                default: return -2146826246;
            }
        }

        public static object FromEvaluation(object result, Application app, Worksheet sheet)
        {
            switch (result)
            {
                case XLCellValue v: return ToExcel(v, false);
                case IXLRange r: return app.Resolve(r.RangeAddress.ToStringRelative(true), sheet.Workbook.Worksheets.Find(r.Worksheet.Name));
                case IXLCell c: return app.Resolve(c.Address.ToStringRelative(true), sheet.Workbook.Worksheets.Find(c.Worksheet.Name));
                case XLError e: return ErrorCode(e);
                case int i: return (double)i;
                case float f: return (double)f;
                case decimal d: return (double)d;
                default: return result;
            }
        }
    }
}
