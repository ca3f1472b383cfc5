// Stand-in for Excel's links to other workbooks (Workbook.LinkSources / BreakLink) and the data model
// (Workbook.Model.ModelTables; the stand-in keeps no model tables): references "[Book.xlsx]Sheet!A1" and "Book.xlsx!Name"
// in formulas; "[1]", as files keep them, is shown by the name of the book in the file's first external link.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Workbook
    {
        private static readonly Regex BookRx = new Regex(@"\[([^\[\]]+\.xl\w*)\]|([^\[\]'""=!(),;:+\-*/&^<> ]+\.xl\w*)!", RegexOptions.IgnoreCase);
        private static readonly Regex IndexRx = new Regex(@"""[^""]*""|(?<![\w.\[\]])\[(\d+)\](!?)");
        private string[] _externalBooks = new string[0];

        /// <summary>As Excel opens a book: reads the books of its external links and calculates the formulas anew;
        /// formulas into other books keep the values the file holds.</summary>
        private void Opened()
        {
            using (var document = SpreadsheetDocument.Open(_fullName, false))
            {
                var part = document.WorkbookPart;
                _externalBooks = (part.Workbook.ExternalReferences?.Elements<ExternalReference>() ?? Enumerable.Empty<ExternalReference>())
                    .Select(r => part.GetPartById(r.Id))
                    .Select(link => (link as ExternalWorkbookPart)?.ExternalLink?.GetFirstChild<ExternalBook>()?.Id?.Value is string id
                        ? link.GetExternalRelationship(id).Uri.OriginalString : null)
                    .Select(target => target == null ? null : System.IO.Path.GetFileName(Uri.UnescapeDataString(target).Replace('\\', '/')))
                    .ToArray();
            }
            foreach (var cell in FormulaCells().Where(c => !Books(c.FormulaA1).Any()))
                cell.InvalidateFormula();
        }

        /// <summary>"[1]Sheet!A1" and "[1]!Name" as Excel shows them: "[Book.xlsx]Sheet!A1", "Book.xlsx!Name".</summary>
        internal string ByBookName(string text) => text == null ? null : IndexRx.Replace(text, m =>
        {
            int i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : -1;
            if (i < 0 || i >= _externalBooks.Length || _externalBooks[i] == null) return m.Value;
            return m.Groups[2].Value == "!" ? A1.QuoteSheet(_externalBooks[i]) + "!" : "[" + _externalBooks[i] + "]";
        });

        /// <summary>The books that a formula or a name refers to.</summary>
        private IEnumerable<string> Books(string text) =>
            BookRx.Matches(ByBookName(text) ?? "").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);

        private IEnumerable<IXLCell> FormulaCells() =>
            Worksheets.Items.SelectMany(s => s.XL.CellsUsed(XLCellsUsedOptions.Contents)).Where(c => c.HasFormula).ToList();

        /// <summary>The other workbooks that formulas and names refer to; null when there is none, as in Excel.</summary>
        public dynamic LinkSources(object Type = null)
        {
            var books = FormulaCells().Select(c => c.FormulaA1).Concat(XL.DefinedNames.Select(n => n.RefersTo)).Concat(OtherNames.Select(n => (string)n.RefersTo))
                .SelectMany(Books).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return books.Length == 0 ? null : books.Cast<object>().ToArray();
        }

        /// <summary>Formulas that refer to the book become their last values.</summary>
        public void BreakLink(string Name, XlLinkType Type)
        {
            lock (Application.Sync)
                foreach (var cell in FormulaCells().Where(c => Books(c.FormulaA1).Contains(Name, StringComparer.OrdinalIgnoreCase)))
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
