// Stand-in for the parts of Excel's Worksheet that BrateLin reads besides cells: conditional formats, names,
// tables (ClosedXML's), query tables and charts (none: the stand-in keeps no connections or charts), deletion.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Worksheet
    {
        internal readonly List<FormatCondition> FormatRules = new List<FormatCondition>();

        public Names Names => new Names(Workbook, XL.DefinedNames);

        public ListObjects ListObjects => new ListObjects(this);

        public QueryTables QueryTables { get; } = new QueryTables();

        public dynamic ChartObjects(object Index = null) => new List<object>();

        public void Delete()
        {
            Application.RaiseBeforeDelete(this);
            Workbook.Worksheets.Items.Remove(this);
            XL.Delete();
            if (Workbook.ActiveSheetObject == this)
                Workbook.SetActiveSheet(Workbook.Worksheets.Items.FirstOrDefault());
        }
    }

    public class ListObject
    {
        private readonly Worksheet _sheet;
        private readonly IXLTable _table;
        internal ListObject(Worksheet sheet, IXLTable table) { _sheet = sheet; _table = table; }

        public string Name => _table.Name;
        public Range Range => _sheet.Range[_table.RangeAddress.ToStringRelative(false)];
    }

    public class ListObjects : IEnumerable
    {
        private readonly Worksheet _sheet;
        internal ListObjects(Worksheet sheet) { _sheet = sheet; }
        public IEnumerator GetEnumerator() => _sheet.XL.Tables.Select(t => new ListObject(_sheet, t)).ToList().GetEnumerator();
    }

    public class QueryTable
    {
        private readonly QueryTables _owner;
        internal QueryTable(QueryTables owner) { _owner = owner; }
        public void Delete() => _owner.Items.Remove(this);
    }

    public class QueryTables : IEnumerable
    {
        internal readonly List<QueryTable> Items = new List<QueryTable>();
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }
}
