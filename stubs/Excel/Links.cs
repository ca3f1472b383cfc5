// Stand-in for Excel's links to other workbooks (Workbook.LinkSources / BreakLink) and the data model
// (Workbook.Model.ModelTables; the stand-in keeps no model tables): references "[Book.xlsx]Sheet!A1" in formulas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Workbook
    {
        private static readonly Regex BookRx = new Regex(@"\[([^\[\]]+\.xl\w*)\]", RegexOptions.IgnoreCase);

        private IEnumerable<IXLCell> FormulaCells() =>
            Worksheets.Items.SelectMany(s => s.XL.CellsUsed(XLCellsUsedOptions.Contents)).Where(c => c.HasFormula).ToList();

        /// <summary>The other workbooks that formulas and names refer to; null when there is none, as in Excel.</summary>
        public dynamic LinkSources(object Type = null)
        {
            var books = FormulaCells().Select(c => c.FormulaA1).Concat(XL.DefinedNames.Select(n => n.RefersTo)).Concat(OtherNames.Select(n => (string)n.RefersTo))
                .SelectMany(f => BookRx.Matches(f ?? "").Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return books.Length == 0 ? null : books.Cast<object>().ToArray();
        }

        /// <summary>Formulas that refer to the book become their last values.</summary>
        public void BreakLink(string Name, XlLinkType Type)
        {
            lock (Application.Sync)
                foreach (var cell in FormulaCells().Where(c => c.FormulaA1.IndexOf("[" + Name + "]", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var value = cell.CachedValue;
                    cell.FormulaA1 = null;
                    cell.Value = value;
                }
        }

        public Model Model { get; } = new Model();
    }

    public class Model
    {
        public ModelTables ModelTables { get; } = new ModelTables();
    }

    public class ModelTable
    {
        private readonly ModelTables _owner;
        internal ModelTable(ModelTables owner, string name) { _owner = owner; Name = name; }
        public string Name { get; }
        public void Delete() => _owner.Items.Remove(this);
    }

    public class ModelTables : IEnumerable
    {
        internal readonly List<ModelTable> Items = new List<ModelTable>();
        public int Count => Items.Count;
        public ModelTable Item(object Index) => Items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }
}
