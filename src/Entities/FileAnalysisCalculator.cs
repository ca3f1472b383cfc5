/*
 * Builds a size and content report for an Excel workbook from two views of it: the live workbook
 * open in the Excel instance held by CalculationManager.ExApp, used for defined names and used
 * ranges, and the saved file read through the Open XML SDK and System.IO.Compression, used for
 * part sizes, styles and formulas. CalculateAllValues drives the report. It first counts, and
 * optionally unhides or deletes, names in the live workbook. It then opens the file once as a zip
 * archive and once as a spreadsheet package, and hands both to CalculateSizeStats and
 * GettingSheetsStats, which read compressed entry lengths and format them with
 * SizeToReadableKbString. CheckDependencies separately scans the formulas on every sheet of the
 * saved active workbook for references to a list of cell addresses, adds matches to a shared
 * observable collection and reports progress.
 */
using BrateLin.Forms;
using BrateLin.Managers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Office.Interop.Excel;
using Exception = System.Exception;


namespace BrateLin.Entities
{
    /// <summary>
    /// All members are static and the class keeps no fields. The members that use Interop need
    /// ExApp to have an active workbook when they are called.
    /// </summary>
    public static class FileAnalysisCalculator
    {
        /// <summary>
        /// Maps a worksheet part to its tab name by matching the part's relationship id against the
        /// r:id of the workbook's sheet entries. Returns an empty string when no entry points to
        /// the part or the entry has no name.
        /// </summary>
        private static string GetSheetNameFromWorksheet(WorkbookPart workbookPart, WorksheetPart worksheetPart)
        {
            // Получение ID листа
            string sheetId = workbookPart.GetIdOfPart(worksheetPart);

            // Получение имени листа по ID
            Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => s.Id.Value == sheetId);

            string sheetName = string.Empty;
            if (sheet != null && sheet.Name != null)
            {
                sheetName = sheet.Name;
            }

            return sheetName;
        }


        /// <summary>
        /// Получение размера листа
        /// </summary>
        public static double GetSheetTotalSize(WorksheetPart worksheetPart, ZipArchive zipArchive)
        {
            // Part URIs begin with a slash and zip entry names do not, so
            // /xl/worksheets/sheet1.xml becomes xl/worksheets/sheet1.xml. The value returned is
            // the compressed length of that entry, not the size of the unpacked XML.
            string sheetPath = worksheetPart.Uri.OriginalString.TrimStart('/');
            float sheetSize = zipArchive.GetEntry(sheetPath).CompressedLength;
            return sheetSize;
        }


        /// <summary>
        /// Получение размера и параметров листов
        /// </summary>
        public static List<SheetsStats> GettingSheetsStats(WorkbookPart workbookPart, ZipArchive zipArchive)
        {
            List<SheetsStats> sheetsStats = new();
            // Each part is matched back to its workbook sheet entry by relationship id. A part
            // with no matching entry is left out of the result.
            foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
            {
                string sheetId = workbookPart.GetIdOfPart(worksheetPart);
                Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => s.Id.Value == sheetId);

                if (sheet != null)
                {
                    // Size covers only the sheet XML. The charts and images the sheet uses are
                    // measured separately below.
                    SheetsStats sheetStats = new SheetsStats(sheet.Name, GetSheetTotalSize(worksheetPart, zipArchive));
                    sheetStats.ReadableSize = SizeToReadableKbString(sheetStats.Size);

                    // The state attribute is absent on ordinary sheets. In that case the
                    // constructor default Visible stays, and the value changes only when the file
                    // marks the sheet hidden or very hidden.
                    if (sheet.State != null)
                    {
                        sheetStats.SheetStateVisible = sheet.State;
                    }

                    // ChartsSize and PicturesSize keep the constructor's -1 when the sheet has no
                    // drawing part. SizeToReadableKbString then shows them as 0 КБ, because it
                    // turns negative input into zero.
                    if (worksheetPart.DrawingsPart != null)
                    {

                        double chartSheetSize = 0;
                        foreach (ChartPart chartPart in worksheetPart.DrawingsPart.ChartParts)
                        {
                            string path = chartPart.Uri.OriginalString.TrimStart('/');
                            chartSheetSize += zipArchive.GetEntry(path).CompressedLength;
                        }

                        sheetStats.ChartsSize = chartSheetSize;

                        // The same accumulator is reused for images. It must be zeroed here, or
                        // the chart bytes would be added into the picture total.
                        chartSheetSize = 0;
                        foreach (ImagePart imagePart in worksheetPart.DrawingsPart.ImageParts)
                        {
                            string path = imagePart.Uri.OriginalString.TrimStart('/');
                            chartSheetSize += zipArchive.GetEntry(path).CompressedLength;
                        }

                        sheetStats.PicturesSize = chartSheetSize;
                    }

                    // This step also needs the live workbook, because RowUntilTheEnd looks the
                    // sheet up by name in ExApp's active workbook.
                    sheetStats.RowCountUntilTheEndReadable = RowUntilTheEnd(worksheetPart, sheet);
                    sheetStats.PicturesSizeReadable = SizeToReadableKbString(sheetStats.PicturesSize);
                    sheetStats.ChartsSizeReadable = SizeToReadableKbString(sheetStats.ChartsSize);
                    // SheetsStats is a struct, so Add stores a copy. Every field must be set
                    // before this call, because later changes to the local would not reach the
                    // list.
                    sheetsStats.Add(sheetStats);
                }
            }

