/*
 * Walks a parsed formula tree and gives each node a display value and, where one can be traced,
 * the worksheet cells that value came from, using a live Excel Application through interop.
 * CalculateTreeArgs is the entry point: it resets the per-run caches, captures the root cell's
 * formula, then drives the recursive FillValuesAndSomeLocationInternalAsync. That method
 * dispatches on node type and function name to evaluators and to location finders for lookups,
 * INDEX, OFFSET, SUMIF(S), MIN/MAX and INDIRECT. Evaluation goes through GlobalEvaluateManager,
 * which caches by formula text and, when Application.Evaluate gives nothing, pastes the formula
 * into the root cell; CalculateTreeArgs puts that cell and the screen state back in its finally
 * block. The caches and flags are static and reset by CalculateTreeArgs, so two runs must not
 * overlap.
 */
using BrateLin.Entities;
using BrateLin.Support;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Application = Microsoft.Office.Interop.Excel.Application;
using Name = Microsoft.Office.Interop.Excel.Name;

namespace BrateLin.Managers
{
    internal static class CalculationManager
    {
        /// <summary>
        /// Host Excel application, which must be set before CalculateTreeArgs runs. The methods
        /// here reach Excel through it, and ExApp[address, null] resolves an A1 reference, with or
        /// without a book and sheet part, to a Range.
        /// </summary>
        public static Application ExApp { get; set; }
        /// <summary>
        /// Copy of the tree's root node, made at the start of each run. Its Location is the cell
        /// that PasteFormulaAndGetValue overwrites, and its InnerFormula holds the original formula
        /// text that CalculateTreeArgs writes back. Its ShortName also supplies row numbers for
        /// named-range, structured-reference and INDIRECT resolution.
        /// </summary>
        private static RootCell RootCell { get; set; }
        /// <summary>
        /// True when the root's worksheet has protected contents. In that case screen updating is
        /// left alone and GlobalEvaluateManager never pastes into the root cell, so formulas that
        /// Evaluate cannot handle get only the plain Evaluate fallback.
        /// </summary>
        private static bool IsProtectedSheet { get; set; }
        /// <summary>
        /// Records whether reading Formula2 on the root cell succeeded. It selects Formula2 and the
        /// spill reference (address + "#") over Formula and the plain cell value, both for the
        /// paste and for the final restore.
        /// </summary>
        private static bool IsNewestVersion { get; set; }
        /// <summary>
        /// Created by the first paste of a run and disposed in CalculateTreeArgs' finally block. A
        /// non-null value means the calculation mode has already been switched to manual during
        /// this run.
        /// </summary>
        private static ExcelState? _temporaryFormulaEvaluationState;
        /// <summary>
        /// Set right after the temporary state is ensured and before the formula write. Because of
        /// that order, CalculateTreeArgs restores the original formula even when the write itself
        /// throws.
        /// </summary>
        private static bool _rootCellFormulaWasTemporarilyChanged;
        /// <summary>
        /// Calculation mode seen before the first paste. RestoreCalculationMode writes it back and
        /// clears it, and does nothing while it is null.
        /// </summary>
        private static XlCalculation? _originalCalculationMode;

        /// <summary>
        /// Per-run caches, cleared at the start of CalculateTreeArgs. Sheet and used-range entries
        /// are keyed only by sheet name, compared case-insensitively. The first open workbook found
        /// to hold a sheet of that name fills the entry, so same-named sheets in different
        /// workbooks share one entry.
        /// </summary>
        private static Dictionary<string, Worksheet> _worksheetCache = new Dictionary<string, Worksheet>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, Microsoft.Office.Interop.Excel.Range> _usedRangeCache = new Dictionary<string, Microsoft.Office.Interop.Excel.Range>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Evaluation results keyed by the SimplifyFormula output with ordinal comparison. A
        /// formula text that appears at several nodes is therefore evaluated once per run. Null
        /// results are never stored, so they are retried on the next request.
        /// </summary>
        private static Dictionary<string, object> _evaluationCache = new Dictionary<string, object>(StringComparer.Ordinal);

        // ── Diagnostic telemetry ──────────────────────────────────────────────
        private static Stopwatch _treeStopwatch = new Stopwatch();
        /// <summary>
        /// Elapsed milliseconds of _treeStopwatch at each named checkpoint. A repeated name keeps
        /// only its latest time.
        /// </summary>
        private static Dictionary<string, double> _telemetryMarks = new Dictionary<string, double>();

