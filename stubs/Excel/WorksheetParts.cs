// Stand-in for the parts of Excel's Worksheet that BrateLin reads besides cells: conditional formats, names,
// tables (ClosedXML's), query tables (none: the stand-in keeps no connections), charts (read from the saved file), deletion.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Worksheet
    {
        internal readonly List<FormatCondition> FormatRules = new List<FormatCondition>();

        public Names Names => new Names(Workbook, XL.DefinedNames);

        public ListObjects ListObjects => new ListObjects(this);

        /// <summary>
        /// This starts empty, whereas Excel lists the query tables the sheet holds.
        /// </summary>
        public QueryTables QueryTables { get; } = new QueryTables();

        /// <summary>The charts of the sheet as saved in the workbook's file, each with its series formulas.</summary>
        public dynamic ChartObjects(object Index = null)
        {
            // The Index argument is ignored and a list of every chart comes back, unlike Excel,
            // which returns the one chart named or numbered by Index; charts are read from the
            // file on disk, so changes since the last save don't show.
            var charts = new List<ChartObject>();
            if (!System.IO.File.Exists(Workbook.FullName)) return charts;
            using (var document = SpreadsheetDocument.Open(Workbook.FullName, false))
            {
                var part = document.WorkbookPart;
                var sheet = part.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().FirstOrDefault(s => s.Name == Name);
                var drawings = sheet == null ? null : ((WorksheetPart)part.GetPartById(sheet.Id)).DrawingsPart;
                foreach (var chart in drawings?.ChartParts ?? Enumerable.Empty<ChartPart>())
                    charts.Add(new ChartObject(chart.ChartSpace.Descendants().Where(e => e.LocalName == "ser").Select(SeriesFormula).Select(Workbook.ByBookName).ToList()));
            }
            return charts;
        }

        /// <summary>=SERIES(name, categories, values, order), as Excel shows a series.</summary>
        private static string SeriesFormula(DocumentFormat.OpenXml.OpenXmlElement series)
        {
            string Ref(string part) => series.Elements().FirstOrDefault(e => e.LocalName == part)?.Descendants().FirstOrDefault(e => e.LocalName == "f")?.InnerText ?? "";
            string order = series.Elements().FirstOrDefault(e => e.LocalName == "order")?.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value ?? "0";
            return $"=SERIES({Ref("tx")},{Ref("cat")},{Ref("val")},{int.Parse(order) + 1})";
        }

        public void Delete()
        {
            Application.RaiseBeforeDelete(this);
            Workbook.Worksheets.Items.Remove(this);
            XL.Delete();
            if (Workbook.ActiveSheetObject == this)
                Workbook.SetActiveSheet(Workbook.Worksheets.Items.FirstOrDefault());
        }
    }

    public class ChartObject
    {
        internal ChartObject(List<string> seriesFormulas) { Chart = new Chart(seriesFormulas); }
        public Chart Chart { get; }
    }

    public class Chart
    {
        private readonly List<string> _seriesFormulas;
        internal Chart(List<string> seriesFormulas) { _seriesFormulas = seriesFormulas; }
        /// <summary>
        /// Index is ignored and every series comes back, whereas Excel returns a single Series when
        /// Index is given.
        /// </summary>
        public dynamic SeriesCollection(object Index = null) => _seriesFormulas.Select(f => new Series { Formula = f }).ToList();
    }

    public class Series
    {
        public string Formula { get; internal set; }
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
