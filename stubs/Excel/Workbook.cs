// Stand-in for Excel's Workbooks, Workbook, Sheets, Names, Name and Window: a workbook is an .xlsx file loaded
// into ClosedXML; each workbook, sheet and window is one object for its whole life.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps the list of open workbooks, each wrapping a ClosedXML workbook whose sheets and window
    /// are created once, at construction. Open returns an already-open book found by full path or
    /// file name before loading a file, Add makes an unsaved book, and each new book becomes
    /// active. Names lists ClosedXML's defined names, followed by those kept only in memory.
    /// </summary>
    public class Workbooks : IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Workbook> Items = new List<Workbook>();
        internal Workbooks(Application app) { _app = app; }

        public int Count => Items.Count;
        public Application Application => _app;

        /// <summary>Workbooks[name] or Workbooks[index]; throws as Excel does when absent.</summary>
        public Workbook this[object Index] =>
            Index is int i ? Items[i - 1] : Find(Convert.ToString(Index)) ?? throw A1.Error();

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        internal Workbook Find(string name) =>
            Items.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(w.FullName, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Only the file name is used; UpdateLinks, ReadOnly, Password and the other arguments are
        /// ignored.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null)
        {
            string full = Path.GetFullPath(Filename);
            var open = Find(full) ?? Find(Path.GetFileName(full));
            if (open != null) { open.Activate(); return open; }
            if (!File.Exists(full)) throw A1.Error();
            return Attach(new XLWorkbook(full), full);
        }

        /// <summary>A new workbook with one sheet, never saved.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored, while Excel would base the new book on it.
            var xl = new XLWorkbook();
            xl.AddWorksheet("Лист1");
            return Attach(xl, null, "Книга" + (Items.Count + 1));
        }

        private Workbook Attach(XLWorkbook xl, string fullName, string name = null)
        {
            var wb = new Workbook(_app, xl, fullName, name);
            Items.Add(wb);
            wb.Activate();
            return wb;
        }
    }

    public partial class Workbook
    {
        private string _fullName, _name;
        private Worksheet _activeSheet;

        internal Workbook(Application app, XLWorkbook xl, string fullName, string name)
        {
            Application = app;
            XL = xl;
            _fullName = fullName;
            _name = name ?? System.IO.Path.GetFileName(fullName);
            Worksheets = new Sheets(this);
            Window = new Window(this);
            _activeSheet = Worksheets.Items.FirstOrDefault(s => s.XL.TabActive) ?? Worksheets.Items.FirstOrDefault();
            if (fullName != null) Opened();
        }

        internal XLWorkbook XL { get; }
        internal Window Window { get; }
        internal Worksheet ActiveSheetObject => _activeSheet;

        public Application Application { get; }
        public dynamic Parent => Application;
        public string Name => _name;
        /// <summary>The path of the saved file; the bare name for a workbook never saved.</summary>
        public string FullName => _fullName ?? _name;
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Names Names => new Names(this, XL.DefinedNames);

        /// <summary>Names whose reference ClosedXML cannot parse (into other books): kept by the stand-in, not saved.</summary>
        internal readonly List<Name> OtherNames = new List<Name>();

        public void Activate()
        {
            Application.SetActive(this);
        }

        internal void SetActiveSheet(Worksheet sheet)
        {
            _activeSheet = sheet;
            Activate();
        }

        public void Save()
        {
            if (_fullName == null) throw A1.Error();
            lock (Application.Sync) XL.Save();
        }

        public void SaveAs(object Filename)
        {
            string full = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            lock (Application.Sync) XL.SaveAs(full);
            _fullName = full;
            _name = System.IO.Path.GetFileName(full);
        }

        public void Close(object SaveChanges = null)
        {
            if (Application.RaiseBeforeClose(this)) return;
            // When SaveChanges is left out, the book closes without saving, where Excel would ask
            // the user if the book has changes.
            if (SaveChanges is bool save && save) Save();
            Application.Workbooks.Items.Remove(this);
            if (Application.ActiveWorkbook == this)
                Application.SetActive(Application.Workbooks.Items.LastOrDefault());
        }

        internal DefinedName FindName(string name)
        {
            return XL.DefinedNames.TryGetValue(name, out var n) ? new DefinedName(n, this) : null;
        }
    }

    /// <summary>Workbook.Worksheets / Workbook.Sheets.</summary>
    public class Sheets : IEnumerable
    {
        private readonly Workbook _wb;
        internal readonly List<Worksheet> Items;

        internal Sheets(Workbook wb)
        {
            _wb = wb;
            Items = wb.XL.Worksheets.Select(s => new Worksheet(wb, s)).ToList();
        }

        public int Count => Items.Count;

        /// <summary>Sheets[name] or Sheets[index]; throws as Excel does when absent.</summary>
        public dynamic this[object Index] =>
            Index is int i ? (i >= 1 && i <= Items.Count ? Items[i - 1] : throw A1.Error()) : Find(Convert.ToString(Index)) ?? throw A1.Error();

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        internal Worksheet Find(string name) =>
            Items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Names : IEnumerable
    {
        private readonly Workbook _wb;
        private readonly IXLDefinedNames _names;
        internal Names(Workbook wb, IXLDefinedNames names) { _wb = wb; _names = names; }

        private List<Name> Items => _names.ToList().Select(n => (Name)new DefinedName(n, _wb)).Concat(_wb.OtherNames).ToList();
        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public Name Add(string Name, object RefersTo)
        {
            string text = Convert.ToString(RefersTo).TrimStart('=');
            try
            {
                return new DefinedName(_names.Add(Name, text), _wb);
            }
            catch (ClosedXML.Parser.ParsingException)
            {
                var name = new OtherName(_wb, Name, text);
                _wb.OtherNames.Add(name);
                return name;
            }
        }
    }

    internal sealed class OtherName : Name
    {
        private readonly Workbook _wb;
        internal OtherName(Workbook wb, string name, string refersTo) { _wb = wb; Name = name; RefersTo = "=" + refersTo; }

        public string Name { get; }
        public dynamic RefersTo { get; set; }
        public bool Visible { get; set; } = true;
        public void Delete() => _wb.OtherNames.Remove(this);
    }

    /// <summary>A defined name (an interface, as in the interop, so that it can have a member Name).</summary>
    public interface Name
    {
        string Name { get; }
        dynamic RefersTo { get; set; }
        bool Visible { get; set; }
        void Delete();
    }

    internal sealed class DefinedName : Name
    {
        private readonly IXLDefinedName _xl;
        private readonly Workbook _wb;
        internal DefinedName(IXLDefinedName xl, Workbook wb) { _xl = xl; _wb = wb; }

        public string Name => _xl.Name;
        public dynamic RefersTo
        {
            get => "=" + _wb.ByBookName(_xl.RefersTo);
            set => _xl.RefersTo = Convert.ToString(value).TrimStart('=');
        }
        public bool Visible
        {
            get => _xl.Visible;
            set => _xl.Visible = value;
        }
        internal string RefersToRange => _xl.RefersTo;
        public void Delete() => _xl.Delete();
    }

    public class Window
    {
        private readonly Workbook _wb;
        private Range _selection, _activeCell;
        internal Window(Workbook wb) { _wb = wb; }

        /// <summary>
        /// This is a hash code of the workbook object, not a window handle as in Excel.
        /// </summary>
        public int Hwnd => _wb.GetHashCode();

        public dynamic Selection
        {
            get
            {
                var sheet = _wb.ActiveSheetObject;
                if (_selection == null || _selection.Worksheet != sheet)
                    Select(sheet.Range["A1"], null);
                return _selection;
            }
        }

        public Range ActiveCell
        {
            get { var _ = Selection; return _activeCell; }
        }

        /// <summary>The cells on the screen: the first 30 rows and 15 columns of the sheet.</summary>
        public Range VisibleRange => _wb.ActiveSheetObject.Range["A1:O30"];

        public void Activate() => _wb.Activate();

        internal void Select(Range range, Range activeCell)
        {
            _selection = range;
            _activeCell = activeCell ?? range.CellAt(1, 1);
        }
    }
}