        private static void TelemetryMark(string name)
        {
            _telemetryMarks[name] = _treeStopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Appends one block of checkpoint times to calc_telemetry.log in a BrateLin folder under
        /// the local application-data directory, creating the folder if needed. Any exception from
        /// formatting or I/O is swallowed.
        /// </summary>
        private static void LogTelemetry()
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("=== CalculationManager telemetry ===");
                foreach (var kvp in _telemetryMarks)
                    sb.AppendLine($"  {kvp.Key}: {kvp.Value:F3} ms");
                sb.AppendLine("====================================");
                // Write to a log file inside LocalApplicationData\BrateLin
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "BrateLin", "calc_telemetry.log");
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, sb.ToString());
            }
            catch
            {
                // Telemetry must never affect normal operation.
            }
        }

        /// <summary>
        /// Runs one pass over a tree, and the order of steps matters. Caches and flags are reset
        /// first so nothing leaks from the previous tree. RootCell and its formula are captured
        /// before any paste can overwrite the root cell. The restore in finally runs even when the
        /// walk throws. Exceptions from the walk are swallowed by the empty catch, while the
        /// restore, disposal and logging still happen.
        /// </summary>
        public async static Task CalculateTreeArgs(FormulaNode rootNode)
        {
            _worksheetCache.Clear();
            _usedRangeCache.Clear();
            _evaluationCache.Clear();
            _telemetryMarks.Clear();
            _temporaryFormulaEvaluationState = null;
            _rootCellFormulaWasTemporarilyChanged = false;
            _treeStopwatch.Restart();

            RootCell = rootNode.CopyBase();
            TelemetryMark("rootCellInit");

            // The root's sheet decides protection. GetWorksheet returns the active sheet for an
            // empty name and null when no open workbook has a sheet of that name.
            var worksheet = GetWorksheet(RootCell.Location?.WorksheetName);
            IsProtectedSheet = worksheet.ProtectContents;
            // Formula2 is tried first. If reading it throws, Formula is used and IsNewestVersion
            // becomes false, and every later paste and the final restore in this run follow the
            // same choice.
            try
            {
                RootCell.InnerFormula = ExApp[RootCell.Location?.ExcelPathStyleLink, null].Formula2;
                IsNewestVersion = true;
            }
            catch
            {
                RootCell.InnerFormula = ExApp[RootCell.Location?.ExcelPathStyleLink, null].Formula;
                IsNewestVersion = false;
            }
            TelemetryMark("formulaRead");

            // Screen updating is read from the sheet's Application before it is turned off, and
            // the innermost finally sets it back to exactly that value.
            var application = worksheet.Application;
            bool originalScreenUpdating = application.ScreenUpdating;

            try
            {
                // On a protected sheet, screen updating stays on, since GlobalEvaluateManager
                // never pastes there.
                if (!IsProtectedSheet)
                {
                    application.ScreenUpdating = false;
                }

                await FillValuesAndSomeLocationInternalAsync(rootNode);
                TelemetryMark("treeWalk");
            }
            catch { } // Игнорируем ошибки при установке 'Используется другим процессом'
            finally
            {
                try
                {
                    // Only a run that pasted at least once has changed the root cell. The saved
                    // formula is written back through the same property it was read from, and the
                    // cell is then recalculated. A failing recalculation is ignored so that
                    // disposal, screen restore and logging still run.
                    if (_rootCellFormulaWasTemporarilyChanged)
                    {
                        if (IsNewestVersion)
                            ExApp[RootCell.Location?.ExcelPathStyleLink, null].Formula2 = RootCell.InnerFormula;
                        else
                            ExApp[RootCell.Location?.ExcelPathStyleLink, null].Formula = RootCell.InnerFormula;
                        TelemetryMark("formulaRestored");
                        try { ExApp[RootCell.Location?.ExcelPathStyleLink, null].Calculate(); }
                        catch { }
                        TelemetryMark("rootCalculated");
                    }
                    TelemetryMark("formulaRestore");
                }
                finally
                {
                    // Disposed only after the root formula has been written back and recalculated.
                    // Setting the field to null lets a paste in a later run create a fresh state.
                    _temporaryFormulaEvaluationState?.Dispose();
                    _temporaryFormulaEvaluationState = null;
                    TelemetryMark("calcModeRestore");
                    application.ScreenUpdating = originalScreenUpdating;
                    TelemetryMark("screenRestore");
                    _treeStopwatch.Stop();
                    LogTelemetry();
                }
            }
        }

        /// <summary>
        /// Recursive worker that fills one node and then walks all of its children. The
        /// IsCalculated guard makes repeat visits cheap: helpers such as SetVlookupLocation,
        /// SetIndexLocation and CombineChildrenLocations walk children themselves, and when the
        /// final loop reaches those nodes again it only recurses further. Results are display
        /// objects from ProcessRawValue, and a Location is set wherever a source cell can be
        /// traced.
        /// </summary>
        private async static Task FillValuesAndSomeLocationInternalAsync(FormulaNode node)
        {
            if (!node.IsCalculated)
            {
                switch (node.Type)
                {
                    // Constants show their own text and are flagged as not being a sub-expression.
                    case "Constant":
                        node.Result = node.ShortName;
                        node.IsSub = false;
                        break;
                    case "CellLink":
                        node.Result = ReadCellValue(node);
                        break;
                    // Bare ranges get a value of their own by being evaluated inside the parent
                    // function. For example, A1:A3 under SUM becomes SUM(A1:A3).
                    case "MultipleSheets":
                    case "Range":
                        node.Result = EvaluateWithParentFunction(node);
                        break;
                    // Row and column ranges do the same but build the argument from their
                    // Location. With a non-function parent their result is null.
                    case "HRange":
                    case "VRange":
                        node.Result = EvaluateWithParentFunctionByLocation(node);
                        break;
                    // Expressions are evaluated whole and flagged IsSub false. Conditional
                    // expressions are evaluated the same way but keep their IsSub flag.
                    case "Expression":
                        node.Result = GlobalEvaluateManager(node);
                        node.IsSub = false;
                        break;
                    case "ConditionalExpression":
                        node.Result = GlobalEvaluateManager(node);
                        break;
                    // A named range is resolved to cells relative to the root. If the name cannot
                    // be resolved, the node shows the name error and drops its children, so
                    // nothing under it is walked.
                    case "NamedRangeLink":
                        node.Location = GetLinkChildLocation(node.ShortName, RootCell.ShortName);
                        if (node.Location == null)
                        {
                            node.Result = "#ИМЯ?";
                            node.Children.Clear();
                        }
                        if (node.Location != null && node.Location.FileLocation != null)
                        {
                            node.IsFilePath = true;
                        }
                        break;
                    // The address child of a named range is resolved from the parent's name. It
                    // shows that address as its own name, falling back to the parent's name when
                    // the address text is empty, and becomes empty when unresolved. It then reads
                    // the cell and pushes the value up to the parent.
                    case "NamedRangeLinkAddress":
                        node.Location = GetLinkLocation(node.Parent?.ShortName);
                        if (node.Location != null)
                        {
                            node.ShortName = string.IsNullOrEmpty(node.Location.ToString())
                                ? node.Parent?.ShortName
                                : node.Location.ToString();
                        }
                        else
                        {
                            node.ShortName = String.Empty;
                        }

                        node.Result = ReadCellValue(node);
                        if (node.Parent != null)
                        {
                            node.Parent.Result = node.Result;
                        }
                        if (node.Location != null && node.Location.FileLocation != null)
                        {
                            node.IsFilePath = true;
                        }
                        break;
                    // Structured references are resolved with the node's parsed table, columns and
                    // specifiers. When that path fails, GetStructuredReferenceLocation falls back
                    // to Excel's own resolution of the name.
                    case "StructuredReference":
                        node.Location = GetStructuredReferenceLocation(node.ShortName, RootCell.ShortName, node);
                        if (node.Location == null)
                        {
                            node.Result = "#ИМЯ?";
                            node.Children.Clear();
                        }
                        node.Result = ReadCellValue(node);
                        if (node.Location != null && node.Location.FileLocation != null)
                        {
                            node.IsFilePath = true;
                        }
                        break;
                    // Functions start as linked, so a null Location is kept as it is. Only the
                    // generic branch clears IsLinkedLocation, which lets the code after the
                    // if-chain build a location from the children instead.
                    case "Function":
                        node.IsLinkedLocation = true;
                        // OFFSET gets its target computed from its arguments. When nested inside
                        // another function, its value is that function applied to the OFFSET call,
                        // for example SUM(OFFSET(A1,1,0,3)); otherwise the OFFSET itself is
                        // evaluated.
                        if (node.ShortName == "СМЕЩ" || node.ShortName == "OFFSET")
                        {
                            node.Location = SetOffsetLocation(node);
                            if (node.Parent?.Type == "Function")
                            {
                                node.Result = EvaluateWithParentFunction(node);
                            }
                            else
                            {
                                node.Result = GlobalEvaluateManager(node);
                            }
                        }
                        else if (node.ShortName == "ИНДЕКС" || node.ShortName == "INDEX")
                        {
                            // INDEX and most branches below first evaluate the whole call. They
                            // look for source cells only when the result is not one of the listed
                            // error texts, so a failed call gets no location.
                            node.Result = GlobalEvaluateManager(node); 
                            if (node.Result?.ToString() != "#ССЫЛКА!" && node.Result?.ToString() != "#ЗНАЧ!" && node.Result?.ToString() != "#ИМЯ?")
                            {
                                node.Location = await SetIndexLocation(node);
                            }
                        }
                        else if (node.ShortName == "ПОИСКПОЗ" || node.ShortName == "MATCH")
                        {
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#Н/Д" && node.Result?.ToString() != "#ЗНАЧ!" && node.Result?.ToString() != "#ИМЯ?")
                            {
                                node.Location = SetMatchLocation(node);
                            }
                        }
                        else if (node.ShortName == "ВПР" || node.ShortName == "VLOOKUP")
                        {
                            // VLOOKUP is checked only against the not-available error. Once a cell
                            // is located, the value is re-read from that cell, so the node shows
                            // the found cell's own value as formatted by ProcessRawValue.
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#Н/Д")
                            {
                                node.Location = await SetVlookupLocation(node);
                                if (node.Location != null)
                                {
                                    node.Result = ReadCellValue(node);
                                }
                            }
                        }
                        else if (node.ShortName == "ГПР" || node.ShortName == "HLOOKUP")
                        {
                            // Same as VLOOKUP, except the table is scanned along its first row.
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#Н/Д")
                            {
                                node.Location = await SetHlookupLocation(node);
                                if (node.Location != null)
                                {
                                    node.Result = ReadCellValue(node);
                                }
                            }
                        }
                        else if (node.ShortName == "СУММЕСЛИМН" || node.ShortName == "SUMIFS" || node.ShortName == "СУММЕСЛИ" || node.ShortName == "SUMIF")
                        {
                            // For SUMIF and SUMIFS the matching cells are located first. Then
                            // every range-type child is marked calculated, so the children loop
                            // does not evaluate it as the parent function over that range alone
                            // through EvaluateWithParentFunction.
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#ССЫЛКА!" && node.Result?.ToString() != "#ЗНАЧ!" && node.Result?.ToString() != "#ИМЯ?")
                            {
                                var isSumif = node.ShortName == "СУММЕСЛИ" || node.ShortName == "SUMIF";
                                node.Location = await SetConditionalSumLocation(node, isSumif);
                            }
                            foreach (var item in node.Children)
                            {
                                if (item.Type == "Range" || item.Type == "HRange" || item.Type == "VRange")
                                {
                                    item.IsCalculated = true;
                                }
                            }
                        }
                        else if (node.ShortName == "ЕСЛИ" || node.ShortName == "IF")
                        {
                            // IF evaluates the whole call, then walks only the condition and the
                            // chosen branch. The condition's Result is compared with both boolean
                            // texts because ProcessRawValue turns a bool into one of them.
                            // Example: IF(A1>0, B1, C1) with A1 = 5 picks B1, bolds it, and copies
                            // B1's value and location onto the IF node.
                            node.Result = GlobalEvaluateManager(node);
                            await FillValuesAndSomeLocationInternalAsync(node.Children[0]);
                            FormulaNode valueNode;
                            if (node.Children.Count == 3)
                            {
                                valueNode = node.Children[0].Result == "TRUE" || node.Children[0].Result == "ИСТИНА" ? node.Children[1] : node.Children[2];
                            }
                            else if (node.Children.Count == 2 && (node.Children[0].Result == "TRUE" || node.Children[0].Result == "ИСТИНА"))
                            {
                                valueNode = node.Children[1];
                            }
                            else
                            {
                                // Two arguments with a false condition, or any other argument
                                // count, leave the IF without a location. IsLinkedLocation true
                                // plus the break skip building a location from children, but the
                                // children loop below still walks every branch.
                                node.Location = null;
                                node.IsLinkedLocation = true;
                                break;
                            }
                            valueNode.IsBold = true;
                            await FillValuesAndSomeLocationInternalAsync(valueNode);
                            node.Result = valueNode.Result;
                            node.Location = valueNode.Location;
                        }
                        else if (node.ShortName == "ЕСЛИОШИБКА" || node.ShortName == "IFERROR")
                        {
                            // IFERROR walks only the value argument here. The fallback argument is
                            // reached later by the children loop.
                            node.Result = GlobalEvaluateManager(node);
                            await FillValuesAndSomeLocationInternalAsync(node.Children[0]); // параметр "Значение"
                        }
                        else if (node.ShortName == "МАКС" || node.ShortName == "MAX" || node.ShortName == "МИН" || node.ShortName == "MIN")
                        {
                            // MIN and MAX point at the first argument whose value equals the
                            // result, as found by SetMinMaxLocation.
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#ССЫЛКА!" && node.Result?.ToString() != "#ЗНАЧ!" && node.Result?.ToString() != "#ИМЯ?" && node.Result?.ToString() != "#Н/Д")
                            {
                                node.Location = await SetMinMaxLocation(node);
                            }
                        }
                        else if (node.ShortName == "ДВССЫЛ" || node.ShortName == "INDIRECT")
                        {
                            // INDIRECT resolves the address text produced by its first argument.
                            node.Result = GlobalEvaluateManager(node);
                            if (node.Result?.ToString() != "#ССЫЛКА!" && node.Result?.ToString() != "#ЗНАЧ!" && node.Result?.ToString() != "#ИМЯ?" && node.Result?.ToString() != "#Н/Д")
                            {
                                node.Location = await SetInderectLocation(node.Children[0], RootCell.ShortName);
                            }
                        }
                        else
                        {
                            // Any other function has its value evaluated. Because IsLinkedLocation
                            // is false, a missing location is then built from its children's
                            // cells.
                            node.IsLinkedLocation = false;
                            node.Result = GlobalEvaluateManager(node);
                            node.IsSub = false;
                        }
                        if (node.Location != null && node.Location.FileLocation != null)
                        {
                            node.IsFilePath = true;
                        }
                        // CombineChildrenLocations returns null unless every child has a location
                        // on the active sheet. Mixed-sheet or external arguments therefore leave
                        // the node without a location.
                        if (node.Location == null && !node.IsLinkedLocation)
                        {
                            node.Location = await CombineChildrenLocations(node.Children);
                        }
                        break;
                    default:
                        break;
                }
                // Set after the switch, including on the IF break path, so later visits skip
                // evaluation.
                node.IsCalculated = true;

            }
            // Children are walked after the node itself. Nodes already filled by a helper, or
            // marked by the SUMIF branch, are skipped by their own guard.
            foreach (FormulaNode child in node.Children)
            {
                await FillValuesAndSomeLocationInternalAsync(child);
            }

            // Combine locations of child nodes for Range type nodes
            if (node.Type == "Range" || node.Type == "MultipleSheets")
            {
                if (node.Location == null && node.Children.Count > 0)
                {
                    var childrenWithLocations = node.Children.Where(c => c.Location != null).ToList();
                    if (childrenWithLocations.Count > 0)
                    {
                        var firstLocation = childrenWithLocations[0].Location;
                        string workbookName = firstLocation.WorkbookName?.Trim(new char[] { '[', ']' }) ?? ExApp.ActiveWorkbook.Name;
                        string worksheetName = firstLocation.WorksheetName;

                        if (childrenWithLocations.Count == 1)
                        {
                            node.Location = new Location(workbookName, worksheetName, firstLocation.CellsLink);
                        }
                        else
                        {
                            // Combine all cell links
                            string fullRange = CombineCellLinks(childrenWithLocations.Select(c => c.Location.CellsLink).ToList());
                            node.Location = new Location(workbookName, worksheetName, fullRange);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a value from Excel into display text. Interop reports error values as Int32, so
        /// ints go through ProcessIntResult. Numbers become space-grouped text, for example 1234.5
        /// becomes "1 234,5". Strings are wrapped in double quotes, empty cells become a
        /// placeholder, and arrays are summarized by ProcessArray. A single-cell Range recurses on
        /// its Value2 and a larger one is summarized; other COM objects get a fixed label, and
        /// anything else is returned unchanged.
        /// </summary>
        private static object ProcessRawValue(object cellValue, Microsoft.Office.Interop.Excel.Range cell)
        {
            object result;

            if (cellValue == null)
            {
                result = "<пусто>";
            }
            else if (cellValue is int intValue)
            {
                result = ProcessIntResult(intValue);
            }
            else if (cellValue is bool boolValue)
            {
                result = boolValue ? "ИСТИНА" : "ЛОЖЬ";
            }
            else if (cellValue is float floatValue)
            {
                result = FormatNumber(floatValue);
            }
            else if (cellValue is double doubleValue)
            {
                result = FormatNumber(doubleValue);
            }
            else if (cellValue is decimal decimalValue)
            {
                result = FormatNumber(Convert.ToDouble(decimalValue));
            }
            else if (cellValue is string strValue)
            {
                result = $"\"{strValue}\"";
            }
            else if (cellValue is DateTime dateTimeValue)
            {
                // Dates arrive as DateTime only through get_Value, since Value2 gives doubles. The
                // cell's displayed text is preferred so the sheet's own date format is kept. When
                // there is no cell, as for Evaluate results, or its text is empty, dd.MM.yyyy is
                // used.
                result = (cell != null && !string.IsNullOrEmpty(cell.Text)) ? cell.Text : dateTimeValue.ToString("dd.MM.yyyy");
            }
            else if (cellValue is Array arrayValue)
            {
                result = ProcessArray(arrayValue);
            }
            else if (cellValue is Microsoft.Office.Interop.Excel.Range rangeValue)
            {
                if (rangeValue.Count == 1)
                {
                    return ProcessRawValue(rangeValue.Value2, rangeValue);
                }
                return ProcessArray(rangeValue.Value2);
            }
            else if (cellValue.GetType().FullName == "System.__ComObject")
            {
                result = "Н\\Д";
            }
            else
            {
                return cellValue;
            }

            return result;
        }

        /// <summary>
        /// Summarizes an array as one label. A non-empty array made only of bools collapses to one
        /// truth value, like AND: [true, true] gives the true text, while [true, false] or [false,
        /// false] give the false text, because any disagreement sets the running value to false.
        /// Otherwise the elements are checked for all-numeric and then all-string. Excel arrays of
        /// numbers hold doubles, so they get the numeric label.
        /// </summary>
        private static object ProcessArray(Array array)
        {
            if (array.Length == 0)
            {
                return "<пустой массив>";
            }
            else
            {

                // Проверяем, является ли массив логическим
                bool? isLogical = null;
                bool isLogicalArray = true;

                foreach (var item in array)
                {
                    if (item is bool boolValue)
                    {
                        if (isLogical == null)
                        {
                            isLogical = boolValue;
                        }
                        else if (isLogical != boolValue)
                        {
                            isLogical = false; // Смешанный логический массив
                        }
                    }
                    else
                    {
                        isLogicalArray = false;
                        break;
                    }
                }

                if (isLogicalArray && isLogical != null)
                {
                    return isLogical == false ? "ЛОЖЬ" : "ИСТИНА";
                }
                else
                {
                    // Проверяем, является ли массив числовым
                    bool isNumericArray = true;
                    foreach (var item in array)
                    {
                        if (!(item is int || item is float || item is double || item is decimal || item is short || item is long))
                        {
                            isNumericArray = false;
                            break;
                        }
                    }

                    if (isNumericArray)
                    {
                        return "<числовой массив>";
                    }
                    else
                    {
                        // Проверяем, является ли массив текстовым
                        bool isTextArray = true;
                        foreach (var item in array)
                        {
                            if (!(item is string))
                            {
                                isTextArray = false;
                                break;
                            }
                        }

                        return isTextArray ? "<текстовый массив>" : "<массив>";
                    }
                }
            }
        }

        /// <summary>
        /// Maps the Int32 error codes listed below to their error labels. Any other int is
        /// formatted as a space-grouped number, so 1500 shows as "1 500".
        /// </summary>
        private static object ProcessIntResult(int i)
        {
            string result;

            if (i == -2146826281)
                result = "#ДЕЛ/0!"; // Деление на ноль
            else if (i == -2146826288)
                result = "#ПУСТО!"; // Неизвестный диапазон
            else if (i == -2146826273)
                result = "#ЗНАЧ!"; // Ошибка в значении
            else if (i == -2146826265)
                result = "#ССЫЛКА!"; // Неверная ссылка
            else if (i == -2146826259)
                result = "#ИМЯ?"; // Неизвестное имя
            else if (i == -2146826252)
                result = "#ЧИСЛО!"; // Ошибка числа
            else if (i == -2146826246)
                result = "#Н/Д"; // Нет данных
            else if (i == -2146826243)
                result = "#ПЕРЕНОС!"; // Ошибка переноса
            else if (i == -2146826239)
                result = "#ОШ ARG!"; // Аргументы не совпадают
            else if (i == -2146826235)
                result = "#ОШ ДАННЫЕ!"; // Недостаточно данных
            else if (i == -2146823202)
                result = "#ОШ ВЫЗОВ!"; // Ошибка вызова
            else if (i == -2146825204)
                result = "#ОШ ВОЗМ!"; // Ошибка возврата массива
            else if (i == -2146825087)
                result = "#ОШ ПАР!"; // Неверное число параметров
            else if (i == -2146825066)
                result = "#ОШ ПАР.МАССИВА!"; // Ошибка параметров массива
            else if (i == -2146825071)
                result = "#ОШ ТИП!"; // Неверный тип параметра
            else if (i == -2146825023)
                result = "#ПОЛЕ!"; // Ошибка поля таблицы
            else
                result = FormatNumber(i);

            return result;
        }


        /// <summary>
        /// InvariantCulture fixes the group separator to a comma before it is swapped for a space,
        /// so the output does not depend on the user's locale.
        /// </summary>
        public static string FormatNumber(int number)
        {
            // Форматирование по умолчанию - разделение каждых 3-х знаков, например 123 456 789

            return number.ToString("#,0", CultureInfo.InvariantCulture).Replace(",", " ");

        }

        /// <summary>
        /// Uses the same scheme as the double overload: at most two decimals, groups separated by
        /// spaces, and a comma as the decimal mark.
        /// </summary>
        public static string FormatNumber(float number)
        {
            string result = string.Empty;
            // Проверяем, является ли число целым
            if (number % 1 != 0)
            {
                // Если число не целое, форматируем только с разделением групп разрядов,
                // т.к. дробная часть у float всегда длинная и содержит погрешности округления 
                result = number.ToString("#,0.##", CultureInfo.InvariantCulture);
            }
            else
            {
                // Если число целое, форматируем с разделением групп разрядов
                result = number.ToString("#,0", CultureInfo.InvariantCulture);
            }
            // Заменяем символы на пробелы и запятую для соответствия требованиям разделения
            return result.Replace(",", " ").Replace(".", ",");
        }

        /// <summary>
        /// Non-integers keep at most two decimals. Commas are replaced before the dot, because
        /// otherwise the new decimal comma would itself become a space. Example: 1234567.891
        /// becomes "1,234,567.89", then "1 234 567.89", then "1 234 567,89". Integral values such
        /// as 2000.0 give "2 000".
        /// </summary>
        public static string FormatNumber(double number)
        {
            var result = string.Empty;
            // Проверяем, является ли число целым
            if (number % 1 != 0)
            {
                // Если число не целое, форматируем только разделителями десятичных разрядов
                result = number.ToString("#,0.##", CultureInfo.InvariantCulture);
            }
            else
            {
                // Если число целое, форматируем с разделением разрядов тысяч
                result = number.ToString("#,0", CultureInfo.InvariantCulture);
            }
            // Заменяем символы на пробелы и запятую для соответствия требованиям разделения
            return result.Replace(",", " ").Replace(".", ",");
        }

        /// <summary>
        /// Parses with the current culture, so whether a string like "1,5" counts as a number
        /// depends on the user's settings.
        /// </summary>
        public static bool IsDouble(string value)
        {
            return double.TryParse(value, out _);
        }

        private static object? RoundValue(object value)
        {
            try
            {
                double numDouble = Convert.ToDouble(value);
                if (numDouble < 0)
                {
                    return Math.Ceiling(numDouble);
                }
                else if (numDouble > 0)
                {
                    return Math.Floor(numDouble);
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gives a range argument a value of its own by wrapping it in its parent function. A node
        /// A1:A3 under SUM is evaluated as SUM(A1:A3), through the same cache and paste fallback
        /// used for whole formulas. With a non-function parent the node's own text is evaluated
        /// instead. Empty text yields null, and any exception yields the error placeholder.
        /// </summary>
        private static object? EvaluateWithParentFunction(Entities.FormulaNode node)
        {
            try
            {
                // Проверяем, является ли родительский узел функцией
                if (node.Parent?.Type == "Function")
                {
                    // Формируем формулу Родитель(Текущий_Узел)
                    string formula = $"{node.Parent.ShortName}({node.FullName})";
                    return GlobalEvaluateManager(formula);
                }

                // Если родительский узел не функция, просто вычисляем FullName
                if (!string.IsNullOrEmpty(node.FullName))
                {
                    return GlobalEvaluateManager(node);
                }

                return null;
            }
            catch (Exception ex)
            {
                return "<ошибка>";
            }
        }

        /// <summary>
        /// Like EvaluateWithParentFunction, but builds the argument from the node's Location rather
        /// than its text. It returns null when the parent is not a function. A node without a
        /// Location hits an exception that is caught and turned into the error placeholder.
        /// </summary>
        private static object? EvaluateWithParentFunctionByLocation(Entities.FormulaNode node)
        {
            try
            {
                // Проверяем, является ли родительский узел функцией
                if (node.Parent?.Type == "Function")
                {
                    // Формируем формулу Родитель(Текущий_Узел)
                    string formula = $"{node.Parent.ShortName}({node.Location.ExcelPathStyleLink})";
                    return GlobalEvaluateManager(formula);
                }

                return null;
            }
            catch (Exception ex)
            {
                return "<ошибка>";
            }
        }

        /// <summary>
        /// Calls Application.Evaluate directly and turns the result into display text. Null, empty
        /// or blank input is returned as it is without asking Excel. Exceptions from Excel are not
        /// caught here.
        /// </summary>
        private static object Evaluate(string formula)
        {
            // Проверка пустых значений и несимвольных строк - сразу возвращаем результат
            if (string.IsNullOrWhiteSpace(formula))
                return formula;

            return ProcessRawValue(ExApp.Evaluate(formula), null);
        }

        /// <summary>
        /// Reads one cell or range for display. Without a Location the value is empty text. A
        /// Location with a FileLocation is read only when that workbook is already open, and
        /// otherwise shows an unavailable label. A local address that Excel cannot resolve gives
        /// null. get_Value is used instead of Value2 so that dates arrive as DateTime.
        /// </summary>
        private static object ReadCellValue(Entities.FormulaNode node)
        {
            if (node.Location == null)
            {
                return string.Empty;
            }
            // Проверка, является ли файл из указанного пути открытым 
            if (node.Location.FileLocation != null)
            {
                var cell = ReadExternalCellRange(node.Location);
                if (cell == null)
                    return "<недоступно>";
                return ProcessRawValue(cell.get_Value(System.Type.Missing), cell);
            }
            else
            {
                try
                {
                    var cell = ExApp[node.Location.ExcelPathStyleLink, null];
                    return ProcessRawValue(cell.get_Value(System.Type.Missing), cell);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Finds an external reference's range without opening anything. The workbook is matched by
        /// file name among the open workbooks, then the sheet by name. A closed workbook, a missing
        /// sheet or a bad address gives null, which ReadCellValue shows as unavailable.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range ReadExternalCellRange(Location location)
        {
            var fileLocation = location.FileLocation;
            string worksheetName = location.WorksheetName;
            string cellLink = location.CellsLink;

            // Ищем открытую книгу по имени файла (без папки)
            var workbook = GetOpenWorkbook(fileLocation.FileName);

            if (workbook != null)
            {
                // Книга уже открыта — читаем напрямую без Open/Close
                // (избегаем блокировки повторного открытия)
                try
                {
                    var ws = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets[worksheetName];
                    return ws[cellLink, null];
                }
                catch (Exception ex)
                {
                    return null;
                }
            }

            // Книга не открыта — значение недоступно
            return null;
        }

        /// <summary>
        /// Opens a file read-only, with link updates and the read-only prompt turned off. It takes
        /// the range by sheet name and address, then closes the workbook without saving. Any
        /// failure returns null.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range OpenWorkbookAndGetRange(
            string filePath, string sheetName, string cellAddress)
        {
            try
            {
                var wb = ExApp.Workbooks.Open(
                    Filename: filePath,
                    UpdateLinks: false,
                    ReadOnly: true,
                    IgnoreReadOnlyRecommended: true);

                var ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Sheets[sheetName];
                var cell = ws[cellAddress, null];

                // Закрываем без сохранения
                wb.Close(SaveChanges: false);

                    return cell;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Matches case-insensitively against Workbook.Name, which holds the file name without its
        /// folder. The first match wins, and null means the workbook is not open.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Workbook GetOpenWorkbook(string fileName)
        {
            foreach (Microsoft.Office.Interop.Excel.Workbook wb in ExApp.Workbooks)
            {
                if (wb.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    return wb;
            }
            return null;
        }

        /// <summary>
        /// Activates the application's active window when there is one, and does nothing otherwise.
        /// </summary>
        public static void ActivateWindow()
        {
            // Активируем окно, чтобы формула отображалась корректно при первом вставлении
            if (ExApp.ActiveWindow != null)
            {
                ExApp.ActiveWindow.Activate();
            }
        }

        /// <summary>
        /// Resolves a sheet by name across all open workbooks and caches the hit for the run.
        /// Doubled apostrophes from quoted references are collapsed first, so Q''1 becomes Q'1. An
        /// empty name means the active sheet. A null name, an unknown sheet or any other failure
        /// gives null.
        /// </summary>
        private static Worksheet GetWorksheet(string worksheetName)
        {
            try
            {
                var cleanedWorksheetName = worksheetName.Replace("''", "'");

                if (string.IsNullOrEmpty(cleanedWorksheetName))
                    return ExApp.ActiveSheet;

                if (_worksheetCache.TryGetValue(cleanedWorksheetName, out var cached))
                    return cached;

                foreach (Workbook workbook in ExApp.Workbooks)
                {
                    try
                    {
                        // Indexing Worksheets with an unknown name throws COMException. It is
                        // caught per workbook so the search continues with the next one.
                        Worksheet ws = workbook.Worksheets[cleanedWorksheetName];
                        if (ws != null)
                        {
                            _worksheetCache[cleanedWorksheetName] = ws;
                            return ws;
                        }
                    }
                    catch (COMException)
                    {
                        // Игнорируем ошибку, если листа нет в книге
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the major part of Application.Version, for example "16.0" gives 16, and reports
        /// whether it is at least 16. A non-numeric major part makes double.Parse throw.
        /// </summary>
        private static bool CheckAppVersion()
        {
            var versionMajorString = ExApp.Version.Split('.')[0];
            if (double.Parse(versionMajorString) < 16)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Evaluates a node's formula text with up to three strategies, stops at the first non-null
        /// result, and caches it under the simplified text. Application.Evaluate is tried directly
        /// only for texts under 255 characters, Excel's limit for that call, and an empty-cell
        /// placeholder counts as no result. Next, unless the sheet is protected or the root has no
        /// location, the unsimplified text is pasted into the root cell and read back. Last,
        /// Evaluate is called again outside any try, so its exception reaches the caller.
        /// </summary>
        public static object? GlobalEvaluateManager(FormulaNode node)
        {
            if (node == null || node.FullName == null)
                return null;

            string formula = SimplifyFormula(node.FullName);

            if (_evaluationCache.TryGetValue(formula, out var cached))
                return cached;

            object? evaluated = null;

            if (formula.Length < 255)
            {
                try
                {
                    object? directResult = Evaluate(formula);
                    if (directResult != null && !(directResult is string s0 && s0 == "<пусто>"))
                        evaluated = directResult;
                }
                catch
                {
                }
            }

            if (evaluated == null && RootCell.Location != null && !IsProtectedSheet)
            {
                object? pasteResult = PasteFormulaAndGetValue(node.FullName, RootCell.Location?.ExcelPathStyleLink);
                if (pasteResult != null)
                    evaluated = pasteResult;
            }

            if (evaluated == null)
                evaluated = Evaluate(formula);

            if (evaluated != null)
                _evaluationCache[formula] = evaluated;

            return evaluated;
        }

        /// <summary>
        /// Runs the same pipeline as the node overload for a ready-made formula string, such as the
        /// ones built by EvaluateWithParentFunction. Null or empty text gives null. The cache is
        /// shared, so a formula text reached both ways is evaluated once.
        /// </summary>
        public static object? GlobalEvaluateManager(string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return null;

            string normalized = SimplifyFormula(formula);

            if (_evaluationCache.TryGetValue(normalized, out var cached))
                return cached;

            object? evaluated = null;

            if (normalized.Length < 255)
            {
                try
                {
                    object? directResult = Evaluate(normalized);
                    if (directResult != null && !(directResult is string s0 && s0 == "<пусто>"))
                        evaluated = directResult;
                }
                catch
                {
                }
            }

            if (evaluated == null && RootCell.Location != null && !IsProtectedSheet)
            {
                object? pasteResult = PasteFormulaAndGetValue(formula, RootCell.Location?.ExcelPathStyleLink);
                if (pasteResult != null)
                    evaluated = pasteResult;
            }

            if (evaluated == null)
                evaluated = Evaluate(normalized);

            if (evaluated != null)
                _evaluationCache[normalized] = evaluated;

            return evaluated;
        }

        /// <summary>
        /// Normalizes text for evaluation and for cache keys: it trims, then drops line feeds and
        /// tabs. No leading = is added; PasteFormulaAndGetValue adds its own when writing to a
        /// cell.
        /// </summary>
        public static string SimplifyFormula(string formula)
        {
            // Возвращаем формулу как есть без добавления знака =
            return formula.Trim().Replace("\n", "").Replace("\t", "");
        }

        /// <summary>
        /// Fallback evaluator that writes =formula into the root cell and reads the result back.
        /// The temporary state is ensured and the changed flag set before the write. With Formula2,
        /// the value is read through the spill reference rootAddress + "#", which covers a result
        /// spilling over several cells and yields an array that ProcessRawValue summarizes.
        /// Otherwise only the root cell's value is read. Any exception gives null.
        /// </summary>
        public static object? PasteFormulaAndGetValue(string nodeFullName, string rootAddress)
        {
            try
            {
                EnsureTemporaryFormulaEvaluationState();
                _rootCellFormulaWasTemporarilyChanged = true;

                // Вставляем формулу от рута и считываем значение из ячейки
                object cellValue;
                if (IsNewestVersion)
                {
                    ExApp[rootAddress, null].Formula2 = "=" + nodeFullName;
                    cellValue = ExApp[rootAddress + "#", null].Value2;
                }
                else
                {
                    ExApp[rootAddress, null].Formula = "=" + nodeFullName;
                    cellValue = ExApp[rootAddress, null].get_Value(System.Type.Missing);
                }

                return ProcessRawValue(cellValue, null);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs once per run. The first call records the calculation mode, switches Excel to
        /// manual, and creates an ExcelState over the alerts and events flags. Later calls return
        /// at once because the state field is already set.
        /// </summary>
        private static void EnsureTemporaryFormulaEvaluationState()
        {
            if (_temporaryFormulaEvaluationState != null)
                return;

            _originalCalculationMode = ExApp.Calculation;
            ExApp.Calculation = XlCalculation.xlCalculationManual;
            _temporaryFormulaEvaluationState = new ExcelState(ExApp, ExcelStateFlags.DisplayAlerts | ExcelStateFlags.EnableEvents);
        }

        /// <summary>
        /// Puts back the calculation mode saved by the first paste, then forgets it, so a second
        /// call does nothing. A failure while setting the mode is ignored, and nothing happens when
        /// ExApp is null.
        /// </summary>
        public static void RestoreCalculationMode()
        {
            if (_originalCalculationMode.HasValue && ExApp != null)
            {
                try
                {
                    ExApp.Calculation = _originalCalculationMode.Value;
                }
                catch
                {
                }
                _originalCalculationMode = null;
            }
        }

        /// <summary>
        /// Builds one location covering all the children's cells, or returns null. Each child is
        /// walked first. A child without a location, from an external file, on a sheet other than
        /// the active one, or being an unlinked function cancels the whole result. The collected
        /// links are split into (column, row) pairs, deduplicated, regrouped into rectangles, and
        /// written as a ';'-separated list on a clone of the first child's location.
        /// </summary>
        private async static Task<Entities.Location> CombineChildrenLocations(System.Collections.ObjectModel.ObservableCollection<Entities.FormulaNode> children)
        {
            List<string> approvedLocations = new List<string>();
            // sheet
            foreach (Entities.FormulaNode child in children)
            {
                await FillValuesAndSomeLocationInternalAsync(child);

                if (child.Location == null)
                {
                    return null;
                }
                if (child.IsFilePath)
                {
                    return null;
                }
                if (ExApp.ActiveSheet.Name != child.Location.WorksheetName)
                {
                    return null;
                }
                if (child.Type == "Function" && child.IsLinkedLocation == false)
                {
                    return null;
                }
                approvedLocations.Add(child.Location.CellsLink);
            }
            // An empty child list returns here, before children.First() below could throw.
            if (approvedLocations.Count == 0)
            {
                return null;
            }

            // Собираем все уникальные ячейки из всех диапазонов
            List<(uint? col, uint? row)> allCells = new List<(uint? col, uint? row)>();

            // Each approved link may be a cell, a range, or whole rows or columns.
            // GroupCellsIntoRanges treats a pair with a null column as a whole row and a pair with
            // a null row as a whole column.
            foreach (var cellLink in approvedLocations)
            {
                // Используем CellPosition для парсинга каждого диапазона
                var cellPositions = CellPosition.ParseCellRangeRegex(cellLink);
                if (cellPositions != null)
                {
                    allCells.AddRange(cellPositions);
                }
            }

            // Убираем дубликаты и получаем уникальные координаты
            var uniqueCells = allCells.Distinct().ToList();

            // Группируем ячейки в диапазоны
            var groupedRanges = GroupCellsIntoRanges(uniqueCells);

            // Формируем итоговую ссылку из сгруппированных диапазонов
            var cellLinks = new System.Text.StringBuilder();

            // Each group is written as A1 text through IndexToCell, whose null parts vanish. A
            // single cell gives "B3", a whole-row group 5..5 gives "5:5", a whole-column group
            // gives "C:C", and any other rectangle gives start:end such as "A1:B2".
            for (int i = 0; i < groupedRanges.Count; i++)
            {
                var range = groupedRanges[i];

                // Проверяем, является ли это полной строкой, полным столбцом, диапазоном или ячейкой
                if (range.startCol == range.endCol && range.startRow == range.endRow)
                {
                    if (!range.startCol.HasValue && !range.endCol.HasValue)
                    {
                        // Полная строка (без столбцов)
                        cellLinks.Append($"{IndexToCell(range.startRow, range.startCol)}:{IndexToCell(range.endRow, range.endCol)}");
                    }
                    else if (!range.startRow.HasValue && !range.endRow.HasValue)
                    {
                        // Полный столбец (без строк)
                        cellLinks.Append($"{IndexToCell(range.startRow, range.startCol)}:{IndexToCell(range.endRow, range.endCol)}");
                    }
                    else
                    {
                        // Одна ячейка
                        cellLinks.Append(IndexToCell(range.startRow, range.startCol));
                    }
                }
                else if (range.startRow == range.endRow && range.startCol != range.endCol)
                {
                    // Горизонтальный диапазон
                    cellLinks.Append($"{IndexToCell(range.startRow, range.startCol)}:{IndexToCell(range.endRow, range.endCol)}");
                }
                else if (range.startCol == range.endCol && range.startRow != range.endRow)
                {
                    // Вертикальный диапазон
                    cellLinks.Append($"{IndexToCell(range.startRow, range.startCol)}:{IndexToCell(range.endRow, range.endCol)}");
                }
                else
                {
                    // Другие случаи
                    cellLinks.Append($"{IndexToCell(range.startRow, range.startCol)}:{IndexToCell(range.endRow, range.endCol)}");
                }

                // Разделяем диапазоны точкой с запятой
                if (i < groupedRanges.Count - 1)
                {
                    cellLinks.Append(';');
                }
            }


            // The clone keeps the first child's workbook and sheet. The loop above has already
            // checked that every child's sheet name is the active sheet's name.
            Location location = children.First().Location.Clone();
            location.CellsLink = cellLinks.ToString();
            return location;
        }

        /// <summary>
        /// Computes the cells an OFFSET call points at from its arguments, without asking Excel.
        /// SetOffsetCellDict first turns each argument after the reference into a truncated number,
        /// and a null table cancels the result. Example: OFFSET(B3, 2, 1) starts at row 3, column 2
        /// and lands on C5; with height 3 and width 2 it becomes C5:D7. A missing or zero height or
        /// width keeps the source range's size.
        /// </summary>
        private static Entities.Location? SetOffsetLocation(Entities.FormulaNode node)
        {
            var cellDict = SetOffsetCellDict(node.Children);
            if (cellDict == null)
            {
                return null;
            }

            // Получаем ссылку на ячейку: либо из Location, либо как текстовую строку
            string cellLink = node.Children[0].Location?.CellsLink ?? node.Children[0].ShortName;
            // Argument texts use FullName first, which is the same key SetOffsetCellDict stores
            // them under, so GetCellValueOrLiteral finds each value by it.
            string rowsVar = node.Children[1].FullName ?? node.Children[1].ShortName;
            string colsVar = node.Children[2].FullName ?? node.Children[2].ShortName;
            string? heightVar = node.Children.Count > 3 ? (node.Children[3].FullName ?? node.Children[3].ShortName) : string.Empty;
            string? widthVar = node.Children.Count > 4 ? (node.Children[4].FullName ?? node.Children[4].ShortName) : string.Empty;

            int col = 0, row = 0, rangeRows = 1, rangeCols = 1;

            // Проверяем, является ли исходная ячейка диапазоном или одной ячейкой
            if (node.Children[0].Location?.IsRange == true)
            {
                // Диапазон: сдвигаем диапазон в целом
                var parts = cellLink.Split(':');
                var startCell = CellToIndex(parts[0].Replace("$", ""));
                col = startCell.col;
                row = startCell.row;

                var endCell = CellToIndex(parts[1].Replace("$", ""));
                int endRow = endCell.row;
                int endCol = endCell.col;

                rangeRows = endRow - row + 1;
                rangeCols = endCol - col + 1;
            }
            else
            {
                // Одна ячейка: сдвигаем только её
                var singleCell = CellToIndex(cellLink.Replace("$", ""));
                col = singleCell.col;
                row = singleCell.row;
            }

            // Вычисляем смещение
            int rowOffset = GetCellValueOrLiteral(rowsVar, cellDict);
            int colOffset = GetCellValueOrLiteral(colsVar, cellDict);

            int newRow = row + rowOffset;
            int newCol = col + colOffset;

            Location location = (node.Children[0].Location ?? RootCell.Location).Clone(); // ссылка без листа - на листе формулы

            int newRows = 0;
            int newCols = 0;

            if (!string.IsNullOrEmpty(heightVar))
            {
                newRows = GetCellValueOrLiteral(heightVar, cellDict);
                newRows = newRows != 0 ? newRows : rangeRows;
            }
            else
            {
                newRows = rangeRows;
            }

            if (!string.IsNullOrEmpty(widthVar))
            {
                newCols = GetCellValueOrLiteral(widthVar, cellDict);
                newCols = newCols != 0 ? newCols : rangeCols;
            }
            else
            {
                newCols = rangeCols;
            }

            // Расчет итогового диапазона
            if (newRows > 1 || newCols > 1)
            {
                int finalEndRow = newRow + newRows - 1;
                int finalEndCol = newCol + newCols - 1;
                location.CellsLink = IndexToCell(newRow, newCol) + ":" + IndexToCell(finalEndRow, finalEndCol);
            }
            else
            {
                location.CellsLink = IndexToCell(newRow, newCol);
            }

            return location;
        }

        /// <summary>
        /// Resolves INDIRECT's address text, taken from the walked first argument with double
        /// quotes removed. Text containing '!' is split at its last '!'. A name defined in a
        /// workbook named like the left part goes to GetLinkChildLocation. A left part with '['
        /// gives an external location. Otherwise the left part is taken as a sheet of the active
        /// workbook, for example Sheet2!B4. Text without '!' is tried as a name in the active
        /// workbook, and failing that as an address on the active sheet.
        /// </summary>
        private static async Task<Location?> SetInderectLocation(Entities.FormulaNode node, string rootCellName)
        {
            await FillValuesAndSomeLocationInternalAsync(node);
            if (node.Result == null || node.Result?.ToString() == "#ССЫЛКА!")
            {
                return null;
            }
            var addressString = node.Result.ToString().Replace("\"", "");
            if (addressString.Contains("!"))
            {
                int index = addressString.LastIndexOf('!');

                string leftPart = addressString.Substring(0, index).TrimStart('\'').TrimEnd('\'');
                string rightPart = addressString.Substring(index + 1);
                if (IsNamedRange(rightPart, leftPart))
                {
                    return GetLinkChildLocation(addressString, rootCellName);
                }
                // With a bracketed book part such as [Book2.xlsx]Data, the text inside the
                // brackets and the text after them become the second and third arguments of the
                // four-argument Location, whose first argument is empty.
                if (leftPart.Contains("["))
                {
                    index = leftPart.LastIndexOf(']');

                    string path = leftPart.Substring(0, index).TrimStart('[').TrimEnd(']');
                    string wbName = leftPart.Substring(index + 1);

                    return new Location("", path, wbName, rightPart);
                }
                else
                {
                    return new Location(ExApp.ActiveWorkbook.Name, leftPart, rightPart);
                }
            }
            else if (IsNamedRange(addressString, ExApp.ActiveWorkbook.Name))
            {
                return GetLinkChildLocation(addressString, rootCellName);
            }
            return new Location(ExApp.ActiveWorkbook.Name, ExApp.ActiveSheet.Name, addressString);
        }

        /// <summary>
        /// Locates the cells an INDEX call returns by replaying it on the source range through
        /// Excel. Row, column and area arguments are walked and converted to unsigned numbers, with
        /// 0 turned into null to mean a whole row or column. Example: INDEX(A1:C10, 2, 3) takes
        /// Cells[2, 3] and stores "$C$2", while INDEX(A1:C10, 0, 3) takes the third column,
        /// $C$1:$C$10. A failed conversion or a lookup that throws returns null.
        /// </summary>
        private async static Task<Entities.Location?> SetIndexLocation(Entities.FormulaNode node)
        {
            var children = node.Children;
            Microsoft.Office.Interop.Excel.Range sourceRange = null;
            Microsoft.Office.Interop.Excel.Range resultRange = null;
            Entities.Location location = null;
            // Holds one slot per argument after the array, in the order row, column, area.
            object[] indexes = new object[node.Children.Count - 1];
            try
            {
                // Считываем номера строки, столбца и области (0 - вся строка/столбец)
                for (int i = 0; i < indexes.Length; i++)
                {
                    await FillValuesAndSomeLocationInternalAsync(children[i + 1]);
                    if (children[i + 1].Result == null)
                    {
                        // A null Result means the argument produced no value, so its literal text
                        // is converted instead.
                        indexes[i] = Convert.ToUInt32(children[i + 1].ShortName);
                    }
                    else if (Convert.ToUInt32(children[i + 1].Result) == 0)
                    {
                        indexes[i] = null;
                    }
                    else
                    {
                        indexes[i] = Convert.ToUInt32(children[i + 1].Result);
                    }
                }

                // For a union source, the first area is used when there are two or three
                // arguments. With four, the area number picks the area, with 0 and 1 both meaning
                // the first.
                if (node.Children.Count == 2 || node.Children.Count == 3)
                {
                    if (children[0].Type == "Union")
                    {
                        location = children[0].Children[0].Location.Clone();
                        sourceRange = ExApp[location.ExcelPathStyleLink, null];
                    }
                    else
                    {
                        location = children[0].Location.Clone();
                        sourceRange = ExApp[location.ExcelPathStyleLink, null];
                    }
                }
                else if (node.Children.Count == 4)
                {
                    if (children[0].Type == "Union")
                    {
                        // Номер области из объединения диапазонов
                        int areaNumber = Convert.ToInt32(indexes[2]);
                        int areaIndex = areaNumber == 0 ? 0 : areaNumber - 1;
                        location = children[0].Children[areaIndex].Location.Clone();
                        sourceRange = ExApp[location.ExcelPathStyleLink, null];
                    }
                    else
                    {
                        location = children[0].Location.Clone();
                        sourceRange = ExApp[location.ExcelPathStyleLink, null];
                    }
                }

                switch (node.Children.Count)
                {
                    // With a single index, the direction follows the shape: a one-row range is
                    // indexed by column and a one-column range by row. A 2-D range leaves
                    // resultRange null, and the address read below then throws into the catch,
                    // giving null.
                    case 2:
                        if (indexes[0] == null)
                        {
                            resultRange = sourceRange;
                        }
                        else if (sourceRange.Rows.Count == 1 && sourceRange.Columns.Count > 1)
                        {
                            resultRange = sourceRange.Columns[indexes[0]];
                        }
                        else if (sourceRange.Columns.Count == 1 && sourceRange.Rows.Count > 1)
                        {
                            resultRange = sourceRange.Rows[indexes[0]];
                        }
                        break;
                    case 3:
                    case 4:
                        if (indexes[0] != null && indexes[1] != null)
                        {
                            resultRange = sourceRange.Cells[indexes[0], indexes[1]];
                        }
                        else if (indexes[0] == null && indexes[1] == null)
                        {
                            resultRange = sourceRange;
                        }
                        else if (indexes[0] == null)
                        {
                            resultRange = sourceRange.Columns[indexes[1]];
                        }
                        else
                        {
                            resultRange = sourceRange.Rows[indexes[0]];
                        }
                        break;
                }

                // Address with default arguments gives absolute references such as $C$2, which
                // replace the clone's cell link.
                location.CellsLink = resultRange.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                return location;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Points MATCH at the found element. The numeric result picks that column of a one-row
        /// lookup range or that row of a one-column range, and any other shape keeps the whole
        /// range. Spaces are removed from the result first because FormatNumber groups digits with
        /// spaces, so "1 200" parses as 1200. Example: MATCH("b", A1:A5, 0) = 3 gives $A$3. An
        /// address Excel cannot resolve yields the location with an empty cell link.
        /// </summary>
        private static Entities.Location? SetMatchLocation(Entities.FormulaNode node)
        {
            if (node.Children[1].Location == null)
                return null;

            Microsoft.Office.Interop.Excel.Range rangeC;
            Microsoft.Office.Interop.Excel.Range rangeD = null;
            var index = node.Children[1].Location.Clone();
            try
            {
                rangeC = ExApp[index.ExcelPathStyleLink, null];
            }
            catch
            {
                index.CellsLink = string.Empty;
                return index;
            }

            // Определяем, найден ли результат через существующий индекс
            if (rangeC.Rows.Count == 1 && rangeC.Columns.Count > 1)
            {
                rangeD = rangeC.Columns[(Convert.ToInt32(node.Result.ToString().Replace(" ", "")))];
            }
            else if (rangeC.Columns.Count == 1 && rangeC.Rows.Count > 1)
            {
                rangeD = rangeC.Rows[(Convert.ToInt32(node.Result.ToString().Replace(" ", "")))];
            }
            else
            {
                rangeD = rangeC; // одна ячейка
            }

            index.CellsLink = rangeD.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
            return index;
        }

        /// <summary>
        /// Finds the cell a VLOOKUP returns by scanning the table's first column. Calls whose
        /// lookup value or column index is a bare range are skipped. All arguments are walked first
        /// so their Results exist. The first row whose cell text equals the lookup value, or whose
        /// number formats to it, is taken, so looking up "1 000" matches a cell holding 1000.
        /// Example: a key found in row 4 of B2:E20 with column index 3 gives $D$5.
        /// </summary>
        private async static Task<Entities.Location?> SetVlookupLocation(Entities.FormulaNode node)
        {
            if (node.Children.Count < 3)
                return null;

            if (node.Children[0].Type == "Range" || node.Children[2].Type == "Range")
                return null;

            foreach (var child in node.Children)
            {
                await FillValuesAndSomeLocationInternalAsync(child);
            }

            var indexLocation = node.Children[1].Location?.Clone();
            if (indexLocation == null)
                return null;

            Microsoft.Office.Interop.Excel.Range index;
            try
            {
                index = ExApp[indexLocation.ExcelPathStyleLink, null];
            }
            catch
            {
                indexLocation.CellsLink = string.Empty;
                return indexLocation;
            }
            // The column number comes from the walked Result, or from the argument text when there
            // is none. A value that is not numeric, or is below 1, gives null.
            var indexNode = node.Children[2].Result ?? node.Children[2].ShortName;
            if (!int.TryParse(indexNode?.ToString(), out int columnFromRange) || columnFromRange < 1)
                return null;

            // Ищем строку с искомым значением в первом столбце таблицы
            int rowFromRange = 0;
            try
            {
                // Value2 of a multi-cell column is a 1-based 2-D array. For a table one row high
                // it is a scalar instead, so the cast yields null and no row is found.
                object[,] firstColumn = index.Columns[1].Value2 as object[,];
                // Quotes that ProcessRawValue added around text are removed, so the key compares
                // with raw cell text.
                string lookupValue = node.Children[0].Result?.ToString().Replace("\"", "");
                if (firstColumn != null && !string.IsNullOrEmpty(lookupValue))
                {
                    for (int i = 1; i <= firstColumn.GetLength(0); i++)
                    {
                        // ключ дерева - число в виде "1 000"
                        if (firstColumn[i, 1]?.ToString() == lookupValue || firstColumn[i, 1] is double number && FormatNumber(number) == lookupValue)
                        {
                            rowFromRange = i;
                            break;
                        }
                    }
                }
            }
            catch
            {
                rowFromRange = 0;
            }
            if (rowFromRange == 0)
                return null; // ключ не найден: ячейку не отмечаем

            Microsoft.Office.Interop.Excel.Range foundCell = index.Cells[rowFromRange, columnFromRange];
            indexLocation.CellsLink = foundCell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
            return indexLocation;
        }

        /// <summary>
        /// Mirrors SetVlookupLocation: the row index comes from the third argument, the lookup
        /// value is searched along the table's first row, and the result is Cells[rowIndex,
        /// foundColumn].
        /// </summary>
        private async static Task<Entities.Location?> SetHlookupLocation(Entities.FormulaNode node)
        {
            if (node.Children.Count < 3)
                return null;

            if (node.Children[0].Type == "Range" || node.Children[2].Type == "Range")
                return null;

            foreach (var child in node.Children)
            {
                await FillValuesAndSomeLocationInternalAsync(child);
            }

            var indexLocation = node.Children[1].Location?.Clone();
            if (indexLocation == null)
                return null;

            Microsoft.Office.Interop.Excel.Range index;
            try
            {
                index = ExApp[indexLocation.ExcelPathStyleLink, null];
            }
            catch
            {
                indexLocation.CellsLink = string.Empty;
                return indexLocation;
            }
            var indexNode = node.Children[2].Result ?? node.Children[2].ShortName;
            if (!int.TryParse(indexNode?.ToString(), out int rowFromRange) || rowFromRange < 1)
            {
                return null;
            }

            // Ищем столбец с искомым значением в первой строке таблицы
            int columnFromRange = 0;
            try
            {
                // Columns of the first row are the second dimension of the 1-based Value2 array,
                // hence GetLength(1) and [1, i].
                object[,] firstRow = index.Rows[1].Value2 as object[,];
                string lookupValue = node.Children[0].Result?.ToString().Replace("\"", "");
                if (firstRow != null && !string.IsNullOrEmpty(lookupValue))
                {
                    for (int i = 1; i <= firstRow.GetLength(1); i++)
                    {
                        // ключ дерева - число в виде "1 000"
                        if (firstRow[1, i]?.ToString() == lookupValue || firstRow[1, i] is double number && FormatNumber(number) == lookupValue)
                        {
                            columnFromRange = i;
                            break;
                        }
                    }
                }
            }
            catch
            {
                columnFromRange = 0;
            }
            if (columnFromRange == 0)
                return null; // ключ не найден: ячейку не отмечаем

            Microsoft.Office.Interop.Excel.Range foundCell = index.Cells[rowFromRange, columnFromRange];
            indexLocation.CellsLink = foundCell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
            return indexLocation;
        }

        /// <summary>
        /// Lists the summed cells of a SUMIF or SUMIFS call as a ';'-separated address list. For
        /// SUMIF (range, criteria, sum_range), the sum range is the third argument when present and
        /// otherwise the first, and the condition is tested on the first. For SUMIFS (sum_range,
        /// range1, criteria1, ...), pairs start at the second argument, and pairs whose range has
        /// no location are skipped. A cell matches only when every condition holds at the same
        /// position.
        /// </summary>
        private static async Task<Location?> SetConditionalSumLocation(Entities.FormulaNode node, bool isSumif)
        {
            if (node.Children.Count < (isSumif ? 2 : 3))
                return null;

            // Для СУММЕСЛИ (2 параметра) - только sum_range и результат
            // Для СУММЕСЛИМН (3+ параметров) - sum_range, условия, результат
            Entities.Location resultLocation = isSumif && node.Children.Count >= 3 
                ? node.Children[2].Location 
                : node.Children[0].Location;

            if (resultLocation == null)
                return null;

            try
            {
                var locations = new List<Entities.Location>();
                var conditionValues = new List<string>();

                if (isSumif)
                {
                    // СУММЕСЛИ: [range, criteria, sum_range] - диапазон условия и критерий
                    var sumRangeLocation = node.Children[0].Location;
                    if (sumRangeLocation == null)
                        return resultLocation;

                    locations.Add(sumRangeLocation);
                    conditionValues.Add(await GetConditionValue(node.Children[1]));
                }
                else
                {
                    // The test i + 1 < Count keeps a trailing range without criteria out. With
                    // five arguments the pairs are (1, 2) and (3, 4).
                    for (int i = 1; i + 1 < node.Children.Count; i += 2)
                    {
                        var rangeLocation = node.Children[i].Location;
                        if (rangeLocation == null)
                            continue;
                        
                        locations.Add(rangeLocation);
                        conditionValues.Add(await GetConditionValue(node.Children[i + 1]));
                    }
                }

                if (locations.Count == 0)
                    return resultLocation;

                var baseRange = ExApp[resultLocation.ExcelPathStyleLink, null];
                // Whole-column or whole-row sum ranges are cut to the used range first, so the
                // scan does not visit every row of the sheet. Null means trimming left nothing to
                // scan.
                var effectiveSumRange = GetEffectiveConditionalSumRange(baseRange);
                if (effectiveSumRange == null)
                    return null;

                // The same offset and size are applied to each criteria range, so position (r, c)
                // of each window lines up with the same position in the sum window. Example:
                // SUMIF(A:A, ">5", B:B) with used range A1:B10 gives the sum window B1:B10 and the
                // criteria window A1:A10. If A3 and A7 are above 5, the result is "B3;B7".
                var effectiveRangeOffsetRow = effectiveSumRange.Row - baseRange.Row;
                var effectiveRangeOffsetColumn = effectiveSumRange.Column - baseRange.Column;
                var effectiveRowsCount = effectiveSumRange.Rows.Count;
                var effectiveColumnsCount = effectiveSumRange.Columns.Count;

                var rangeValues = new List<object>(locations.Count);
                foreach (var location in locations)
                {
                    var conditionRange = GetRangeWindow(
                        ExApp[location.ExcelPathStyleLink, null],
                        effectiveRangeOffsetRow,
                        effectiveRangeOffsetColumn,
                        effectiveRowsCount,
                        effectiveColumnsCount);

                    // A criteria range too small for the window returns the untrimmed sum range
                    // location.
                    if (conditionRange == null)
                        return resultLocation;

                    // Value2 of each window is read once here, so the loop below works on local
                    // arrays instead of making one COM call per cell.
                    rangeValues.Add(conditionRange.Value2);
                }

                var resultLocationClone = resultLocation.Clone();
                var foundCells = new StringBuilder();
                int foundCount = 0;

                for (int row = 0; row < effectiveRowsCount; row++)
                {
                    for (int column = 0; column < effectiveColumnsCount; column++)
                    {
                        bool allConditionsMatch = true;

                        for (int i = 0; i < rangeValues.Count; i++)
                        {
                            var cellValue = GetRangeValue(rangeValues[i], row, column);
                            var cellValueString = ToConditionalSumString(cellValue);

                            if (!CheckCondition(cellValueString, conditionValues[i]))
                            {
                                allConditionsMatch = false;
                                break;
                            }
                        }

                        if (allConditionsMatch)
                        {
                            // A separator goes before every match except the first.
                            if (foundCount++ > 0)
                            {
                                foundCells.Append(';');
                            }

                            foundCells.Append(IndexToCell(
                                (uint)(effectiveSumRange.Row + row),
                                (uint)(effectiveSumRange.Column + column)));
                        }
                    }
                }

                // No matching cell means no location.
                if (foundCount == 0)
                {
                    return null;
                }

                resultLocationClone.CellsLink = foundCells.ToString();
                return resultLocationClone;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Trims a sum range that spans a whole sheet dimension to the sheet's used range, which is
        /// read once per sheet name per run. Example: B:B with used range A3:D50 becomes B3:B50. A
        /// range that is not a full column or row comes back as the same cells through
        /// GetRangeWindow.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range GetEffectiveConditionalSumRange(Microsoft.Office.Interop.Excel.Range sumRange)
        {
            var worksheet = sumRange.Worksheet;
            var worksheetName = worksheet.Name;
            if (!_usedRangeCache.TryGetValue(worksheetName, out var usedRange))
            {
                usedRange = worksheet.UsedRange;
                _usedRangeCache[worksheetName] = usedRange;
            }
            int beginRow = sumRange.Row;
            int beginColumn = sumRange.Column;
            int endRow = beginRow + sumRange.Rows.Count - 1;
            int endColumn = beginColumn + sumRange.Columns.Count - 1;

            if (sumRange.Rows.Count == worksheet.Rows.Count)
            {
                beginRow = Math.Max(beginRow, usedRange.Row);
                endRow = Math.Min(endRow, usedRange.Row + usedRange.Rows.Count - 1);
            }

            if (sumRange.Columns.Count == worksheet.Columns.Count)
            {
                beginColumn = Math.Max(beginColumn, usedRange.Column);
                endColumn = Math.Min(endColumn, usedRange.Column + usedRange.Columns.Count - 1);
            }

            // Null when trimming leaves no rows or no columns.
            if (beginRow > endRow || beginColumn > endColumn)
            {
                return null;
            }

            return GetRangeWindow(
                sumRange,
                beginRow - sumRange.Row,
                beginColumn - sumRange.Column,
                endRow - beginRow + 1,
                endColumn - beginColumn + 1);
        }

        /// <summary>
        /// Returns the sub-range of rows x columns that starts rowOffset rows and columnOffset
        /// columns into source. It returns null when any part would fall outside source. Cells is
        /// 1-based, hence the + 1: offsets (2, 0) with size 3 x 2 on A1:B10 give A3:B5.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range GetRangeWindow(Microsoft.Office.Interop.Excel.Range source, int rowOffset, int columnOffset, int rows, int columns)
        {
            if (rowOffset < 0 || columnOffset < 0 || rows <= 0 || columns <= 0 ||
                rowOffset + rows > source.Rows.Count || columnOffset + columns > source.Columns.Count)
            {
                return null;
            }

            return source.Cells[rowOffset + 1, columnOffset + 1].Resize[rows, columns];
        }

        /// <summary>
        /// Reads one element by 0-based position from a Value2 result. Multi-cell ranges give a
        /// 1-based 2-D array, while a single-cell window gives the bare value, which only position
        /// (0, 0) can have.
        /// </summary>
        private static object GetRangeValue(object values, int row, int column)
        {
            if (values is Array array)
            {
                return array.GetValue(row + 1, column + 1);
            }

            return row == 0 && column == 0 ? values : null;
        }

        /// <summary>
        /// Uses the current culture, as double.TryParse in CheckCondition does, so a number such as
        /// 2.5 comes out in the same decimal notation that TryParse reads back. Null gives empty
        /// text.
        /// </summary>
        private static string ToConditionalSumString(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Finds the argument that supplied a MIN or MAX result by comparing display texts. Each
        /// argument is walked, and the first whose Result equals the call's Result is bolded and
        /// its location cloned. Example: MAX(A1:A10, 5) returning "12" matches the range child,
        /// whose own Result is MAX(A1:A10), and gives A1:A10. A match without a location ends the
        /// search with null.
        /// </summary>
        private async static Task<Entities.Location?> SetMinMaxLocation(Entities.FormulaNode node)
        {
            // Разбираем результат, ищем совпадения,
            // У совпавших делаем жирный шрифт
            foreach (var child in node.Children)
            {
                await FillValuesAndSomeLocationInternalAsync(child);
                if (child.Result != null && child.Result.ToString() == node.Result?.ToString())
                {
                    child.IsBold = true;
                    if (child.Location == null)
                    {
                        return null;
                    }
                    return child.Location.Clone();
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a defined name to a cell location through Excel, after removing hyphens from
        /// the name. A name with '!' and a '[' in its book part returns a location built from the
        /// text around the '[' with an empty sheet and cell. A book part naming another open
        /// workbook gives the four-argument Location with an empty first argument; otherwise the
        /// active workbook is used. ExApp[name] then supplies the address, with $ signs removed,
        /// and the sheet; any failure gives null.
        /// </summary>
        private static Entities.Location GetLinkLocation(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            name = name.Replace("-", "");
            string workbookName = null;
            string sheetName;
            string cellName;
            bool wbHasBeenClosed = false;
            try
            {
                if (name.Contains("!"))
                {
                    string[] sheetData = name.Split('!');
                    sheetData[0] = sheetData[0].Replace("'", "");
                    if (sheetData[0].Contains("["))
                    {
                        string[] bookData = sheetData[0].Split('[');
                        bookData[1] = bookData[1].TrimEnd(']');
                        var path = bookData[0];
                        workbookName = bookData[1];
                        return new Location(path, workbookName, "", "");
                    }
                    else
                    {
                        workbookName = (GetOpenWorkbook(sheetData[0]) ?? ExApp.ActiveWorkbook).Name;
                        if (workbookName != ExApp.ActiveWorkbook.Name)
                        {
                            wbHasBeenClosed = true;
                        }
                    }
                }
                else
                {
                    workbookName = ExApp.ActiveWorkbook.Name;
                }

                var rangeObj = ExApp[name, null];
                cellName = rangeObj.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
                var worksheetObj = ((Microsoft.Office.Interop.Excel.Range)rangeObj).Worksheet;

                sheetName = worksheetObj.Name;
            }
            catch
            {
                return null;
            }

            if (wbHasBeenClosed)
            {
                return new Location("", workbookName, sheetName, cellName);
            }
            else
            {
                return new Location(workbookName, sheetName, cellName);
            }
        }

        /// <summary>
        /// Resolves names the same way as GetLinkLocation, but keeps hyphens in the name and
        /// rewrites single-cell ranges using the root cell's name.
        /// </summary>
        private static Entities.Location GetLinkChildLocation(string name, string rootCellName)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            string workbookName = null;
            string sheetName = string.Empty;
            string cellName;
            bool wbHasBeenClosed = false;
            try
            {
                if (name.Contains("!"))
                {
                    string[] sheetData = name.Split('!');
                    sheetData[0] = sheetData[0].Replace("'", "");
                    if (sheetData[0].Contains("["))
                    {
                        string[] bookData = sheetData[0].Split('[');
                        bookData[1] = bookData[1].TrimEnd(']');
                        var path = bookData[0];
                        workbookName = bookData[1];
                        return new Location(path, workbookName, "", "");
                    }
                    else
                    {
                        workbookName = (GetOpenWorkbook(sheetData[0]) ?? ExApp.ActiveWorkbook).Name;
                        if (workbookName != ExApp.ActiveWorkbook.Name)
                        {
                            wbHasBeenClosed = true;
                        }
                    }
                }
                else
                {
                    workbookName = ExApp.ActiveWorkbook.Name;
                }

                var rangeObj = ExApp[name, null];
                cellName = rangeObj.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
                var worksheetObj = ((Microsoft.Office.Interop.Excel.Range)rangeObj).Worksheet;

                sheetName = worksheetObj.Name;
                // Если ссылка указывает на диапазон из одной ячейки (например "A3:A3"),
                // заменяем целиком строку rootCellName: "$B$6" -> "$B$3"
                if (cellName.Contains(":"))
                {
                    var parts = cellName.Split(':');
                    if (parts.Length == 2 && parts[0] == parts[1])
                    {
                        string rootRow = System.Text.RegularExpressions.Regex.Replace(rootCellName, "[^0-9]", "");
                        cellName = System.Text.RegularExpressions.Regex.Replace(rootCellName, rootRow, parts[0]);
                        if (wbHasBeenClosed)
                        {
                            return new Location("", workbookName, sheetName, cellName);
                        }
                        else
                        {
                            return new Location(workbookName, sheetName, cellName);
                        }
                    }
                }
                if (wbHasBeenClosed)
                {
                    return new Location("", workbookName, sheetName, cellName);
                }
                else
                {
                    return new Location(workbookName, sheetName, cellName);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the cells of a structured reference such as Table1[Price]. When the node carries
        /// parsed columns, one name is built per column and resolved by Excel, for example
        /// Table1[[#Data],[Price]] when a specifier is present. The table name comes from the node,
        /// or from the table containing the root cell. With no columns, or when that path throws,
        /// Excel resolves the original text on the active workbook.
        /// </summary>
        private static Entities.Location GetStructuredReferenceLocation(string name, string rootName, Entities.FormulaNode node)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Используем информацию из узла, если она есть
            if (node.SRColumns != null && node.SRColumns.Length > 0)
            {
                try
                {
                    string workbookName = ExApp.ActiveWorkbook.Name;
                    
                    // Получаем имя таблицы из узла или из rootName
                    string tableName = node.SRTableName;
                    if (string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(rootName))
                    {
                        tableName = FindTableByRootCell(rootName);
                    }
                    
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return null;
                    }

                    // Проверяем, является ли это this_row ссылкой (@)
                    var columns = node.SRColumns;
                    string[] specifiers = node.SRSpecifiers ?? Array.Empty<string>();
                    var isThisRow = specifiers.Contains("@");
                    var isAll = specifiers.Any(s => s.Equals("#All", StringComparison.OrdinalIgnoreCase));
                    var isHeaders = specifiers.Any(s => s.Equals("#Headers", StringComparison.OrdinalIgnoreCase));
                    var isData = specifiers.Any(s => s.Equals("#Data", StringComparison.OrdinalIgnoreCase));
                    var isTotals = specifiers.Any(s => s.Equals("#Totals", StringComparison.OrdinalIgnoreCase));
                    
                    // Формируем базовое имя для структурированных ссылок
                    string specifierString = "";
                    // Only one specifier is kept, checked in the order #All, #Headers, #Data,
                    // #Totals. "@" is handled separately through the root's row.
                    if (isAll) specifierString = "[#All]";
                    else if (isHeaders) specifierString = "[#Headers]";
                    else if (isData) specifierString = "[#Data]";
                    else if (isTotals) specifierString = "[#Totals]";
                    
                    // Получаем диапазоны для каждой колонки
                    var columnRanges = new List<(Microsoft.Office.Interop.Excel.Range range, string fullAddress, string columnLetter)>();
                    
                    foreach (var column in columns)
                    {
                        string baseName;
                        if (!string.IsNullOrEmpty(specifierString))
                        {
                            baseName = $"{tableName}[{specifierString},[{column}]]";
                        }
                        else
                        {
                            baseName = $"{tableName}[{column}]";
                        }
                        
                        var range = ExApp[baseName, null];
                        string fullAddress = range.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
                        
                        // Извлекаем букву колонки из полного адреса
                        string columnLetter = ExtractColumnLetter(fullAddress);
                        columnRanges.Add((range, fullAddress, columnLetter));
                    }
                    
                    // Формируем объединенный адрес
                    var worksheet = columnRanges[0].range.Worksheet;
                    
                    // A this-row reference takes its row from the trailing digits of rootName. For
                    // root D5 and columns in B and C the result is B5:C5, regardless of the
                    // table's own row span. A rootName without trailing digits gives null.
                    if (isThisRow)
                    {
                        // Для this_row нужно извлечь номер строки из rootName
                        var match = System.Text.RegularExpressions.Regex.Match(rootName ?? "", @"(\d+)$");
                        if (!match.Success)
                        {
                            return null;
                        }
                        int rowNumber = int.Parse(match.Groups[1].Value);
                        
                        // Создаем адрес: A5:B5 (с номером строки из rootName)
                        if (columns.Length == 1)
                        {
                            string colLetter = columnRanges[0].columnLetter;
                            string addressWithRowNumber = $"{colLetter}{rowNumber}";
                            return new Location(workbookName, worksheet.Name, addressWithRowNumber);
                        }
                        else
                        {
                            string firstColLetter = columnRanges[0].columnLetter;
                            string lastColLetter = columnRanges[columnRanges.Count - 1].columnLetter;
                            string combinedAddress = $"{firstColLetter}{rowNumber}:{lastColLetter}{rowNumber}";
                            return new Location(workbookName, worksheet.Name, combinedAddress);
                        }
                    }
                    else
                    {
                        // Для обычных структурированных ссылок объединяем все колонки
                        if (columns.Length == 1)
                        {
                            // A single column returns the cell on the root's row when that row
                            // lies inside the column, and otherwise the whole column range.
                            // Example: A9:A32 with root B15 gives A15.
                            string fullAddress = columnRanges[0].fullAddress;
                            // Для колонки ФИО нужно исправить: $A$9:$A$32 -> $A$32
                            if (fullAddress.Contains(":"))
                            {
                                string rootRow = GetRowFromRange(fullAddress, rootName);
                                if (rootRow != null)
                                {
                                    fullAddress = rootRow;
                                }
                            }
                            return new Location(workbookName, worksheet.Name, fullAddress);
                        }
                        else
                        {
                            // Собираем все колонки в диапазон A1:B10 всегда
                            int minRow = int.MaxValue;
                            int maxRow = 0;
                            
                            // Собираем все ячейки и находим min/max
                            foreach (var (range, fullAddress, columnLetter) in columnRanges)
                            {
                                var parts = fullAddress.Split(':');
                                if (parts.Length == 2)
                                {
                                    // Диапазон вида $A$9:$A$32
                                    var startMatch = System.Text.RegularExpressions.Regex.Match(parts[0], @"(\d+)$");
                                    var endMatch = System.Text.RegularExpressions.Regex.Match(parts[1], @"(\d+)$");
                                    if (startMatch.Success)
                                        minRow = Math.Min(minRow, int.Parse(startMatch.Groups[1].Value));
                                    if (endMatch.Success)
                                        maxRow = Math.Max(maxRow, int.Parse(endMatch.Groups[1].Value));
                                }
                                else
                                {
                                    // Одна ячейка
                                    var match = System.Text.RegularExpressions.Regex.Match(fullAddress, @"(\d+)$");
                                    if (match.Success)
                                    {
                                        int row = int.Parse(match.Groups[1].Value);
                                        minRow = Math.Min(minRow, row);
                                        maxRow = Math.Max(maxRow, row);
                                    }
                                }
                            }
                            
                            // Формируем диапазон от первой до последней колонки
                            string firstCol = columnRanges[0].columnLetter;
                            string lastCol = columnRanges[columnRanges.Count - 1].columnLetter;
                            
                            if (minRow == int.MaxValue || maxRow == 0)
                            {
                                return null;
                            }
                            
                            string rangeAddress = $"{firstCol}{minRow}:{lastCol}{maxRow}";
                            return new Location(workbookName, worksheet.Name, rangeAddress);
                        }
                    }
                }
                catch
                {
                    // Если парсинг не удался, пробуем старый метод
                }
            }
            
            // Старый метод как fallback
            try
            {
                string workbookName = ExApp.ActiveWorkbook.Name;

                var rangeObj = ExApp[name, null];
                var rangeCells = rangeObj.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
                var worksheetObj = ((Microsoft.Office.Interop.Excel.Range)rangeObj).Worksheet;
                
                return new Location(workbookName, worksheetObj.Name, rangeCells);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first run of capital letters, so "$F$13" gives "F". An address without one
        /// gives "A".
        /// </summary>
        private static string? ExtractColumnLetter(string address)
        {
            // Извлекает букву колонки из адреса Excel (например, "A13" -> "A", "$F$13" -> "F")
            var match = System.Text.RegularExpressions.Regex.Match(address, @"([A-Z]+)");
            return match.Success ? match.Groups[1].Value : "A";
        }

        /// <summary>
        /// Reduces several cell links to their bounding rectangle. Only the first
        /// letters-then-digits pair of each link is read, so "B2:C5" contributes B2 alone. Example:
        /// ["D9", "F12", "E10"] gives "D9:F12". A single link is returned unchanged, and an empty
        /// list gives empty text.
        /// </summary>
        private static string CombineCellLinks(List<string> cellLinks)
        {
            if (cellLinks.Count == 0)
                return string.Empty;

            if (cellLinks.Count == 1)
                return cellLinks[0];

            // Собираем все координаты ячеек
            int minCol = int.MaxValue, maxCol = 0;
            int minRow = int.MaxValue, maxRow = 0;

            foreach (var cellLink in cellLinks)
            {
                // Ищем паттерн буква+цифра (например, D9)
                var cellMatch = System.Text.RegularExpressions.Regex.Match(cellLink, @"([A-Z]+)(\d+)");
                if (cellMatch.Success)
                {
                    string colLetter = cellMatch.Groups[1].Value;
                    int rowNum = int.Parse(cellMatch.Groups[2].Value);

                    // Конвертируем букву в номер
                    int colNum = 0;
                    foreach (char c in colLetter)
                    {
                        colNum = colNum * 26 + (c - 'A' + 1);
                    }

                    minCol = Math.Min(minCol, colNum);
                    maxCol = Math.Max(maxCol, colNum);
                    minRow = Math.Min(minRow, rowNum);
                    maxRow = Math.Max(maxRow, rowNum);
                }
            }

            // Формируем ссылку диапазона
            string minColLetter = ColumnNumberToLetter(minCol);
            string maxColLetter = ColumnNumberToLetter(maxCol);

            if (minRow == maxRow)
            {
                // Горизонтальный диапазон
                return $"{minColLetter}{minRow}:{maxColLetter}{maxRow}";
            }
            else
            {
                // Диапазон B13:F41 (столбец B : столбец F, строки 13-41)
                return $"{minColLetter}{minRow}:{maxColLetter}{maxRow}";
            }
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. For 28, (27 % 26 = 1)
        /// gives B and 27 / 26 = 1 gives A, so the result is "AB". Zero or a negative number gives
        /// empty text.
        /// </summary>
        private static string ColumnNumberToLetter(int colNum)
        {
            string result = "";
            while (colNum > 0)
            {
                int rem = (colNum - 1) % 26;
                result = ((char)('A' + rem)).ToString() + result;
                colNum = (colNum - 1) / 26;
            }
            return result;
        }

        /// <summary>
        /// Returns the name of the first table (ListObject) on the root cell's sheet whose range
        /// contains the root cell. It returns null when no table does or when the lookup fails.
        /// </summary>
        private static string FindTableByRootCell(string rootName)
        {
            try
            {
                var cell = ExApp[rootName, null];
                var worksheet = cell.Worksheet;
                
                foreach (ListObject listObject in worksheet.ListObjects)
                {
                    if (ExApp.Intersect(cell, listObject.Range) != null)
                    {
                        return listObject.Name;
                    }
                }
            }
            catch
            {
                // Если не удалось найти таблицу
            }
            
            return null;
        }

        /// <summary>
        /// Packs cell coordinates into rectangles. Pairs are split three ways: full cells, row-only
        /// entries (whole rows) and column-only entries (whole columns); pairs with neither part
        /// are dropped. Consecutive rows, and consecutive columns, merge into runs, so rows 3, 4, 5
        /// and 8 give 3..5 and 8..8. Full cells are first cut into horizontal runs per row, then
        /// stacked by MergeAdjacentRowRanges, so A1, B1, A2, B2 give A1:B2. The output is sorted by
        /// start row, then start column, with missing parts counted as 0.
        /// </summary>
        private static List<(uint? startCol, uint? endCol, uint? startRow, uint? endRow)> GroupCellsIntoRanges(
            List<(uint? col, uint? row)> cells)
        {
            var ranges = new List<(uint? startCol, uint? endCol, uint? startRow, uint? endRow)>();

            if (cells == null || cells.Count == 0)
                return ranges;

            var fullRangeCells = new List<(uint col, uint row)>();      // (col, row) - полные диапазоны
            var rowOnlyCells = new List<uint>();                       // Только строки (без столбцов)
            var colOnlyCells = new List<uint>();                       // Только столбцы (без строк)

            // Разделяем ячейки на группы по типу
            foreach (var cell in cells)
            {
                if (cell.col.HasValue && cell.row.HasValue)
                {
                    fullRangeCells.Add((cell.col.Value, cell.row.Value));
                }
                else if (cell.row.HasValue && !cell.col.HasValue)
                {
                    rowOnlyCells.Add(cell.row.Value);
                }
                else if (cell.col.HasValue && !cell.row.HasValue)
                {
                    colOnlyCells.Add(cell.col.Value);
                }
            }

            // Обрабатываем строки без столбцов
            if (rowOnlyCells.Count > 0)
            {
                var sortedRows = rowOnlyCells.Distinct().OrderBy(x => x).ToList();
                uint startRow = sortedRows[0];
                uint endRow = sortedRows[0];

                for (int i = 1; i < sortedRows.Count; i++)
                {
                    if (sortedRows[i] == endRow + 1)
                    {
                        endRow = sortedRows[i];
                    }
                    else
                    {
                        ranges.Add((null, null, startRow, endRow));
                        startRow = endRow = sortedRows[i];
                    }
                }
                ranges.Add((null, null, startRow, endRow));
            }

            // Обрабатываем столбцы без строк
            if (colOnlyCells.Count > 0)
            {
                var sortedCols = colOnlyCells.Distinct().OrderBy(x => x).ToList();
                uint startCol = sortedCols[0];
                uint endCol = sortedCols[0];

                for (int i = 1; i < sortedCols.Count; i++)
                {
                    if (sortedCols[i] == endCol + 1)
                    {
                        endCol = sortedCols[i];
                    }
                    else
                    {
                        ranges.Add((startCol, endCol, null, null));
                        startCol = endCol = sortedCols[i];
                    }
                }
                ranges.Add((startCol, endCol, null, null));
            }

            // Обрабатываем полные диапазоны
            if (fullRangeCells.Count > 0)
            {
                // Группируем по строкам
                var rowGroups = fullRangeCells
                    .GroupBy(p => p.row)
                    .OrderBy(g => g.Key)
                    .ToDictionary(g => g.Key, g => g.Select(p => p.col).Distinct().OrderBy(x => x).ToList());

                var rowRanges = new List<(uint startCol, uint endCol, uint startRow, uint endRow)>();

                foreach (var rowGroup in rowGroups)
                {
                    var row = rowGroup.Key;
                    var colsInRow = rowGroup.Value;

                    // Разбиваем столбцы на непрерывные диапазоны
                    uint startCol = colsInRow[0];
                    uint endCol = colsInRow[0];

                    for (int i = 1; i < colsInRow.Count; i++)
                    {
                        if (colsInRow[i] == endCol + 1)
                        {
                            endCol = colsInRow[i];
                        }
                        else
                        {
                            rowRanges.Add((startCol, endCol, row, row));
                            startCol = endCol = colsInRow[i];
                        }
                    }
                    rowRanges.Add((startCol, endCol, row, row));
                }

                // Объединяем прилегающие диапазоны по строкам после основной группировки
                rowRanges = MergeAdjacentRowRanges(rowRanges);

                foreach (var rowRange in rowRanges)
                {
                    ranges.Add((rowRange.startCol, rowRange.endCol, rowRange.startRow, rowRange.endRow));
                }
            }

            // Финальная сортировка для предсказуемого порядка: сначала строки, потом столбцы
            ranges = ranges.OrderBy(r => r.startRow ?? 0).ThenBy(r => r.startCol ?? 0).ToList();

            return ranges;
        }

        /// <summary>
        /// Merges row runs that have identical column spans when they touch vertically, growing the
        /// current run until nothing more attaches. (A..B, row 1), (A..B, row 2) and (A..B, row 3)
        /// become A1:B3, while (A..C, row 4) stays apart because its columns differ. The used flags
        /// ensure each run is consumed once. The result is sorted by start row, then start column.
        /// A list of zero or one runs comes back unchanged, and null becomes an empty list.
        /// </summary>
        private static List<(uint startCol, uint endCol, uint startRow, uint endRow)> MergeAdjacentRowRanges(
            List<(uint startCol, uint endCol, uint startRow, uint endRow)> ranges)
        {
            if (ranges == null || ranges.Count <= 1)
                return ranges ?? new List<(uint startCol, uint endCol, uint startRow, uint endRow)>();

            // Сортируем по столбцу и строке для последовательного объединения
            ranges = ranges.OrderBy(r => r.startCol).ThenBy(r => r.startRow).ToList();

            var merged = new List<(uint startCol, uint endCol, uint startRow, uint endRow)>();
            var used = new bool[ranges.Count];

            for (int i = 0; i < ranges.Count; i++)
            {
                if (used[i])
                    continue;

                var current = ranges[i];
                used[i] = true;

                // Ищем все диапазоны, которые можно объединить с текущим
                bool foundMerge;
                do
                {
                    foundMerge = false;

                    for (int j = 0; j < ranges.Count; j++)
                    {
                        if (used[j])
                            continue;

                        var candidate = ranges[j];

                        // Проверяем, могут ли диапазоны быть объединены (в том же столбце)
                        if (current.startCol == candidate.startCol && current.endCol == candidate.endCol)
                        {
                            // Проверяем, являются ли диапазоны соседними по строкам
                            if (current.endRow + 1 == candidate.startRow)
                            {
                                // candidate следует непосредственно за current - объединяем
                                current.endRow = candidate.endRow;
                                used[j] = true;
                                foundMerge = true;
                                break;
                            }
                            else if (candidate.endRow + 1 == current.startRow)
                            {
                                // current следует непосредственно за candidate - объединяем
                                current.startRow = candidate.startRow;
                                used[j] = true;
                                foundMerge = true;
                                break;
                            }
                        }
                    }
                }
                while (foundMerge);

                merged.Add(current);
            }

            // Сортируем результат для предсказуемого порядка
            return merged.OrderBy(r => r.startRow).ThenBy(r => r.startCol).ToList();
        }

        /// <summary>
        /// Проверяет, является ли имя именованным диапазоном в указанной книге или пути.
        /// </summary>
        private static bool IsNamedRange(string name, string workbookOrPath)
        {
            // Сначала пробуем открытые книги
            foreach (Workbook wb in ExApp.Workbooks)
            {
                // Only the workbook whose Name equals workbookOrPath is searched: first its
                // workbook-level names, then each sheet's names, all compared case-insensitively.
                // The loop stops after that workbook, and a workbook that is not open gives false.
                if (wb.Name.Equals(workbookOrPath, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Name nr in wb.Names)
                    {
                        if (nr.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    foreach (Worksheet st in wb.Worksheets)
                    {
                        foreach (Name nr in st.Names)
                        {
                            if (nr.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Получает строковое значение ячейки, которое содержит условие (например, "TRUE" или условие).
        /// Не вычисляет результат условия, а просто возвращает текст.
        /// </summary>
        private static async Task<string> GetConditionValue(Entities.FormulaNode conditionNode)
        {
            // Проверяем, что это ячейка с ссылкой
            if (conditionNode.Location != null)
            {
                // Читаем значение ячейки напрямую
                await FillValuesAndSomeLocationInternalAsync(conditionNode);
                // A located criteria argument is walked so that its Result exists. Text values
                // then carry the quotes ProcessRawValue adds, which CheckCondition strips. Without
                // a Result, the argument's own text is used.
                return conditionNode.Result?.ToString() ?? conditionNode.ShortName;
            }
            else if (conditionNode.Result != null)
            {
                return conditionNode.Result.ToString();
            }
            
            return conditionNode.ShortName;
        }

        /// <summary>
        /// Проверяет условие для значения в ячейке.
        /// Условие может начинаться с операторов: <, >, <=, >=, <>, = или просто значение.
        /// </summary>
        private static bool CheckCondition(string cellValue, string condition)
        {
            if (string.IsNullOrEmpty(condition))
                return true; // Пустое условие считается выполненным

            // Убираем кавычки если они есть
            if (condition.StartsWith("\"") && condition.EndsWith("\""))
                condition = condition.Substring(1, condition.Length - 2);

            // Операторы сравнения
            if (condition.StartsWith(">="))
            {
                // Two-character operators are tested before their one-character prefixes;
                // otherwise ">=10" would be read as ">" with the value "=10" and fail to parse.
                // Ordering comparisons parse both sides with the current culture and are false
                // when either side is not a number. Example: the criteria text with quotes around
                // >=10 is unquoted to >=10, and a cell value "12" passes.
                var value = condition.Substring(2);
                return double.TryParse(cellValue, out double cellNum) && 
                       double.TryParse(value, out double condNum) && 
                       cellNum >= condNum;
            }
            if (condition.StartsWith("<="))
            {
                var value = condition.Substring(2);
                return double.TryParse(cellValue, out double cellNum) && 
                       double.TryParse(value, out double condNum) && 
                       cellNum <= condNum;
            }
            // <> and = compare text exactly and case-sensitively, so "5" and "5.0" differ. A bare
            // value behaves like =.
            if (condition.StartsWith("<>"))
            {
                var value = condition.Substring(2);
                return cellValue != value;
            }
            if (condition.StartsWith(">"))
            {
                var value = condition.Substring(1);
                return double.TryParse(cellValue, out double cellNum) && 
                       double.TryParse(value, out double condNum) && 
                       cellNum > condNum;
            }
            if (condition.StartsWith("<"))
            {
                var value = condition.Substring(1);
                return double.TryParse(cellValue, out double cellNum) && 
                       double.TryParse(value, out double condNum) && 
                       cellNum < condNum;
            }
            if (condition.StartsWith("="))
            {
                var value = condition.Substring(1);
                return cellValue == value;
            }

            // Простое значение - сравнение на равенство
            return cellValue == condition;
        }

        /// <summary>
        /// Builds the value table that SetOffsetLocation reads its offsets and sizes from, keyed by
        /// each argument's FullName, or ShortName when that is null. Cell and range arguments are
        /// read from the sheet, a range by its first cell, and an empty or unreadable value becomes
        /// 0. A skipped argument is 0, and anything else is evaluated by Excel. Values are
        /// truncated toward zero, so 2.9 becomes 2. A literal or expression that cannot be turned
        /// into a number makes the whole table null.
        /// </summary>
        private static Dictionary<string, object>? SetOffsetCellDict(System.Collections.ObjectModel.ObservableCollection<Entities.FormulaNode> children)
        {
            var cellDict = new Dictionary<string, object>();

            for (int i = 1; i < children.Count; i++)
            {
                // Получаем имя ячейки
                string cellName = children[i].FullName ?? children[i].ShortName;

                // Если это ссылка на ячейку (CellLink) — читаем значение из таблицы
                if (children[i].Type == "CellLink" || children[i].Type == "Range")
                {
                    var cellNode = new Entities.FormulaNode
                    {
                        Location = children[i].Location.Clone()
                    };
                    if (children[i].Type == "Range")
                    {
                        cellNode.Location.CellsLink = cellNode.Location.CellsLink.Split(':')[0];
                    }
                    object? result = ReadCellValue(cellNode);
                    result = RoundValue(result); // Обрезаем дробную часть
                    cellDict[cellName] = result ?? 0; // Используем 0 по умолчанию
                }
                // Если это пропущенный параметр (было две запятые подряд), используем 0
                else if (cellName == "<пропущено>")
                {
                    cellDict[cellName] = 0;
                }
                // Иначе считаем это литералом (например, 5) и пробуем вычислить как выражение
                else
                {
                    object? result = Evaluate(cellName);
                    result = RoundValue(result); // Обрезаем дробную часть
                    if (result != null)
                    {
                        cellDict[cellName] = result;
                    }
                    else
                    {
                        return null; // Некорректное значение
                    }
                }
            }

            return cellDict;
        }

        /// <summary>
        /// Splits a relative A1 address into (row, column), so "AB12" gives (12, 28). Lower case, $
        /// signs or ranges throw ArgumentException, which is why callers strip $ first.
        /// </summary>
        private static (int row, int col) CellToIndex(string cell)
        {
            var match = System.Text.RegularExpressions.Regex.Match(cell, @"^([A-Z]+)([0-9]+)$");
            if (!match.Success)
            {
                throw new ArgumentException("Invalid cell reference");
            }

            string colLetter = match.Groups[1].Value;
            int row = int.Parse(match.Groups[2].Value);

            int col = (int?)ColLetterToIndex(colLetter) ?? 0;

            return (row, col);
        }

        /// <summary>
        /// Looks the text up in the SetOffsetCellDict table and converts the stored number to int.
        /// Text not in the table is parsed as an integer literal and throws if it is not one.
        /// </summary>
        private static int GetCellValueOrLiteral(string input, Dictionary<string, object> cellValues)
        {
            // Если элемент — это имя ячейки и оно есть в словаре, берём его значение
            if (cellValues.ContainsKey(input))
            {
                return Convert.ToInt32(cellValues[input]);
            }
            // Иначе считаем это литералом (например, 5) и парсим напрямую
            return int.Parse(input);
        }

        // Универсальная нотация: 1-based индекс → "A1",
        // null-индекс → частичный адрес (только строка или только колонка)
        private static string IndexToCell(long? row, long? col)
            => ColIndexToLetter(col) + (row.HasValue ? row.Value.ToString() : null);

        // Преобразует букву колонки в 1-based индекс (A=1, B=2, ..., Z=26, AA=27, ...)
        private static long? ColLetterToIndex(string letter)
        {
            if (string.IsNullOrWhiteSpace(letter))
                return null;

            // Works in bijective base 26 over capital letters only: "AB" gives 1 * 26 + 2 = 28.
            // Blank input gives null.
            long index = 0;
            foreach (char c in letter)
            {
                index = index * 26 + (c - 'A' + 1);
            }
            return index;
        }

        // Преобразует 1-based индекс в букву колонки (1=A, 2=B, ...)
        private static string ColIndexToLetter(long? index)
        {
            // Null or non-positive input gives empty text, which is how IndexToCell produces
            // row-only parts such as "5". For 28, (n - 1) % 26 gives the last letter B, and
            // repeating on (n - 1) / 26 = 1 gives A, so the result is "AB".
            string letter = "";
            while (index > 0)
            {
                long remainder = (index.Value - 1) % 26;
                letter = ((char)('A' + remainder)).ToString() + letter;
                index = (index - 1) / 26;
            }
            return letter;
        }

        /// <summary>
        /// Narrows a column range to the root's row. With rootName B15, A9:A32 gives A15 and A9:C32
        /// gives A15:C15. The result is null when the address is not a two-part range, when
        /// rootName has no trailing digits, or when that row lies outside the range.
        /// </summary>
        private static string? GetRowFromRange(string address, string rootName)
        {
            // Извлекает конкретную строку из диапазона: $A$9:$A$32 -> $A$32
            var parts = address.Split(':');
            if (parts.Length != 2)
                return null;

            var startMatch = System.Text.RegularExpressions.Regex.Match(parts[0], @"([A-Z]+)(\d+)$");
            var endMatch = System.Text.RegularExpressions.Regex.Match(parts[1], @"([A-Z]+)(\d+)$");

            if (!startMatch.Success || !endMatch.Success)
                return null;

            string startCol = startMatch.Groups[1].Value;
            int startRow = int.Parse(startMatch.Groups[2].Value);
            string endCol = endMatch.Groups[1].Value;
            int endRow = int.Parse(endMatch.Groups[2].Value);

            // Используем rootName для определения нужной строки
            var rootMatch = System.Text.RegularExpressions.Regex.Match(rootName, @"(\d+)$");
            if (!rootMatch.Success)
                return null;

            int targetRow = int.Parse(rootMatch.Groups[1].Value);

            // Проверяем, что targetRow в пределах диапазона
            if (targetRow < startRow || targetRow > endRow)
                return null;

            // Возвращаем адрес в формате $A$32
            return startCol != endCol ? $"{startCol}{targetRow}:{endCol}{targetRow}" : $"{startCol}{targetRow}";
        }
    }
}
