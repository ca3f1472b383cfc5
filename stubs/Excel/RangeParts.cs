// Stand-in for Excel's Range members beyond contents: number format, conditional formats, special cells,
// copy and paste special, and the dependents arrows (computed from the formulas of the workbook).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Range
    {
        /// <summary>
        /// Mimics the Excel range members for number formats, special cells, copy and paste
        /// special, and dependents arrows over a ClosedXML workbook, reading and writing cell
        /// styles and values directly. The static pattern finds cell, column and row references,
        /// optionally sheet-qualified, in a formula's text, so that Dependents can resolve each one
        /// and test it against this range.
        /// </summary>
        private static readonly Regex ReferenceRx = new Regex(
            @"(?<![\w.$'\]])(?:(?<sheet>'(?:[^']|'')+'|[A-Za-z_\u0400-\u04FF][\w.\u0400-\u04FF]*)!)?(?<ref>\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?\d+:\$?\d+)(?![\w(!])");

        /// <summary>The number format of the first cell; set on every cell (saved with the workbook).</summary>
        public dynamic NumberFormat
        {
            get
            {
                // Only the first cell is read; Excel gives null when the cells of the range differ
                // in number format.
                var nf = Worksheet.CellAt(Row, Column).Style.NumberFormat;
                // A built-in format that has no code here comes back as its id in text, where
                // Excel returns the format code itself.
                return string.IsNullOrEmpty(nf.Format) ? (nf.NumberFormatId == 0 ? "General" : nf.NumberFormatId.ToString()) : nf.Format;
            }
            set
            {
                lock (Application.Sync)
                    foreach (var cell in XLCells()) cell.Style.NumberFormat.Format = Convert.ToString(value);
            }
        }

        public FormatConditions FormatConditions => new FormatConditions(this);

        /// <summary>The cells of a kind; throws as Excel does when none is found.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var used = Worksheet.UsedRange.First;
            var found = new List<Area>();
            foreach (var a in AreaList)
            {
                for (int r = a.Row1; r <= Math.Min(a.Row2, used.Row2); r++)
                    for (int c = a.Col1; c <= Math.Min(a.Col2, used.Col2); c++)
                        if (Matches(Worksheet.CellAt(r, c), Type, Value))
                            found.Add(new Area(r, c, r, c));
            }
            if (found.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            return new Range(Worksheet, JoinRows(found));
        }

        private static bool Matches(IXLCell cell, XlCellType type, object value)
        {
            // Only blanks, validation and constants are handled. Any other kind, such as formulas
            // or visible cells, finds nothing and so throws, while Excel returns those cells.
            switch (type)
            {
                case XlCellType.xlCellTypeBlanks: return !cell.HasFormula && cell.Value.IsBlank;
                case XlCellType.xlCellTypeAllValidation: return cell.HasDataValidation;
                case XlCellType.xlCellTypeConstants:
                    if (cell.HasFormula || cell.Value.IsBlank) return false;
                    if (!(value is XlSpecialCellsValue kind)) return true;
                    return (kind.HasFlag(XlSpecialCellsValue.xlNumbers) && (cell.Value.IsNumber || cell.Value.IsDateTime || cell.Value.IsTimeSpan))
                        || (kind.HasFlag(XlSpecialCellsValue.xlTextValues) && cell.Value.IsText);
            }
            return false;
        }

        /// <summary>Joins single cells into runs along each row.</summary>
        private static List<Area> JoinRows(List<Area> cells)
        {
            var runs = new List<Area>();
            foreach (var cell in cells)
            {
                int last = runs.Count - 1;
                if (last >= 0 && runs[last].Row1 == cell.Row1 && runs[last].Col2 == cell.Col1 - 1)
                    runs[last] = new Area(cell.Row1, runs[last].Col1, cell.Row1, cell.Col1);
                else
                    runs.Add(cell);
            }
            return runs;
        }

        // ---- copy and paste ----

        /// <summary>The user's Ctrl+C: the host remembers the range and puts its text on the clipboard.</summary>
        public dynamic Copy(object Destination = null)
        {
            // Destination is ignored and nothing is written, while Excel copies straight into a
            // given destination.
            Application.CutCopyRange = this;
            string text = string.Join("\r\n", Enumerable.Range(0, First.Rows).Select(r => string.Join("\t",
                Enumerable.Range(0, First.Cols).Select(c => Worksheet.CellAt(Row + r, Column + c).GetFormattedString()))));
            try
            {
                var data = new System.Windows.Forms.DataObject();
                data.SetData(System.Windows.Forms.DataFormats.Text, text + "\r\n");
                data.SetData(System.Windows.Forms.DataFormats.CommaSeparatedValue, text.Replace('\t', ',') + "\r\n");
                System.Windows.Forms.Clipboard.SetDataObject(data, true);
            }
            catch (Exception)
            {
                // без буфера обмена (нет дисплея): вставка берёт запомненный диапазон
            }
            return true;
        }

        /// <summary>Pastes the copied range here: what (type), how (operation on numbers), skipping blanks, transposed.</summary>
        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll,
            XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            var source = Application.CutCopyRange ?? throw A1.Error();
            bool skip = SkipBlanks is bool s && s, transpose = Transpose is bool t && t;
            lock (Application.Sync)
            {
                for (int r = 0; r < source.First.Rows; r++)
                    for (int c = 0; c < source.First.Cols; c++)
                    {
                        var from = source.Worksheet.CellAt(source.Row + r, source.Column + c);
                        var to = Worksheet.CellAt(Row + (transpose ? c : r), Column + (transpose ? r : c));
                        if (skip && from.Value.IsBlank && !from.HasFormula) continue;
                        PasteCell(from, to, Paste, Operation);
                    }
            }
            return true;
        }

        private static void PasteCell(IXLCell from, IXLCell to, XlPasteType paste, XlPasteSpecialOperation operation)
        {
            bool formats = paste != XlPasteType.xlPasteValues && paste != XlPasteType.xlPasteFormulas
                && paste != XlPasteType.xlPasteComments && paste != XlPasteType.xlPasteValidation && paste != XlPasteType.xlPasteColumnWidths;
            bool contents = paste != XlPasteType.xlPasteFormats && paste != XlPasteType.xlPasteComments
                && paste != XlPasteType.xlPasteValidation && paste != XlPasteType.xlPasteColumnWidths;
            bool values = paste == XlPasteType.xlPasteValues || paste == XlPasteType.xlPasteValuesAndNumberFormats;

            if (paste == XlPasteType.xlPasteColumnWidths)
                to.WorksheetColumn().Width = from.WorksheetColumn().Width;
            if (paste == XlPasteType.xlPasteComments && from.HasComment)
                to.GetComment().AddText(from.GetComment().Text);
            if (formats || paste == XlPasteType.xlPasteFormulasAndNumberFormats)
                to.Style.NumberFormat.Format = from.Style.NumberFormat.Format;
            if (formats && paste != XlPasteType.xlPasteValuesAndNumberFormats && paste != XlPasteType.xlPasteFormulasAndNumberFormats)
                to.Style = from.Style;
            if (!contents) return;

            if (operation != XlPasteSpecialOperation.xlPasteSpecialOperationNone && from.Value.IsNumber && !from.HasFormula)
            {
                double a = to.Value.IsNumber ? to.Value.GetNumber() : 0, b = from.Value.GetNumber();
                switch (operation)
                {
                    case XlPasteSpecialOperation.xlPasteSpecialOperationAdd: to.Value = a + b; break;
                    case XlPasteSpecialOperation.xlPasteSpecialOperationSubtract: to.Value = a - b; break;
                    case XlPasteSpecialOperation.xlPasteSpecialOperationMultiply: to.Value = a * b; break;
                    case XlPasteSpecialOperation.xlPasteSpecialOperationDivide: to.Value = b == 0 ? XLError.DivisionByZero : a / b; break;
                }
                return;
            }
            if (from.HasFormula && !values)
                to.FormulaR1C1 = from.FormulaR1C1;
            else
                to.Value = from.Value;
        }

        // ---- dependents arrows ----

        public dynamic ShowDependents(object Remove = null) => true;

        /// <summary>
        /// Arrows from this cell to its dependents: first one arrow per other sheet (its links numbered), then the
        /// arrow to this sheet; past the last link it throws, past the last arrow it returns the cell itself.
        /// </summary>
        public dynamic NavigateArrow(object TowardPrecedent = null, object ArrowNumber = null, object LinkNumber = null)
        {
            // TowardPrecedent is ignored, so precedent arrows are never followed, unlike Excel.
            var dependents = Dependents();
            var otherSheets = dependents.Where(d => d.Worksheet != Worksheet).GroupBy(d => d.Worksheet).ToList();
            int arrow = Convert.ToInt32(ArrowNumber ?? 1), link = Convert.ToInt32(LinkNumber ?? 1);
            if (arrow <= otherSheets.Count)
            {
                var links = otherSheets[arrow - 1].ToList();
                if (link > links.Count) throw A1.Error();
                links[link - 1].Select();
                return links[link - 1];
            }
            var same = dependents.Where(d => d.Worksheet == Worksheet).ToList();
            if (arrow == otherSheets.Count + 1 && same.Count > 0)
            {
                if (link > same.Count) throw A1.Error();
                return same[link - 1];
            }
            return CellAt(1, 1);
        }

        /// <summary>The cells of this sheet whose formulas refer to this range; throws when there is none.</summary>
        public Range DirectDependents
        {
            get
            {
                var same = Dependents().Where(d => d.Worksheet == Worksheet).SelectMany(d => d.AreaList).ToList();
                if (same.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
                return new Range(Worksheet, same);
            }
        }

        /// <summary>Every formula cell of the workbook that refers to a cell of this range.</summary>
        private List<Range> Dependents()
        {
            var result = new List<Range>();
            foreach (var sheet in Worksheet.Workbook.Worksheets.Items)
                foreach (var cell in sheet.XL.CellsUsed(XLCellsUsedOptions.Contents).Where(c => c.HasFormula).ToList())
                {
                    string formula = Regex.Replace(cell.FormulaA1, "\"[^\"]*\"", "\"\"");
                    foreach (Match m in ReferenceRx.Matches(formula))
                    {
                        Range target;
                        try { target = Application.Resolve(m.Value, sheet); }
                        catch (COMException) { continue; }
                        if (target.Worksheet == Worksheet && target.AreaList.Any(a => AreaList.Any(a.Intersects)))
                        {
                            result.Add(new Range(sheet, new List<Area> { new Area(cell.Address.RowNumber, cell.Address.ColumnNumber, cell.Address.RowNumber, cell.Address.ColumnNumber) }));
                            break;
                        }
                    }
                }
            return result;
        }
    }

    public partial class Application
    {
        /// <summary>The range the user copied last.</summary>
        public Range CutCopyRange { get; internal set; }
    }

    public partial class Worksheet
    {
        /// <summary>
        /// The body is empty; Excel removes the tracer arrows from the sheet.
        /// </summary>
        public void ClearArrows() { }
    }
}