            double sheetSizeSum = 0;
            foreach (SheetsStats sheetStat in sheetsStats)
            {
                sheetSizeSum += sheetStat.Size;
            }

            sheetSizeSum /= 1024;

            // Sheets are returned largest first, ordered by the compressed size of their XML.
            return
                sheetsStats
                    .OrderByDescending(s => s.Size)
                    .ToList();
        }


        /// <summary>
        /// Формирование итогового объекта с расчетными значениями
        /// </summary>
        public static FileAnalysisReport CalculateAllValues(string filePath)
        {
            // The flags are copied from the settings once, at the start, so the report records
            // which clean-up actions this run applies. unhideAllRangesFlag takes its value from
            // HideAllNamedRanges.
            FileAnalysisReport fileAnalysisReport = new FileAnalysisReport()
            {
                unhideAllRangesFlag = SettingsManager.HideAllNamedRanges,
                forceAllStylesToNormalFlag = SettingsManager.ForceAllStyles,
                removeAllExternalRefsFlag = SettingsManager.DeleteAllRangesWithExternalRefernces
            };

            //статистка по скрытым диапазонам, ужалению нет простого способа через openXML
            var application = CalculationManager.ExApp;
            fileAnalysisReport.fileName = new FileInfo(filePath).Name;

            // Names marked for deletion are collected first and deleted after the loop, so the
            // Names collection is not changed while it is being enumerated.
            List<Microsoft.Office.Interop.Excel.Name> namesToDelete = new List<Microsoft.Office.Interop.Excel.Name>();
            foreach (Microsoft.Office.Interop.Excel.Name name in application.ActiveWorkbook.Names)
            {
                // Names containing _xlfn are left out of every count and every change below.
                if (!name.Name.Contains("_xlfn"))
                {
                    fileAnalysisReport.definedNamedRange++;
                    // A hidden name is counted as hidden before it is made visible, so
                    // hiddenNamedRanges reflects the state before this run even when the unhide
                    // flag is set.
                    if (!name.Visible)
                    {
                        fileAnalysisReport.hiddenNamedRanges++;
                        if (fileAnalysisReport.unhideAllRangesFlag)
                        {
                            name.Visible = true;
                        }
                    }

                    // RefersTo is tested against MacrosLib.ExternalReferencePattern. A match only
                    // leads to deletion when removeAllExternalRefsFlag is set, and matches are not
                    // counted anywhere.
                    if (Regex.IsMatch(name.RefersTo.ToString(), MacrosLib.ExternalReferencePattern))
                    {
                        if (fileAnalysisReport.removeAllExternalRefsFlag)
                        {
                            namesToDelete.Add(name);
                        }
                    }
                }
            }

            foreach (Microsoft.Office.Interop.Excel.Name name in namesToDelete)
            {
                name.Delete();
            }

            // The name changes above are applied to the live workbook before this block. They
            // therefore remain even when the file read below fails and null is returned.
            try
            {
                // The file's size on disk feeds both the readable total and the OtherSize figure
                // derived below.
                long totalSizeBytes = new FileInfo(filePath).Length;
                fileAnalysisReport.fileSize = SizeToReadableKbString(totalSizeBytes);

                //берется итоговый размер файла в байтах и формируется объект с хешем
                using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // One read-only stream backs both the raw zip view, which gives compressed
                    // entry lengths, and the Open XML package, which gives part structure. It is
                    // opened with FileShare.ReadWrite so the read can proceed while another
                    // process, such as Excel, keeps the file open for writing.
                    using (ZipArchive archive = new ZipArchive(sourceStream, ZipArchiveMode.Read))
                    {
                        using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(sourceStream, false))
                        {
                            WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;

                            if (workbookPart != null)
                            {
                                fileAnalysisReport.fileSizeStats = CalculateSizeStats(workbookPart, archive);
                                // OtherSize is the part of the file that FinalSize does not cover.
                                // For example, a 200 000 byte file whose FinalSize is 150 000 gets
                                // an OtherSize of 50 000.
                                fileAnalysisReport.fileSizeStats.OtherSize = totalSizeBytes - fileAnalysisReport.fileSizeStats.FinalSize;

                                fileAnalysisReport.sheetsStats = GettingSheetsStats(workbookPart, archive);
                                // Each external workbook part in the package stores a link to
                                // another workbook, so this is the number of such links.
                                fileAnalysisReport.externalLinksCount = workbookPart.ExternalWorkbookParts.Count();

                                if (workbookPart.WorkbookStylesPart != null)
                                {
                                    if (workbookPart.WorkbookStylesPart.Stylesheet != null)
                                    {
                                        var cellStyles = workbookPart.WorkbookStylesPart.Stylesheet.CellStyles;
                                        // Uses the count attribute of cellStyles when it is
                                        // present, otherwise the number of child elements, and 0
                                        // when the stylesheet has no cellStyles element.
                                        fileAnalysisReport.stylesNodeCount = (int)(cellStyles?.Count?.Value ?? (uint)(cellStyles?.ChildElements.Count ?? 0));

                                        // Groups the cellXfs entries by the cell style id (xfId)
                                        // they point to, so usedStyles is the number of distinct
                                        // cell styles that are referenced. A missing FormatId
                                        // counts as 0; for example, xfIds 0, missing and 3 give
                                        // two groups.
                                        var styTable = workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Cast<DocumentFormat.OpenXml.Spreadsheet.CellFormat>()
                                .GroupBy(x => (int)(x.FormatId?.Value ?? 0))
                                .ToList();
                                        fileAnalysisReport.usedStyles = (int)styTable.Count;

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException e)
            {
                // Only IOException is handled here. The user is told that the analysis failed, and
                // the caller receives null instead of a report.
                MessageBox.Show("Произошла ошибка при анализе файла!", "Внимание!", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return null;
            }

            return fileAnalysisReport;
        }


        /// <summary>
        /// Расчет размеров всех компонентов файла
        /// </summary>
        public static FileSizeStats CalculateSizeStats(WorkbookPart workbookPart, ZipArchive zipArchive)
        {
            // Relies on sizeDict already holding an entry for every FileSizeEnum key written
            // below. Parts missing from the package leave their entry at its starting size.
            FileSizeStats fileSizeStats = new FileSizeStats();

            //расчет размеров общих компонентов
            string workbookMetadatapath = workbookPart.Uri.OriginalString.TrimStart('/');
            // The workbook part itself is measured without a null check. The optional parts below
            // are measured only when the package contains them.
            fileSizeStats.sizeDict[FileSizeEnum.WorkbookMetadataSize].Size = zipArchive.GetEntry(workbookMetadatapath).CompressedLength;

            if (workbookPart.CalculationChainPart != null)
            {
                string calcChainPath = workbookPart.CalculationChainPart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.CalcChainSize].Size = zipArchive.GetEntry(calcChainPath).CompressedLength;
            }


            if (workbookPart.SharedStringTablePart != null)
            {
                string sharedSPath = workbookPart.SharedStringTablePart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.SharedStringsSize].Size = zipArchive.GetEntry(sharedSPath).CompressedLength;
            }


            if (workbookPart.CellMetadataPart != null)
            {
                string cellMetaPath = workbookPart.CellMetadataPart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.CellMetadataSize].Size = zipArchive.GetEntry(cellMetaPath).CompressedLength;
            }


            if (workbookPart.VbaProjectPart != null)
            {
                string vbaPath = workbookPart.VbaProjectPart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.VBASize].Size = zipArchive.GetEntry(vbaPath).CompressedLength;
            }


            if (workbookPart.WorkbookStylesPart != null)
            {
                string stylesPath = workbookPart.WorkbookStylesPart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.StylesSize].Size = zipArchive.GetEntry(stylesPath).CompressedLength;
            }


            if (workbookPart.ThemePart != null)
            {
                string themePath = workbookPart.ThemePart.Uri.OriginalString.TrimStart('/');
                fileSizeStats.sizeDict[FileSizeEnum.ThemesSize].Size = zipArchive.GetEntry(themePath).CompressedLength;
            }


            //Получение размера картинок и графиков
            foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
            {
                // Image and chart bytes are added up across all sheets with +=, so these two
                // totals cover the whole workbook, unlike the per-sheet figures in
                // GettingSheetsStats.
                if (worksheetPart.DrawingsPart != null)
                {
                    foreach (ImagePart imgPart in worksheetPart.DrawingsPart.ImageParts)
                    {
                        string imgPath = imgPart.Uri.OriginalString.TrimStart('/');
                        fileSizeStats.sizeDict[FileSizeEnum.PictureSize].Size += zipArchive.GetEntry(imgPath).CompressedLength;
                    }

                    foreach (ChartPart chartPart in worksheetPart.DrawingsPart.ChartParts)
                    {
                        string chartPath = chartPart.Uri.OriginalString.TrimStart('/');
                        fileSizeStats.sizeDict[FileSizeEnum.ChartsSize].Size += zipArchive.GetEntry(chartPath).CompressedLength;
                    }
                }
            }

            //Подготовка удобных для чтения дата-объектов
            foreach (var key in fileSizeStats.sizeDict.Keys)
            {
                // Every entry is formatted, including those left at their starting size, so each
                // one has a ReadableSize for display.
                fileSizeStats.sizeDict[key].ReadableSize = SizeToReadableKbString(fileSizeStats.sizeDict[key].Size);
            }

            return fileSizeStats;
        }


        /// <summary>
        /// Расчет количества строк до конца
        /// </summary>

        private static string RowUntilTheEnd(WorksheetPart worksheetPart, Sheet sheet)
        {
            // The cells come from the sheet XML in the saved file, while the used range below
            // comes from the live workbook in Excel. The result combines both sources.
            var cells = worksheetPart.Worksheet.Descendants<Cell>();

            Microsoft.Office.Interop.Excel.Worksheet excelSheet = null;
            // Walks the open workbook's sheets looking for one with the same name. When none
            // matches, the loop ends with excelSheet on the last sheet, or null if there are no
            // sheets, so the name check after the loop decides whether a match was found.
            foreach (var workSheet in CalculationManager.ExApp.ActiveWorkbook.Worksheets)
            {
                excelSheet = workSheet as Microsoft.Office.Interop.Excel.Worksheet;
                if (sheet.Name == excelSheet.Name)
                {
                    break;
                }
            }
            if (sheet.Name != excelSheet?.Name)
                return "-"; // листа из файла нет в открытой книге

            //наиболее быстрый способ узнать границы листе (бывает, что данные расположены не с 1 строки)
            Microsoft.Office.Interop.Excel.Range sheetRange = excelSheet.UsedRange;
            // UsedRange may start below row 1, so the last row is its first row plus its row count
            // minus one. For example, a first row of 3 and 98 rows give lastRow 100.
            int firstRow = sheetRange.Row;
            int rowsCount = sheetRange.Rows.Count;

            int lastRow = firstRow + rowsCount - 1;
            // Starting one row above the used range means a sheet with no filled cell yields the
            // whole used-range height. With the example above it starts at 2, and the result is
            // 98.
            int currentLastRow = firstRow - 1;

            // Ищем ячейки с формулой или с значением
            foreach (Cell cell in cells)
            {
                // A cell counts as filled only if it has a formula or a value and its text is not
                // empty. The highest such row wins, whatever its column.
                if (cell.CellFormula != null || cell.CellValue != null)
                {
                    if (cell.InnerText != "")
                    {
                        // The row number is read from the parent row element's index, not parsed
                        // from the cell reference.
                        int cellRow = (int)((Row)cell.Parent).RowIndex.Value;
                        currentLastRow = cellRow > currentLastRow ? cellRow : currentLastRow;
                    }
                }
            }

            // For example, lastRow 100 and a last filled row of 40 give 60 rows after the data. A
            // negative result, which occurs when filled rows in the file lie past the live used
            // range, is shown as 0 by NumberSeparatorValue.
            int rowUntilTheLast = lastRow - currentLastRow;
            return NumberSeparatorValue(rowUntilTheLast);
        }


        /// <summary>
        /// Разделение целочисленного числа на 3 куска в строке
        /// Для отображения в читаемом формате
        /// </summary>
        private static string NumberSeparatorValue(int value)
        {
            // Formats with the invariant culture and a space as group separator, so 1234567
            // becomes 1 234 567. Negative values are clamped to 0 before formatting.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSeparator = " ";

            if (value < 0)
            {
                value = 0;
                return value.ToString("N0", culture);    // "n" - для групп разрядов
            }
            else
            {
                return value.ToString("N0", culture);    // "n" - для групп разрядов
            }
        }
    


        /// <summary>
        /// Проверка зависимых ячеек в листе
        /// </summary>
        /// <param name="done">Для отображения в прогресс баре</param>
        /// <param name="total">Для отображения в прогресс баре</param>
        /// <param name="found">Для отображения в прогресс баре</param>
        public static void CheckDependencies(List<string> cellsName, string worksheetName, string workbookName, ObservableCollection<CellNode> dependCells,
            int done, int total, ref int found, CancellationToken token)
        {
            // Cancellation is checked on entry, once per sheet here and once per cell in
            // CheckDependenciesOnTheSheet. Each check throws OperationCanceledException to the
            // caller.
            token.ThrowIfCancellationRequested();

            // получаем данные из активной книги для дальнейшего анализа
            string tempExcelFilePath = CalculationManager.ExApp.ActiveWorkbook.FullName;

            // Reads the file saved at the active workbook's path rather than the live workbook, so
            // the formulas are those on disk. FileShare.ReadWrite lets the read proceed while the
            // file is held open.
            using (FileStream excelPackage = new FileStream(tempExcelFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(excelPackage, false))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;

                    foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts) // для каждого листа в файле
                    {
                        token.ThrowIfCancellationRequested();

                        string dependenceWorksheetName = GetSheetNameFromWorksheet(workbookPart, worksheetPart);

                        string checkingPatterns;
                        // Formulas on the source sheet refer to its cells without a sheet prefix,
                        // so an empty pattern is used there. On every other sheet, the source
                        // sheet's name, quoted when needed, must come before the address.
                        if (worksheetName == dependenceWorksheetName)   //если это поиск на том же листе
                        {
                            checkingPatterns = GetCheckingPatterns(worksheetName, true);
                        }
                        else
                        {
                            checkingPatterns = GetCheckingPatterns(worksheetName, false);
                        }

                        // found is passed by ref so the running total of matches carries across
                        // sheets and into every progress update.
                        CheckDependenciesOnTheSheet(cellsName, worksheetName, dependenceWorksheetName, workbookName, worksheetPart,
                            dependCells, checkingPatterns, done, total, token, ref found);
                    }
                }
            }
        }


        /// <summary>
        /// Проверка зависимых ячеек на выбранном листе
        /// </summary>
        /// <param name="cellsName"></param>
        /// <param name="worksheetName"></param>
        /// <param name="dependenceWorksheetName"></param>
        /// <param name="worksheetPart"></param>
        /// <param name="dependCells"></param>
        /// <param name="checkingPattern"></param>
        /// <param name="done">Для отображения в прогресс баре</param>
        /// <param name="total">Для отображения в прогресс баре</param>
        /// <param name="token"></param>
        private static void CheckDependenciesOnTheSheet(List<string> cellsName, string worksheetName, string dependenceWorksheetName, string workbookName,
            WorksheetPart worksheetPart, ObservableCollection<CellNode> dependCells, string checkingPattern,
            int done, int total,
            CancellationToken token, ref int found)
        {

            DocumentFormat.OpenXml.Spreadsheet.Worksheet worksheet = worksheetPart.Worksheet;
            // Maps a shared formula index to the formula text of the cell that matched. It is
            // rebuilt for each sheet, because shared indexes only have meaning within one sheet.
            Dictionary<uint, string> sharedFormulas = new Dictionary<uint, string>();

            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string rowDependenceWorksheetName = dependenceWorksheetName;
            foreach (Row row in sheetData.Elements<Row>())
            {
                foreach (Cell cell in row.Elements<Cell>())
                {
                    token.ThrowIfCancellationRequested();
                    if (cell.CellFormula != null)
                    {
                        //$s - абсолютные
                        string cellFormula = cell.CellFormula.InnerText.Replace("$", "");
                        string cellReference = cell.CellReference;

                        // Apostrophes are doubled, as in a quoted sheet reference, before the name
                        // goes into Location. The plain name is still used for matching and
                        // comparisons.
                        string wideRangeDependenceWorksheetName = dependenceWorksheetName.Replace("'", "''");

                        foreach (string cellName in cellsName)
                        {
                            bool flag = false;
                            // Both sides drop $, so A1, $A1 and $A$1 all compare as the same
                            // address.
                            string cellNameWithOutAbsolute = cellName.Replace("$", "");

                            // When a cell that carries a shared index matches directly or through
                            // a range, its index is recorded. Later cells using the same shared
                            // formula are then treated as dependents too, even though their
                            // formula element holds no text.
                            if (CheckCellAddressInFormula(cellFormula, cellNameWithOutAbsolute, dependenceWorksheetName, checkingPattern))
                            {
                                flag = true;
                                if (cellFormula != "" && cell.CellFormula.SharedIndex != null)
                                {
                                    sharedFormulas[cell.CellFormula.SharedIndex] = cellFormula;
                                }

                            }
                            else if (cell.InnerText != "" && cell.CellFormula.SharedIndex != null)
                            {
                                // Only indexes recorded earlier in this sheet's row and cell order
                                // are found. A cell is therefore flagged this way only when a
                                // matching cell with the same index came before it.
                                sharedFormulas.TryGetValue(cell.CellFormula.SharedIndex.Value, out string sharedFormula);

                                if (sharedFormula != null)
                                {
                                    flag = true;
                                }
                            }

                            if (flag)
                            {
                                // Dependents on another sheet are named by the text of their full
                                // Location. On the source sheet, the name is just the cell
                                // address.
                                if (worksheetName != dependenceWorksheetName)
                                {
                                    Location cellLoc = new Location(workbookName, wideRangeDependenceWorksheetName, cellReference);
                                    CellNode cell_node = new CellNode
                                    {
                                        Location = cellLoc,

                                        Depth = 1
                                    };

                                    cell_node.Name = cell_node.Location.ToString();

                                    dependCells.Add(cell_node);
                                    found++;
                                    ProgressReporter.Update(done, total, found);
                                    break; // ячейка добавляется один раз, на какой бы из адресов она ни ссылалась
                                }
                                else if (cellReference != cellName)
                                {
                                    // On the source sheet a cell is skipped when its reference
                                    // equals the searched name as given, so a cell is not listed
                                    // as depending on itself.
                                    string cellReferenceWithOutAbsolute = cellReference.Replace("$", "");

                                    CellNode cell_node = new CellNode
                                    {
                                        Name = cellReferenceWithOutAbsolute,
                                        Location = new Location(workbookName, wideRangeDependenceWorksheetName, cellReferenceWithOutAbsolute),
                                        Depth = 1
                                    };

                                    dependCells.Add(cell_node); 
                                    found++;
                                    ProgressReporter.Update(done, total, found);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Формирование префикса для области поиска в формулах
        /// </summary>
        private static string GetCheckingPatterns(in string worksheetName, bool currentSheetFlag)
        {
            // For example, Data gives Data! and Sheet 1 gives 'Sheet 1'!. Q1's gives 'Q1''s'!, and
            // 1st gives '1st'!, because a bare name must start with a letter or underscore.
            if (!currentSheetFlag)
            {
                // имя листа с пробелами и знаками формула берёт в кавычки
                return Regex.IsMatch(worksheetName, @"^[\p{L}_][\w.]*$") ? worksheetName + "!" : "'" + worksheetName.Replace("'", "''") + "'!";
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Перевод названия столбца в его индекс
        /// </summary>
        /// <param name="columnName"></param>
        public static int ColumnNameToIndex(string columnName)
        {
            // Reads the name as base 26 with no zero digit: for each letter the total is
            // multiplied by 26 and the letter's position (A=1 to Z=26) is added, so AB gives
            // 1*26+2 = 28. Any character outside A–Z after upper-casing throws ArgumentException,
            // and an empty name gives 0.
            int index = 0;
            string upperCaseColumnName = columnName.ToUpper();
            for (int i = 0; i < upperCaseColumnName.Length; i++)
            {
                char letter = upperCaseColumnName[i];
                if (letter < 'A' || letter > 'Z')
                {
                    throw new ArgumentException($"Недопустимый символ в названии столбца: {letter}");
                }
                index = index * 26 + (letter - 'A' + 1);
            }

            return index;
        }


        /// <summary>
        /// Проверка вхождения название ячейки в формулу
        /// С учетом диапазонов
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="cellAddress"></param>
        /// <param name="worksheetName"></param>
        /// <param name="checkingPattern"></param>
        private static bool CheckCellAddressInFormula(string formula, string cellAddress, string worksheetName, string checkingPattern)
        {
            //провероям вхождения ячейки в текст полностью
            string checkingPatternWithAddress = checkingPattern + cellAddress;
            // The lookbehind rejects a preceding letter, digit, underscore, !, . or apostrophe,
            // and the lookahead rejects a following digit. With an empty pattern, A1 matches in
            // =A1+1 and in =A1:B5, but not in =BA1, =A10 or =Sheet2!A1.
            if (Regex.IsMatch(formula, @"(?<![\w!.'])" + Regex.Escape(checkingPatternWithAddress) + @"(?!\d)"))
            {
                return true;
            }

            //проверка через диапазоны (не полное вхождение в строку)
            //проверка вхождения имени ячейки в формулу непосредственно, а не в диапазон
            Match match = Regex.Match(cellAddress, @"([A-Z]+)([0-9]+)");

            // An address with no letters-then-digits part, such as A:A, cannot be located inside a
            // range, so it returns false here.
            if (!match.Success)
            {
                return false;
            }

            int columnIndex = ColumnNameToIndex(match.Groups[1].Value);
            int rowNumber = int.Parse(match.Groups[2].Value);

            //шаблон поиска диапазонов в формуле
            string rangePattern = @"(?<![\w!.'])" + Regex.Escape(checkingPattern) + @"([A-Z]+)([0-9]+):([A-Z]+)([0-9]+)";

            // A range must carry the same prefix before its first endpoint. For example, with the
            // pattern Data!, the formula =SUM(Data!B2:D10) is found, and C5 falls inside it
            // because column 3 lies between 2 and 4 and row 5 lies between 2 and 10.
            MatchCollection ranges = Regex.Matches(formula, rangePattern);

            //смотрим, попадает ли данный диапазон в данную ячейку
            foreach (Match range in ranges)
            {
                int startColumnIndex = ColumnNameToIndex(range.Groups[1].Value);
                int startRowNumber = int.Parse(range.Groups[2].Value);
                int endColumnIndex = ColumnNameToIndex(range.Groups[3].Value);
                int endRowNumber = int.Parse(range.Groups[4].Value);
                
                // Start and end are compared as written, and both bounds are inclusive.
                if (rowNumber >= startRowNumber && rowNumber <= endRowNumber &&
                    columnIndex >= startColumnIndex && columnIndex <= endColumnIndex)
                {
                    return true;
                }
            }
            
            return false;
        }


        /// <summary>
        /// Переводит размер в КБ и применяет округление для корректного отображения в GUI и экселе
        /// </summary>
        public static string SizeToReadableKbString(double sizeInBytes)
        {
            // Divides by 1024 and rounds to two places, printing a space as group separator and a
            // dot as decimal point. For example, 1536 gives 1.50 КБ and 1234567 gives 1 205.63 КБ.
            // Negative input, such as the -1 defaults in SheetsStats, gives 0 КБ.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSeparator = " ";

            double sizeKB = 0;

            if (sizeInBytes < 0)
            {
                return sizeKB.ToString("N0", culture) + " КБ";    // "n" - для групп разрядов
            }
            else
            {
                sizeKB = Math.Round(sizeInBytes / 1024, 2);
                return sizeKB.ToString("N2", culture) + " КБ";    // "n" - для групп разрядов
            }
            
        }
    }

    /// <summary>
    /// Класс хранения статистического отчета по файлу
    /// </summary>
    public class FileAnalysisReport
    {
        public string fileName = String.Empty;
        
        //проверки
        public int stylesNodeCount;
        /// <summary>
        /// Counts of names in the live workbook, excluding those containing _xlfn.
        /// hiddenNamedRanges is taken before any unhiding.
        /// </summary>
        public int definedNamedRange;
        public int hiddenNamedRanges;
        /// <summary>
        /// Number of distinct cell style ids referenced by the cell formats, as opposed to
        /// stylesNodeCount, which is the declared size of the cellStyles list.
        /// </summary>
        public int usedStyles;
        /// <summary>
        /// Number of external workbook parts found in the package.
        /// </summary>
        public int externalLinksCount;

        //хеш размеров по компонентам файла
        public List<SheetsStats> sheetsStats = new();
        /// <summary>
        /// This is the default text until CalculateAllValues replaces it with a КБ string from
        /// SizeToReadableKbString.
        /// </summary>
        public string fileSize = "-";
        public FileSizeStats fileSizeStats = new ();
        
        /// <summary>
        /// Copies of the settings at analysis time. CalculateAllValues acts on the first and the
        /// third.
        /// </summary>
        public bool unhideAllRangesFlag = false;
        public bool forceAllStylesToNormalFlag = false;
        public bool removeAllExternalRefsFlag= false;
    }

    /// <summary>
    /// Класс хранения общей информации по листу
    /// </summary>
    public struct SheetsStats
    {
        public string Name;
        /// <summary>
        /// Compressed size in bytes of the sheet's XML entry.
        /// </summary>
        public double Size;
        /// <summary>
        /// Stays -1 when the sheet has no drawing part; otherwise it holds the summed compressed
        /// bytes of the sheet's charts or images.
        /// </summary>
        public double ChartsSize;
        public double PicturesSize;
        public SheetStateValues SheetStateVisible;
        public string ReadableSize;
        public string ChartsSizeReadable;
        public string PicturesSizeReadable;
        /// <summary>
        /// Rows between the last filled row and the end of the used range, or - when the sheet is
        /// not found in the open workbook.
        /// </summary>
        public string RowCountUntilTheEndReadable;

        /// <summary>
        /// Text fields default to -, the state to Visible, and the drawing sizes to -1, which they
        /// keep when GettingSheetsStats finds no drawing part.
        /// </summary>
        public SheetsStats(string SheetName = "-", double SheetSize = 0)
        {
            this.Name = SheetName;
            this.Size = SheetSize;
            this.ChartsSize = -1;
            this.PicturesSize = -1;
            this.SheetStateVisible = SheetStateValues.Visible;
            this.ReadableSize = "-";
            this.ChartsSizeReadable = "-";
            this.PicturesSizeReadable = "-";
            this.RowCountUntilTheEndReadable = "-";
        }
    }

    
}
