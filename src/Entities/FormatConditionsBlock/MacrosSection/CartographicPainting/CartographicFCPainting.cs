/*
 * Colour-codes the cells of the active window's visible range by kind: validated input cells,
 * numeric and text constants, blanks, formulas copied across, down or both, formulas pointing to
 * another sheet or workbook, and other formulas. StartProcessing gathers the cells into a fresh
 * CartographicStorage in three steps: Excel special-cell lookups, a per-cell read of A1 and R1C1
 * formulas with a parallel classification, and the painting of each group. Each finished pass is
 * pushed onto _cartographicList with its range, so later calls can undo the newest pass, every
 * pass, or only those on a given sheet or workbook.
 */
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes;
using BrateLin.Managers;
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.CartographicPainting
{
    /// <summary>
    /// Класс, описывающий работу картографирования (окраски каждого случая формульного и не формульного типа своим цветом)
    /// </summary>
    public sealed class CartographicFCPainting
    {
        /// <summary>
        /// Static, so every thread contending for the first creation of the singleton locks on the
        /// same object.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// The setting is read on each access, so a change applies to the next classification
        /// without recreating the instance.
        /// </summary>
        public bool UniqueFormulas => SettingsManager.AnalyzeUniqueFormulaSet;

        /// <summary>
        /// Lazy singleton with double-checked locking: the outer null test skips the lock once the
        /// instance exists, and the inner test stops two threads that both passed the outer test
        /// from each creating one.
        /// </summary>
        public static CartographicFCPainting Instance
        {
            get
            {
                if (instance is null)
                {
                    lock (lockObject)
                    {
                        if (instance is null)
                        {
                            instance = new CartographicFCPainting();
                        }
                    }
                }
                return instance;
            }
        }

        //false - очистка ранее покрашенных ячеек, в случае выгрузки плагина - точно false происходит
        //true - начало обработки
        private bool _paintingFlag = false;
        /// <summary>
        /// Assigning true runs a full painting pass and assigning false removes the newest pass.
        /// Both happen even if the value is unchanged, so setting true twice paints twice.
        /// </summary>
        public bool PaintingFlag
        {
            get
            {
                return _paintingFlag;
            }
            set
            {
                // The field is stored before the work starts, so the getter already reports the
                // new value while processing or removal runs.
                _paintingFlag = value;
                if (_paintingFlag)
                    StartProcessing();
                else
                    RemoveLastHighlighting();
            }
        }
        /// <summary>
        /// A list in the order the passes were made, which makes the last entry the newest. Each
        /// key is the widened range returned by LoadEntireRangePart, and the removal methods pass
        /// that same range on.
        /// </summary>
        private List<KeyValuePair<Excel.Range, CartographicStorage>> _cartographicList = new();
        private static CartographicFCPainting instance;

        /// <summary>
        /// Each pass takes the current value and then increments it, so successive passes get
        /// consecutive values.
        /// </summary>
        private int _formulaStartValue = -77777;

        public void StartProcessing()
        {
            // The counter is taken and advanced before the window checks below, so a pass that
            // returns early still uses up one value.
            CartographicStorage storage = new CartographicStorage(_formulaStartValue);
            _formulaStartValue++;

            if (CalculationManager.ExApp.ActiveWindow is null)
                return;

            Excel.Range visibleRange = CalculationManager.ExApp.ActiveWindow.VisibleRange;
            if (visibleRange is null)
                return;

            #region Предварительные остановки
            // Axis work is paused around the pass and resumed only if isWork is still set once
            // painting is done.
            if (ChiefAxesFCMacros.Instance.isWork)
                ChiefAxesFCMacros.Instance.PauseAxesWork();
            #endregion

            storage.VisibleRange = visibleRange;

            // The returned range is the visible range joined with every special-cell group found,
            // and it becomes the input for the per-cell formula scan.
            var usedRange = LoadEntireRangePart(visibleRange, storage);
            LoadDividedRangePart(usedRange, storage);
            PaintAllCells(storage);

            // Only passes that reach this point are recorded; an early return above leaves the
            // list unchanged.
            _cartographicList.Add(new KeyValuePair<Excel.Range, CartographicStorage>(usedRange, storage));
            if (ChiefAxesFCMacros.Instance.isWork)
                ChiefAxesFCMacros.Instance.ContinueAxesWork();
        }

        /// <summary>
        /// Метод для выгрузки неразделенной части видимого диапазона
        /// </summary>
        private Excel.Range LoadEntireRangePart(Excel.Range usedRange, CartographicStorage storage)
        {           
            //Загрузка input с data validation
            try
            {
                // SpecialCells throws when no cell matches, so each lookup sits in its own try: a
                // group with no cells keeps its SelectedRange unset and the remaining lookups
                // still run.
                storage.Storage[CartographicStorage.CellType.InputCellWithDataValidation].SelectedRange = usedRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeAllValidation, Type.Missing);
                // The union feeds the next lookup, so each later SpecialCells call searches the
                // range as widened by the groups found before it.
                if (storage.Storage[CartographicStorage.CellType.InputCellWithDataValidation].SelectedRange != null)
                    usedRange = CalculationManager.ExApp.Union(storage.Storage[CartographicStorage.CellType.InputCellWithDataValidation].SelectedRange, usedRange);
            }
            catch (Exception e) { }
            //Загрузка чисел
            try
            {
                // Numeric constants only; formulas that return numbers are not matched by the
                // constants cell type.
                storage.Storage[CartographicStorage.CellType.Number].SelectedRange = usedRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeConstants, Excel.XlSpecialCellsValue.xlNumbers);
                if (storage.Storage[CartographicStorage.CellType.Number].SelectedRange != null)
                    usedRange = CalculationManager.ExApp.Union(storage.Storage[CartographicStorage.CellType.Number].SelectedRange, usedRange);
            }
            catch (Exception e) { }
            //Загрузка текстовых меток
            try
            {
                storage.Storage[CartographicStorage.CellType.TextLabel].SelectedRange = usedRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeConstants, Excel.XlSpecialCellsValue.xlTextValues);
                if (storage.Storage[CartographicStorage.CellType.TextLabel].SelectedRange != null)
                    usedRange = CalculationManager.ExApp.Union(storage.Storage[CartographicStorage.CellType.TextLabel].SelectedRange, usedRange);
            }
            catch (Exception e) { }
            //Загрузка пустых ячеек
            try
            {
                // Blank cells found here go into the EmptyCell slot, which the classification step
                // below can extend with more addresses.
                storage.Storage[CartographicStorage.CellType.EmptyCell].SelectedRange = usedRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeBlanks);
                if (storage.Storage[CartographicStorage.CellType.EmptyCell].SelectedRange != null)
                    usedRange = CalculationManager.ExApp.Union(storage.Storage[CartographicStorage.CellType.EmptyCell].SelectedRange, usedRange);
            }
            catch (Exception e) { }
            // Equals the argument if every lookup failed or found nothing.
            return usedRange;
        }

        /// <summary>
        /// Метод для выгрузки разделенной части видимого диапазона
        /// </summary>
        private void LoadDividedRangePart(Excel.Range range, CartographicStorage storage)
        {
            // Every CellType starts with an empty address list, so types with no classified cells
            // are skipped during display.
            var concurrentRange = Enum.GetValues(typeof(CartographicStorage.CellType)).Cast<CartographicStorage.CellType>().ToDictionary(type => type, type => "");

            #region Выгрузка формул
            Excel.Range ard = range;
            // Keyed by absolute (row, column), so the classification step can find a cell's left
            // and upper neighbours in constant time.
            var cells = new System.Collections.Concurrent.ConcurrentDictionary<(int Row, int Col), CellInfo>();
            foreach (Excel.Range area in ard.Areas)
            {
                int rowCell = area.Row;
                int columnCell = area.Column;
                int rowsCount = area.Rows.Count;
                int colsCount = area.Columns.Count;

                // A multi-cell area returns 1-based object[,] arrays from Formula and FormulaR1C1,
                // but a single cell returns a scalar, hence the separate branch at the end.
                if (area.Rows.Count != 1 || area.Columns.Count != 1)
                {
                    // Only areas above 300000 cells are read in parallel. The parallel loop runs
                    // over the shorter side and the inner loop over the longer one: 1000 rows by
                    // 400 columns gives 400 parallel column tasks of 1000 rows each.
                    if ((colsCount * rowsCount) > 300000)
                    {
                        if (colsCount >= rowsCount)
                        {
                            // Both arrays are fetched once before the loop, so the worker threads
                            // index plain arrays and make no further calls into Excel.
                            object[,] FormulaR1C1 = area.FormulaR1C1;
                            object[,] Formula = area.Formula;
                            System.Threading.Tasks.Parallel.For(1, rowsCount + 1, i =>
                            {
                                for (int j = 1; j <= colsCount; j++)
                                {
                                    // Array index (i, j) maps to sheet cell (rowCell + i - 1,
                                    // columnCell + j - 1). For an area starting at C5, element
                                    // (1,1) is C5 and element (2,3) is E6.
                                    cells[(rowCell + i - 1, columnCell + j - 1)] = new CellInfo
                                    {
                                        Formula = Formula[i, j].ToString(),
                                        FormulaR1C1 = FormulaR1C1[i, j].ToString(),
                                        cellAddress = GetResultCellAddress(columnCell + j - 1, rowCell + i - 1)
                                    };
                                }
                            });
                        }
                        else
                        {
                            object[,] FormulaR1C1 = area.FormulaR1C1;
                            object[,] Formula = area.Formula;
                            System.Threading.Tasks.Parallel.For(1, colsCount + 1, j =>
                            {
                                for (int i = 1; i <= rowsCount; i++)
                                {
                                    cells[(rowCell + i - 1, columnCell + j - 1)] = new CellInfo
                                    {
                                        Formula = Formula[i, j].ToString(),
                                        FormulaR1C1 = FormulaR1C1[i, j].ToString(),
                                        cellAddress = GetResultCellAddress(columnCell + j - 1, rowCell + i - 1)
                                    };
                                }
                            });
                        }

                    }
                    else
                    {
                        // Same mapping as the parallel branches, but sequential for areas of
                        // 300000 cells or fewer.
                        object[,] FormulaR1C1 = area.FormulaR1C1;
                        object[,] Formula = area.Formula;
                        for (int i = 1; i <= area.Rows.Count; i++)
                        {
                            for (int j = 1; j <= area.Columns.Count; j++)
                            {
                                cells[(rowCell + i - 1, columnCell + j - 1)] = new CellInfo
                                {
                                    Formula = Formula[i, j].ToString(),
                                    FormulaR1C1 = FormulaR1C1[i, j].ToString(),
                                    cellAddress = GetResultCellAddress(columnCell + j - 1, rowCell + i - 1)
                                };
                            }
                        }
                    }
                }
                else
                {
                    // Any area of exactly one cell is stored from the scalar Formula and
                    // FormulaR1C1 values.
                    cells[(rowCell, columnCell)] = new CellInfo { Formula = area.Formula, FormulaR1C1 = area.FormulaR1C1, cellAddress = GetResultCellAddress(columnCell, rowCell) };
                }
            }
            #endregion

            #region Классификация
            // Collects addresses per type from all threads; ConcurrentBag keeps no order, so the
            // addresses in each group are unordered.
            var groupedResults = new System.Collections.Concurrent.ConcurrentDictionary<CartographicStorage.CellType, System.Collections.Concurrent.ConcurrentBag<string>>();
            // Each thread fills its own dictionary without locking and merges it into
            // groupedResults once, in the localFinally step.
            System.Threading.Tasks.Parallel.ForEach(cells.ToArray(),
                // localInit: инициализация локального словаря для каждого потока
                () => new Dictionary<CartographicStorage.CellType, List<string>>(),
                // body: обработка одного элемента
                (pair, loopState, localDict) =>
                {
                    var (row, col) = pair.Key;
                    var info = pair.Value;
                    bool isRight = false, isDown = false;
                    // A cell counts as copied across when its left neighbour holds the same R1C1
                    // text and that neighbour is a formula. B1 "=A1*2" and C1 "=B1*2" both read
                    // "=RC[-1]*2", so C1 is copied across. Neighbours outside the scanned range
                    // are not in the dictionary and never match.
                    if (cells.TryGetValue((row, col - 1), out var leftInfo) &&
                        leftInfo.FormulaR1C1 == info.FormulaR1C1 && leftInfo.Formula.StartsWith("="))
                        isRight = true;
                    if (cells.TryGetValue((row - 1, col), out var upInfo) &&
                        upInfo.FormulaR1C1 == info.FormulaR1C1 && upInfo.Formula.StartsWith("="))
                        isDown = true;

                    string cellAdress = info.cellAddress;
                    string formula = info.Formula;
                    bool classificationFlag = false;
                    CartographicStorage.CellType cellType = CartographicStorage.CellType.EmptyCell;

                    //extensions
                    if (isRight && isDown)
                    {
                        cellType = CartographicStorage.CellType.FormulaCopiedAcrossAndDown;
                        classificationFlag = true;
                    }
                    else if (isRight)
                    {

                        cellType = CartographicStorage.CellType.FormulaCopiedAcross;
                        classificationFlag = true;
                    }
                    else if (isDown)
                    {
                        cellType = CartographicStorage.CellType.FormulaCopiedDown;
                        classificationFlag = true;
                    }
                    else if (UniqueFormulas && formula.StartsWith("=") && formula.Contains("["))
                    {
                        // The checks run in order and the first match wins, so a copied formula is
                        // never tagged as referencing another workbook or sheet. These two checks
                        // run only when UniqueFormulas is on; otherwise such formulas become
                        // UniqueFormula.
                        cellType = CartographicStorage.CellType.FormulaReferencingAnotherWorkbook;
                        classificationFlag = true;
                    }
                    else if (UniqueFormulas && formula.StartsWith("=") && formula.Contains("!"))
                    {
                        cellType = CartographicStorage.CellType.FormulaReferencingAnotherWorksheet;
                        classificationFlag = true;
                    }
                    else if (!string.IsNullOrEmpty(formula) && (formula.StartsWith("=")))
                    {
                        // A formula with no copied neighbour, e.g. the first cell B1 in the
                        // example above, lands here.
                        cellType = CartographicStorage.CellType.UniqueFormula;
                        classificationFlag = true;
                    }
                    else if (formula == "")
                    {
                        // Non-empty constants match no branch and are left unclassified here; they
                        // come only from the special-cell lookups.
                        cellType = CartographicStorage.CellType.EmptyCell;
                        classificationFlag = true;
                    }

                    // Without this flag a constant would be filed under the default EmptyCell
                    // value.
                    if (classificationFlag)
                    {
                        List<string> list;
                        if (!localDict.TryGetValue(cellType, out list))
                        {
                            list = new List<string>();
                            localDict[cellType] = list;
                        }
                        list.Add(cellAdress);
                    }
                    return localDict;
                },
                // localFinally: затем каждый поток объединяет свой локальный словарь в общий
                localDict =>
                {
                    // Runs once per worker, so a type seen by several threads gets each thread's
                    // addresses added to one shared bag.
                    foreach (var kv in localDict)
                    {
                        var bag = groupedResults.GetOrAdd(kv.Key, _ => new System.Collections.Concurrent.ConcurrentBag<string>());
                        foreach (var item in kv.Value)
                        {
                            bag.Add(item);
                        }
                    }
                }
            );

            // Joins each type's addresses as "A1;B2;" with a trailing separator, which the Split
            // filter below drops.
            foreach (var kvp in groupedResults)
            {
                var sb = new StringBuilder();
                foreach (var s in kvp.Value)
                    sb.Append(s).Append(";");
                // Replaces the empty default for that type only; types with no cells keep "".
                concurrentRange[kvp.Key] = sb.ToString();
            }

            #endregion

            #region Отображение выгрузок
            Excel._Worksheet sheet = CalculationManager.ExApp.ActiveSheet;
            foreach (var kvp in concurrentRange)
            {
                // Types with no addresses are skipped, so their SelectedRange keeps whatever
                // LoadEntireRangePart set.
                if (kvp.Value != null && kvp.Value != "")
                {
                    int paraSize = 23; // адрес до 10 знаков (XFD1048576): 23 адреса укладываются в 255 знаков строки диапазона
                    // Whitespace-only entries are dropped, which removes the empty tail created by
                    // the trailing ";".
                    string[] rangeArray = kvp.Value.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                    int i = 0;
                    // Walks the addresses 23 at a time: 50 addresses give portions at i = 0, 23
                    // and 46, of 23, 23 and 4 addresses.
                    while (i < rangeArray.Length)
                    {
                        string curPortion = string.Join(";", rangeArray.Skip(i).Take(paraSize));
                        // The first portion sets the range only if the slot is still empty;
                        // otherwise it is merged by Union, so blank cells found by SpecialCells
                        // stay in the EmptyCell slot.
                        if (storage.Storage[kvp.Key].SelectedRange is null)
                            storage.Storage[kvp.Key].SelectedRange = sheet.Range[curPortion];
                        else
                            storage.Storage[kvp.Key].SelectedRange = CalculationManager.ExApp.Union(storage.Storage[kvp.Key].SelectedRange, sheet.Range[curPortion]);
                        i += paraSize;
                    }
                }
            }



            #endregion
        }

        /// <summary>
        /// Bijective base 26 with no zero digit. For 28: mod 1 gives 'B', col becomes 1; mod 0
        /// gives 'A', col becomes 0; the result is "AB". For 0 or less it returns "".
        /// </summary>
        private string GetColumnLetter(int col)
        {
            string columnLetter = "";
            while (col > 0)
            {
                // Subtracting 1 first maps 26 to 'Z' instead of carrying into a new digit: 26
                // gives mod 25, 'Z', then col 0.
                int mod = (col - 1) % 26;
                columnLetter = (char)(mod + 65) + columnLetter;
                col = (col - 1) / 26;
            }
            return columnLetter;
        }

        /// <summary>
        /// Builds a relative A1 address with no "$" signs, e.g. column 3, row 7 gives "C7", in the
        /// form that sheet.Range accepts in the display step.
        /// </summary>
        private string GetResultCellAddress(int col, int row)
        {
            string colLetter = GetColumnLetter(col);
            return new StringBuilder().Append(colLetter).Append(row.ToString()).ToString();
        }

        //Если были формулы с одинаковым индексом, то они объединятся
        private void PaintAllCells(CartographicStorage storage)
        {
            // Slots whose SelectedRange stayed null are skipped, so no call is made for groups
            // with no cells.
            foreach (var kvp in storage.Storage)
            {
                System.Drawing.Color color = kvp.Value.SelectedColor;
                if (kvp.Value.SelectedRange is not null)
                {
                    // Both calls get the same FormulaValue, which sets this pass apart from the
                    // others, and SetFC runs before LiftFC.
                    GlobalFCManager.Instance.SetFC(kvp.Value, storage.FormulaValue);
                    GlobalFCManager.Instance.LiftFC(kvp.Value, storage.FormulaValue);
                }
            }
        }

        private void RemovingPaintingCells(Excel.Range range, CartographicStorage storage)
        {
            if (range is null)
                return;
            // The range and the pass's FormulaValue pick what is removed; the colour passed is the
            // default, empty System.Drawing.Color.
            GlobalFCManager.Instance.EmergencyRemovalOfAllPainting(range, storage.FormulaValue, new System.Drawing.Color());
        }

        /// <summary>
        /// Снять самую последнюю "раскраску"
        /// </summary>
        public void RemoveLastHighlighting()
        {
            // The field is set directly to skip the setter, which would call this method again.
            _paintingFlag = false;
            // With an empty list, LastOrDefault gives a pair with a null key, so
            // RemovingPaintingCells returns at once and the Remove below finds nothing to remove.
            RemovingPaintingCells(_cartographicList.LastOrDefault().Key, _cartographicList.LastOrDefault().Value);
            // Remove deletes the first equal pair, which is the last entry unless the same pair
            // appears earlier in the list.
            _cartographicList.Remove(_cartographicList.LastOrDefault());
        }

        public void RemoveAllHighlighting()
        {
            // Removes the passes from oldest to newest, then clears the whole list at once, so the
            // loop never changes the list it is iterating.
            foreach (var cellInfo in _cartographicList)
            {
                RemovingPaintingCells(cellInfo.Key, cellInfo.Value);
            }
            _cartographicList.Clear();
        }

        public void RemoveHighlightingFromSpecificArea(Excel.Worksheet worksheet, Excel.Workbook workbook)
        {
            for (int i = 0; i < _cartographicList.Count; i++)
            {
                // If a worksheet is given, only passes on that sheet match; if it is null, passes
                // are matched by workbook.
                if (worksheet is not null ? GlobalFCManager.Instance.CompareRangeAndSheet(_cartographicList[i].Key, worksheet) : GlobalFCManager.Instance.CompareRangeAndBook(_cartographicList[i].Key, workbook))
                {
                    RemovingPaintingCells(_cartographicList[i].Key, _cartographicList[i].Value);
                    _cartographicList.RemoveAt(i);
                    // Steps back after RemoveAt so the entry that moved into slot i is checked on
                    // the next iteration.
                    i--;
                }
            }
        }
    }
}
