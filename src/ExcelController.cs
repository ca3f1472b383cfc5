/*
 * Finds the cells that depend on the current selection by drawing Excel's trace-dependents arrows
 * and walking them, then returns them as children of one root CellNode. SearchDependCells unhides
 * sheets and visits each selected cell, sending each merged area through only once. For each cell
 * it calls ProcessCellByArrows, which collects Depth 1 nodes and updates the shared counters
 * reported to Forms.ProgressReporter. MergeIntoRectangles then packs single cells on each sheet
 * into rectangles whose formulas agree. CleanupArrowsAndState clears arrows and restores sheet
 * visibility, the active sheet and the selection, whether the search ends normally, is cancelled
 * or fails. On cancellation, the nodes found so far are still merged and returned.
 */
using BrateLin.Entities;
using BrateLin.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace BrateLin
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class ExcelController
    {
        /// <summary>
        /// The same application object is exposed again through the Excel property.
        /// </summary>
        public readonly Excel.Application _excel;
        public Excel.Application Excel => _excel;
        /// <summary>
        /// These values are read once in the constructor, so Formula, FormulaLocal and Text don't
        /// follow later edits or selection changes.
        /// </summary>
        public Excel.Window Window { get; }
        public Excel.Worksheet Worksheet { get; }
        public Excel.Workbook Workbook { get; }
        public string Formula { get; }
        public string FormulaLocal { get; }
        public string Text { get; }
        public Excel.Range Selection { get; }

        /// <summary>
        /// Reset at the start of every search and advanced by SearchDependCells and
        /// ProcessCellByArrows; each change is pushed to the progress reporter.
        /// </summary>
        public int DependCellsFound { get; private set; } = 0;
        public int DoneCells { get; private set; } = 0;
        public int TotalCells { get; private set; } = 0;


        /// <summary>
        /// Every value is taken from whatever sheet, workbook, window and cell are active at this
        /// moment.
        /// </summary>
        public ExcelController(Excel.Application exApp)
        {
            _excel = exApp;
            Worksheet = exApp.ActiveSheet;
            Workbook = exApp.ActiveWorkbook;
            Window = exApp.ActiveWindow;
            Formula = exApp.ActiveCell.Formula;
            Text = exApp.ActiveCell.Text;
            FormulaLocal = exApp.ActiveCell.FormulaLocal;
            Selection = exApp.Selection;
        }

        public CellNode SearchDependCells(CancellationToken token)
        {
            // Reads the live selection from the application rather than the Selection snapshot
            // taken in the constructor.
            var currentSelection = Worksheet.Application.Selection;
            
            // Strips absolute markers, so "$B$2:$C$3" becomes "B2:C3".
            var address = currentSelection.Address.Replace("$", "");
            
            var mainNode = new CellNode
            {
                Name = address,
                Location = new Location(Workbook.Name, Worksheet.Name.Replace("'", "''"), address),
                Depth = 0
            };
            
            var dependCells = new ObservableCollection<CellNode>();
            // Remembers each sheet's original visibility so cleanup can put it back, including
            // very-hidden sheets.
            var hiddenWorksheets = new Dictionary<Excel.Worksheet, Excel.XlSheetVisibility>();
            Excel.Worksheet originalActiveSheet = null;
            Excel.Range originalSelection = null;

            // The whole search, including the cleanup in finally, runs inside this ExcelState
            // scope, and the scope is disposed only after that cleanup.
            using (new ExcelState(Worksheet.Application, ExcelStateFlags.All))
            {
                // Recorded before any cell is processed, because ProcessCellByArrows activates
                // sheets and selects cells.
                originalActiveSheet = Worksheet.Application.ActiveSheet;
                originalSelection = Worksheet.Application.Selection;
                
                try
                {
                    foreach (Excel.Worksheet sheet in Workbook.Worksheets)
                    {
                        // Any sheet that isn't plainly visible is made visible for the search and
                        // recorded for restoring.
                        if (sheet.Visible != Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible)
                        {
                            hiddenWorksheets.Add(sheet, sheet.Visible);
                            sheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
                        }
                    }
                    
                    // Keys look like "Sheet1!$A$1:$B$2". If all four cells of merged area A1:B2
                    // are selected, the area is processed once, yet DoneCells still advances by
                    // four.
                    var processedRanges = new HashSet<string>();
                    // Counts every selected cell, including each cell of a merged area, so
                    // progress matches the loop below.
                    TotalCells = currentSelection.Cells.Count;
                    DoneCells = 0;
                    DependCellsFound = 0;
                    Forms.ProgressReporter.Update(DoneCells, TotalCells, DependCellsFound, false);
                    
                    foreach (Excel.Range cell in currentSelection.Cells)
                    {
                        // Cancellation is checked here and inside the arrow loops, and it surfaces
                        // as the OperationCanceledException caught below.
                        token.ThrowIfCancellationRequested();
                        
                        if ((bool)cell.MergeCells)
                        {
                            var mergedRange = cell.MergeArea;
                            var rangeKey = mergedRange.Worksheet.Name + "!" + mergedRange.Address;
                            
                            if (!processedRanges.Contains(rangeKey))
                            {
                                processedRanges.Add(rangeKey);
                                ProcessCellByArrows(mergedRange, dependCells, token, Worksheet);
                            }
                        }
                        else
                        {
                            ProcessCellByArrows(cell, dependCells, token, Worksheet);
                        }
                        
                        DoneCells++;
                        Forms.ProgressReporter.Update(DoneCells, TotalCells, DependCellsFound, false);
                    }
                    
                }
                catch (OperationCanceledException)
                {
                    // Returns a partial result that is sorted and merged the same way as a
                    // complete one. The finally block still runs cleanup after this return.
                    var rects = MergeIntoRectangles(dependCells.OrderBy(c => c, new CellNodeComparer()).ToList());
                    dependCells.Clear();
                    foreach (var c in rects)
                    {
                        dependCells.Add(c);
                    }
                    
                    mainNode.Children = dependCells;
                    CleanupArrowsAndState(Worksheet.Application, hiddenWorksheets, originalActiveSheet, originalSelection);
                    return mainNode;
                }
                catch (Exception)
                {
                    throw; // неполный список зависимых не выдаётся за полный: ошибку покажет команда
                }
                finally
                {
                    // Runs on success, cancellation and any other error, so arrows and sheet state
                    // are restored before the exception leaves the method.
                    CleanupArrowsAndState(Worksheet.Application, hiddenWorksheets, originalActiveSheet, originalSelection);
                }
            }

            // The merged rectangles replace the raw nodes inside the same collection, which then
            // becomes the root's children.
            var rectsSuccess = MergeIntoRectangles(dependCells.OrderBy(c => c, new CellNodeComparer()).ToList());
            dependCells.Clear();
            foreach (var c in rectsSuccess)
            {
                dependCells.Add(c);
            }
            mainNode.Children = dependCells;
            return mainNode;
        }
        
        /// <summary>
        /// Each step has its own try, so a failure on one sheet doesn't stop arrows from being
        /// cleared elsewhere or visibility and selection from being restored. Arrows are cleared on
        /// every sheet of the captured workbook, not only on the sheets that were visited.
        /// </summary>
        private void CleanupArrowsAndState(Excel.Application application, Dictionary<Excel.Worksheet, Excel.XlSheetVisibility> hiddenWorksheets, Excel.Worksheet originalActiveSheet, Excel.Range originalSelection)
        {
            try
            {
                foreach (Excel.Worksheet sheet in Workbook.Worksheets)
                {
                    try
                    {
                        sheet.ClearArrows();
                    }
                    catch { }
                }
                

            }
            catch { }
        
            foreach (var kvp in hiddenWorksheets)
            {
                try
                {
                    kvp.Key.Visible = kvp.Value;
                }
                catch { }
            }

            try
            {
                if (originalActiveSheet != null)
                {
                    originalActiveSheet.Activate();
                }
                if (originalSelection != null)
                {
                    originalSelection.Select();
                }
            }
            catch { }
        }

        /// <summary>
        /// Selects the cell, draws its dependent arrows and follows them with NavigateArrow(false,
        /// index), where false means dependents rather than precedents. An arrow to another sheet
        /// is expanded link by link. The first arrow on the same sheet ends the walk, and the
        /// cell's DirectDependents on its own sheet are added instead. The walk also stops when
        /// navigation throws, returns null or lands back on the source cell.
        /// </summary>
        private void ProcessCellByArrows(Excel.Range cell, ObservableCollection<CellNode> dependCells, CancellationToken token, Excel.Worksheet activeWorksheet)
        {
            var cellSheetName = cell.Worksheet.Name;
            var workbookName = Workbook.Name;
            var application = cell.Application;
            
            try
            {
                // The sheet is activated only if it isn't already active, and the cell is selected
                // before ShowDependents draws the arrows.
                if (cell.Worksheet != application.ActiveSheet) 
                    cell.Worksheet.Activate();
                cell.Select();
                
                cell.ShowDependents();
                
                bool isLastArrow = false;
                int rangeIndex = 1;
                
                while (!isLastArrow)
                {
                    token.ThrowIfCancellationRequested();
                    
                    Excel.Range pointedRange;
                    try
                    {
                        // Arrow indexes start at 1. An exception is treated as having run past the
                        // last arrow.
                        pointedRange = cell.NavigateArrow(false, rangeIndex);
                    }
                    catch
                    {
                        return;
                    }
                    
                    if (pointedRange == null)
                        return;
                    
                    var pKey = pointedRange.Address.Replace("$", "");
                    var pSheet = pointedRange.Worksheet.Name;
                    
                    // Landing back on the source cell is treated as the end of the arrows.
                    if (pKey == cell.Address.Replace("$", "") && pSheet == cellSheetName)
                    {
                        return;
                    }
                    
                    if (pSheet != cellSheetName)
                    {
                        // An off-sheet arrow can lead to several links. linkIndex++ passes 1 first
                        // and then 2, 3 and so on until a call returns null or throws.
                        int linkIndex = 1;
                        while (true)
                        {
                            token.ThrowIfCancellationRequested();
                            try
                            {
                                var nestedRange = cell.NavigateArrow(false, rangeIndex, linkIndex++);
                                if (nestedRange == null)
                                    break;
                                var nSheet = nestedRange.Worksheet.Name;
                                var nAddress = nestedRange.Address.Replace("$", "");
                                // Quotes are doubled only for the Location. The display Name keeps
                                // the raw sheet name, as in "Data!C5".
                                string nWorksheetName = nSheet.Replace("'", "''");
                                var node = new CellNode
                                {
                                    Location = new Location(workbookName, nWorksheetName, nAddress),
                                    Depth = 1,
                                    Name = nSheet + "!" + nAddress
                                };
                                dependCells.Add(node);
                                DependCellsFound++;
                                Forms.ProgressReporter.Update(DoneCells, TotalCells, DependCellsFound, false);
                            }
                            catch
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Set before reading the dependents so the outer loop ends after this
                        // pass, because DirectDependents already covers every same-sheet
                        // dependent.
                        isLastArrow = true;
                        try
                        {
                            foreach (Excel.Range dependent in cell.DirectDependents)
                            {
                                // Quotes and dollar signs are removed before splitting on '!'.
                                // "$C$5:$C$9" has no '!', so it keeps the cell's own sheet and the
                                // address "C5:C9".
                                string fullAddress = dependent.Address.Replace("'", "").Replace("$", "");
                                string[] parts = fullAddress.Split('!');
                                string sheet = (parts.Length == 2 ? parts[0] : cellSheetName).Replace("'", "''");
                                string address = parts.Length == 2 ? parts[1] : fullAddress;
                                // Only dependents on the source cell's sheet are kept here, since
                                // off-sheet ones come from the arrow links.
                                if(sheet == cellSheetName.Replace("'", "''"))
                                {
                                    var node = new CellNode
                                    {
                                        Name = address,
                                        Location = new Location(workbookName, sheet, address),
                                        Depth = 1
                                    };
                                    dependCells.Add(node);
                                    DependCellsFound++;
                                    Forms.ProgressReporter.Update(DoneCells, TotalCells, DependCellsFound, true);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    
                    rangeIndex++;
                }
            }
            finally
            {
                try
                {
                    // Clears this sheet's arrows even after an early return or a cancellation.
                    cell.Worksheet.ClearArrows();
                }
                catch { }
            }
        }
        
        /// <summary>
        /// Для списка CellNode с типом ячейки (листом) и физическим адресом ячейки
        /// ищет максимальные прямоугольники на одном листе и создает CellNode
        /// для каждого такого прямоугольника
        /// </summary>
        public List<CellNode> MergeIntoRectangles(List<CellNode> cells)
        {
            // Range entries are copied into result unchanged. Single-cell entries are parsed into
            // row and column and grouped by sheet for packing. Entries that match neither form are
            // dropped.
            var result = new List<CellNode>();
            var bySheet = cells.Select(c =>
            {
                var sheetName = c.Location.WorksheetName;
                var addr = c.Location.CellsLink;
                // An address that is already a range, such as "C5:C9" from DirectDependents, is
                // not packed. It gets a bare name when its sheet is the controller's sheet and a
                // "Sheet!addr" name otherwise.
                if (addr.Contains(":"))
                {
                    var node = new CellNode
                    {
                        Name = sheetName == Worksheet.Name ? addr : sheetName + "!" + addr,
                        Location = new Location(Workbook.Name, sheetName, addr),
                        Depth = 1
                    };
                    result.Add(node);
                    return null; // пропускаем
                }
                // Case-insensitive letters followed by digits, so "ab12" gives column 28 and row
                // 12.
                var m = System.Text.RegularExpressions.Regex.Match(addr, @"^([A-Z]+)(\d+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!m.Success) return null;
                int col = ColumnLetterToNumber(m.Groups[1].Value);
                int row = int.Parse(m.Groups[2].Value);
                return new { Point = new SheetPoint(sheetName, row, col), Cell = c };
            })
            .Where(x => x != null)
            .GroupBy(x => x.Point.SheetName);

            foreach (var group in bySheet)
            {
                // Duplicate cells collapse into one point here.
                var points = new HashSet<(int row, int col)>(group.Select(x => (x.Point.Row, x.Point.Column)));
                var formulaMap = new Dictionary<(int row, int col), string>();
                // If the sheet can't be found, formulaMap stays empty, every cell counts as "",
                // and packing becomes purely geometric.
                var worksheet = GetWorksheetByName(group.Key);
                if (worksheet != null)
                {
                    foreach (var (row, col) in points)
                    {
                        try
                        {
                            var addr = $"{ColumnNumberToLetter(col)}{row}";
                            var cell = worksheet.Range[addr];
                            var formula = cell.Formula; // Используем Formula вместо Value
                            // Formula text starting with "=" marks a formula. Any other text,
                            // including "", counts as a constant.
                            formulaMap[(row, col)] = formula?.ToString() ?? "";
                        }
                        catch
                        {
                            formulaMap[(row, col)] = "";
                        }
                    }
                }

                // Each pass takes an arbitrary remaining point from the set as the top-left
                // corner, grows right along its row, then grows down, and removes the covered
                // points. Because a rectangle never grows up or left, the result depends on the
                // set's enumeration order.
                while (points.Count > 0)
                {
                    // Находим первую точку
                    var first = points.First();
                    int row = first.row, col = first.col;
                    int minRow = row, maxRow = row, minCol = col, maxCol = col;
                    // Two constants always join. If either cell holds a formula, the texts must be
                    // equal: "=A2*2" next to "=A2*2" joins, but "=A2*2" next to "=B2*2" breaks the
                    // range.
                    while (points.Contains((row, maxCol + 1)))
                    {
                        var currentFormula = formulaMap.TryGetValue((row, maxCol), out var f1) ? f1 : "";
                        var nextFormula = formulaMap.TryGetValue((row, maxCol + 1), out var f2) ? f2 : "";

                        if ((currentFormula.StartsWith("=") || nextFormula.StartsWith("=")) && currentFormula != nextFormula)
                        {
                            break; // ломаем диапазон
                        }
                        maxCol++;
                    }
                    bool expand = true;
                    // Only the leftmost cell of the next row is tested here. The for loop checks
                    // the rest of the width and compares each cell with the one above it.
                    while (expand && points.Contains((maxRow + 1, minCol)))
                    {
                        for (int c = minCol; c <= maxCol; c++)
                        {
                            if (!points.Contains((maxRow + 1, c)))
                            {
                                expand = false;
                                break;
                            }

                            var currentFormula = formulaMap.TryGetValue((maxRow, c), out var f1) ? f1 : "";
                            var nextFormula = formulaMap.TryGetValue((maxRow + 1, c), out var f2) ? f2 : "";

                            // Если одна из ячеек содержит формулу, формулы должны быть идентичны
                            if (currentFormula.StartsWith("=") || nextFormula.StartsWith("="))
                            {
                                if (currentFormula != nextFormula)
                                {
                                    expand = false;
                                    break;
                                }
                            }
                        }
                        if (expand) maxRow++;
                    }
                    
                    // Covered points are removed so the loop ends, and each pass removes at least
                    // its starting point.
                    for (int r = minRow; r <= maxRow; r++)
                        for (int c = minCol; c <= maxCol; c++)
                            points.Remove((r, c));

                    string addrStr;
                    // A 1x1 rectangle is written as "B2". Anything larger is written as "B2:C3".
                    if (minRow == maxRow && minCol == maxCol)
                    {
                        addrStr = $"{ColumnNumberToLetter(minCol)}{minRow}";
                    }
                    else
                    {
                        addrStr = $"{ColumnNumberToLetter(minCol)}{minRow}:{ColumnNumberToLetter(maxCol)}{maxRow}";
                    }
                    var cellNode = new CellNode
                    {
                        Name = "", 
                        Location = new Location(Workbook.Name, group.Key, addrStr),
                        Depth = 1
                    };
                    
                    // The name is set after Location so it can reuse either the plain cell link
                    // for the controller's own sheet or the sheet-qualified link for other sheets.
                    cellNode.Name = group.Key == Worksheet.Name ? cellNode.Location.CellsLink : cellNode.Location.ExcelStyleLink;
                    result.Add(cellNode);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the letters as a base-26 number with A=1, so "AB" gives 1*26 + 2 = 28. The input
        /// is not validated, so it relies on the regex above.
        /// </summary>
        private int ColumnLetterToNumber(string column)
        {
            int num = 0;
            string col = column.ToUpper();
            for (int i = 0; i < col.Length; i++)
            {
                char ch = col[i];
                num *= 26;
                num += (ch - 'A' + 1);
            }
            return num;
        }

        /// <summary>
        /// Получает лист по имени из текущей книги или других открытых книг
        /// </summary>
        private Excel.Worksheet GetWorksheetByName(string sheetName)
        {
            try
            {
                // The captured workbook is tried first, then every open workbook. An indexer miss
                // throws and moves on to the next workbook, and null is returned if no workbook
                // has the sheet.
                foreach (Excel.Workbook workbook in new[] { Workbook }.Concat(_excel.Workbooks.Cast<Excel.Workbook>())) // сначала текущая книга
                {
                    try
                    {
                        Excel.Worksheet worksheet = workbook.Worksheets[sheetName];
                        if (worksheet != null)
                        {
                            return worksheet;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            catch { }
            
            return null;
        }

        /// <summary>
        /// The inverse of ColumnLetterToNumber. For 28: 27 % 26 = 1 gives 'B', then 27 / 26 = 1,
        /// and 0 % 26 = 0 gives 'A', so the result is "AB". Zero or a negative column gives "".
        /// </summary>
        private string ColumnNumberToLetter(int column)
        {
            string columnLetter = "";
            while (column > 0)
            {
                column--;
                columnLetter = (char)('A' + column % 26) + columnLetter;
                column /= 26;
            }
            return columnLetter;
        }

        /// <summary>
        /// Brings back the window captured at construction if a different one is active now.
        /// </summary>
        public void ActivateWindow()
        {
            if (_excel.ActiveWindow != Window)
            {
                Window.Activate();
            }
        }
        
        /// <summary>
        /// Представляет координаты ячейки на листе (по имени листа, строке и столбцу)
        /// </summary>
        public class SheetPoint
        {
            /// <summary>
            /// Имя листа (для мультидокументных сценариев)
            /// </summary>
            public string SheetName { get; }
            /// <summary>
            /// Номер строки (1-based)
            /// </summary>
            public int Row { get; }
            /// <summary>
            /// Номер столбца (1-based)
            /// </summary>
            public int Column { get; }

            /// <summary>
            /// Row and column are stored as given and not validated.
            /// </summary>
            public SheetPoint(string sheetName, int row, int column)
            {
                SheetName = sheetName;
                Row = row;
                Column = column;
            }

            /// <summary>
            /// Equal only when sheet name (compared case-sensitively), row and column all match.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is SheetPoint other)) return false;
                return SheetName == other.SheetName && Row == other.Row && Column == other.Column;
            }

            public override int GetHashCode()
            {
                // The 17/23 combination may overflow, and unchecked lets it wrap instead of
                // throwing.
                unchecked
                {
                    int hash = 17;
                    hash = hash * 23 + (SheetName?.GetHashCode() ?? 0);
                    hash = hash * 23 + Row.GetHashCode();
                    hash = hash * 23 + Column.GetHashCode();
                    return hash;
                }
            }
        }



    }
}
