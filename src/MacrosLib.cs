/*
 * Runs the add-in's Excel macros through the shared ExApp application object, which must be
 * assigned before any method here is called. Most methods read the current selection or active
 * workbook through ExApp and act on it with Excel interop. They also read settings from
 * SettingsManager and pass work to singleton managers for insertion, filling, axes and
 * highlighting. Pasting runs with user input switched off inside try/finally, and filling runs
 * inside an ExcelState scope. External link removal goes through the workbook in stages, counting
 * each removed and skipped item, and reports both totals in a message box.
 */
using System;
using BrateLin.Entities.FormatConditionsBlock;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Fill;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Insertion;
using BrateLin.Managers;
using BrateLin.Support;
using Excel = Microsoft.Office.Interop.Excel;


namespace BrateLin
{
    public static class MacrosLib
    {
        /// <summary>
        /// Shared Excel application used by every macro. No method checks it for null, so it must
        /// be set before the first call.
        /// </summary>
        public static Excel.Application ExApp { get; set; }

        /// <summary>
        /// Ссылка на другую книгу: [Книга]Лист! (Таблица1[Столбец] - ссылка на таблицу этой книги)
        /// </summary>
        public const string ExternalReferencePattern = @"\[[^\[\]]+\][^\[\]]*!";

        /// <summary>
        /// Задаёт выделенным ячейкам числовой формат из настроек макроса
        /// </summary>
        public static void FormatMacro()
        {
            // The type test means a selection that is not a range (a shape or a chart, for
            // example) leaves the macro doing nothing.
            if (ExApp.Selection is Excel.Range selection)
            {
                ExcelCellFormatConverter.Instance.ReInit(); // формат из текущих настроек: после сброса или загрузки конфигурации
                selection.NumberFormat = ExcelCellFormatConverter.Instance.NumberFormat;
            }
        }

        /// <summary>
        /// Вставляет скопированное в выделение по настройкам вставки. Форматы "формулы/значения и числовые форматы"
        /// не работают через взаимодействие .NET: их вставляем в два шага
        /// </summary>
        public static void PasteErrorHandling(dynamic sheet, dynamic activeCell)
        {
            // Blocks user input while Excel pastes. The finally block turns input back on even if
            // a paste throws.
            ExApp.Interactive = false;
            try
            {
                // Only the two combined "contents plus number formats" types go through the
                // two-step path. Every other setting is handled by InsertionManager.
                switch (SettingsManager.InsertionFormatSet)
                {
                    case Excel.XlPasteType.xlPasteFormulasAndNumberFormats:
                        PasteInTwoSteps(Excel.XlPasteType.xlPasteFormulas);
                        break;
                    case Excel.XlPasteType.xlPasteValuesAndNumberFormats:
                        PasteInTwoSteps(Excel.XlPasteType.xlPasteValues);
                        break;
                    default:
                        InsertionManager.Instance.ApplyInsertion();
                        break;
                }
            }
            finally
            {
                ExApp.Interactive = true;
            }
        }

        /// <summary>
        /// Pastes the chosen contents with the configured operation, then pastes formats in a
        /// second pass with no operation. Both passes use the same skip-blanks and transpose
        /// settings, so the formats land on the same cells as the contents.
        /// </summary>
        private static void PasteInTwoSteps(Excel.XlPasteType contents)
        {
            // Returns quietly when the selection is not a range, so neither pass runs.
            if (!(ExApp.Selection is Excel.Range selection))
                return;
            selection.PasteSpecial(contents, InsertionManager.Instance.GetOperation(), SettingsManager.SkipEmptyCells, SettingsManager.Transposition);
            selection.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, SettingsManager.SkipEmptyCells, SettingsManager.Transposition);
        }

        /// <summary>
        /// Связывает каждую пустую ячейку выделения с ячейкой слева (выделена одна строка) или сверху,
        /// помечает заполненные ячейки. Возвращает заполненный диапазон или null
        /// </summary>
        public static dynamic EqualCellContent(dynamic sheet, dynamic activeCell)
        {
            Excel.Range selection = ExApp.Selection as Excel.Range;
            if (selection == null)
                return null;

            // A single-row selection links each cell to the cell on its left. Any taller selection
            // links to the cell above. For example, B2:E2 gets "=RC[-1]", while B2:B5 gets
            // "=R[-1]C".
            bool linkLeft = selection.Rows.Count == 1;
            Excel.Range filled = null;
            using (new ExcelState(ExApp, ExcelStateFlags.ScreenUpdating))
            {
                foreach (Excel.Range cell in selection.Cells)
                {
                    // Skips cells that already hold a constant or formula, since Formula is ""
                    // only for an empty cell. It also skips cells in column 1 or row 1, which have
                    // no neighbour to link to.
                    if ((string)cell.Formula != "" || (linkLeft ? cell.Column == 1 : cell.Row == 1))
                        continue;
                    // The references are relative, so empty cells form a chain. For example, in
                    // B2:E2 with only B2 filled, C2 points to B2, D2 to C2 and E2 to D2, so all
                    // three show B2's value.
                    cell.FormulaR1C1 = linkLeft ? "=RC[-1]" : "=R[-1]C";
                    // Union builds up a range that may be non-contiguous and holds only the cells
                    // written in this call.
                    filled = filled == null ? cell : ExApp.Union(filled, cell);
                }
            }
            // FillMacroManager receives the range only when at least one cell was filled. A null
            // result means no cell changed.
            if (filled != null)
            {
                FillMacroManager.Instance.AddFilling(filled);
            }
            return filled;
        }

        /// <summary>
        /// Включает/отключает оси на листе
        /// </summary>
        public static void FormatAxis(dynamic sheet)
        {
            AxisMacro();
        }

        /// <summary>
        /// Книги, на которые ссылается книга листа
        /// </summary>
        public static System.Collections.Generic.List<string> FindExternalLinks(dynamic sheet)
        {
            // The sheet's Parent is its workbook, converted from the dynamic value.
            Excel.Workbook workbook = sheet.Parent;
            // Excel returns no value when the workbook has no links, which is why the result is
            // checked for null before it is cast to an array.
            object linkSources = workbook.LinkSources(Excel.XlLink.xlExcelLinks);
            var links = new System.Collections.Generic.List<string>();
            if (linkSources != null)
            {
                foreach (string source in (Array)linkSources)
                    links.Add(source);
            }
            return links;
        }

        public static void PasteMacro()
        {
        }

        public static void FillMacro()
        {
        }

        /// <summary>
        /// Включает/отключает режим осей, подписываясь на события Excel или отписываясь от них
        /// </summary>
        public static void AxisMacro()
        {
            // Toggles axes mode. The flag is changed only after the subscribe or unsubscribe call
            // returns, so if that call throws, the flag keeps its old value.
            if (Entities.FormatConditionsBlock.MacrosSection.Axes.ChiefAxesFCMacros.Instance.AxesFlag)
            {
                ExcelInterceptor.Instance.UnsubscribeFromDynamicExcelEvents();
                Entities.FormatConditionsBlock.MacrosSection.Axes.ChiefAxesFCMacros.Instance.AxesFlag = false;
            }
            else
            {
                ExcelInterceptor.Instance.SubscribeToDynamicExcelEvents();
                Entities.FormatConditionsBlock.MacrosSection.Axes.ChiefAxesFCMacros.Instance.AxesFlag = true;
            }
        }

        /// <summary>
        /// Удаляет внешние связи из книги Excel
        /// </summary>
        public static void RemoveExternalLinksMacro()
        {
            // If no workbook is active, this is null and the first use inside the try block
            // throws. The outer handler then shows the error box.
            Excel.Workbook workbook = ExApp.ActiveWorkbook;
            int removedLinks = 0;
            int skippedLinks = 0;

            try
            {
                // === ШАГ 0: Снять защиту со всех листов ===
                foreach (Excel.Worksheet ws in workbook.Worksheets)
                {
                    // Unprotect is called without a password. Any failure is ignored, so protected
                    // sheets are left as they are and the removal continues.
                    try { ((Excel._Worksheet)ws).Unprotect(); } catch { }
                }

                // === ШАГ 1: Удалить стандартные LINK-формулы (xlExcelLinks) ===
                object linkSources = workbook.LinkSources(Excel.XlLink.xlExcelLinks);
                if (linkSources != null)
                {
                    foreach (string source in (Array)linkSources)
                    {
                        try
                        {
                            // Breaking a link replaces the formulas that use that source with
                            // their values. Each source that breaks counts once, however many
                            // cells referred to it.
                            workbook.BreakLink(source, Excel.XlLinkType.xlLinkTypeExcelLinks);
                            removedLinks++;
                        }
                        catch (Exception ex2)
                        {
                            skippedLinks++;
                        }
                    }
                }

                // === ШАГ 2: Удалить именованные ссылки, указывающие на внешние книги ===
                Excel.Names names = workbook.Names;
                foreach (Excel.Name name in names)
                {
                    try
                    {
                        // RefersTo holds the name's formula text, for example
                        // "=[Book.xlsx]Sheet1!$A$1", which is tested against the external
                        // reference pattern.
                        dynamic refersTo = name.RefersTo;
                        if (refersTo != null && System.Text.RegularExpressions.Regex.IsMatch(refersTo, ExternalReferencePattern))
                        {
                            try
                            {
                                // The name is pointed at #REF! first and counted as removed, and
                                // only then deleted. If the delete fails, the name stays with a
                                // #REF! target but still counts as removed.
                                name.RefersTo = "=#REF!";
                                removedLinks++;
                                try { name.Delete(); } catch { }
                            }
                            catch (Exception ex)
                            {
                                skippedLinks++;
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Catches failures in reading RefersTo or matching it, counting the name
                        // as skipped.
                        skippedLinks++;
                    }
                }

                // === ШАГ 3: Удалить таблицы запросов (QueryTable) ===
                if (Managers.SettingsManager.RemoveLinksQueryTableSet)
                {
                    // Runs only when the query-table setting is on. Each deleted QueryTable counts
                    // once, and each failure counts as skipped.
                    foreach (Excel.Worksheet sheet in workbook.Worksheets)
                    {
                        foreach (Excel.QueryTable qt in sheet.QueryTables)
                        {
                            try
                            {
                                qt.Delete();
                                removedLinks++;
                            }
                            catch (Exception ex)
                            {
                                skippedLinks++;
                            }
                        }
                    }
                }
                // === ШАГ 4: Удалять связи Power Query (Data Model / Модель данных Excel) ===
                if (Managers.SettingsManager.RemoveLinksPowerQuerySet)
                {
                    try
                    {
                        // Получаем модель данных, если она существует
                        var model = workbook.Model; // Workbook.Model — свойство Data Model в новых версиях Excel
                        // Excel returns no model here when the workbook has none, so this stage
                        // adds nothing in that case.
                        if (model != null)
                        {
                            var tables = model.ModelTables;
                            if (tables != null && tables.Count > 0)
                            {
                                // Goes from the last index to the first because the collection is
                                // 1-based and deleting shrinks it. With three tables it deletes
                                // items 3, 2 and 1, so no index moves before it is used.
                                for (int i = tables.Count; i >= 1; i--)
                                {
                                    try
                                    {
                                        string tableName = tables.Item(i).Name;
                                        tables.Item(i).Delete();
                                        removedLinks++;
                                    }
                                    catch (Exception exTable)
                                    {
                                        skippedLinks++;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exModel)
                    {
                        // A failure in reaching the model at all counts as one skipped item,
                        // whatever the number of tables.
                        skippedLinks++;
                    }
                }

                // The summary is shown even when both counts are zero.
                System.Windows.MessageBox.Show(
                    "Удалены все внешние связи, которые удалось удалить.\n" +
                    $"Удалено: {removedLinks}, пропущено: {skippedLinks}.\n",
                    "Информация",
                    System.Windows.MessageBoxButton.OK
                );
            }
            catch (Exception exMain)
            {
                // Reached when a failure escapes the inner handlers, for example when no workbook
                // is active. The counts gathered so far are not shown.
                System.Windows.MessageBox.Show(
            $"Произошла ошибка при удалении связей.\n",
            "Ошибка",
            System.Windows.MessageBoxButton.OK
        );
            }
        }

        /// <summary>
        /// Запускает процесс выделения ячеек
        /// </summary>
        public static void HighlightingCells()
        {
            // Делегирование вызова
            Entities.FormatConditionsBlock.MacrosSection.CartographicPainting.CartographicFCPainting.Instance.StartProcessing();
        }

        /// <summary>
        /// Удаляет последнее выделение
        /// </summary>
        public static void RemoveLastHighlighting()
        {
            // Делегирование вызова
            Entities.FormatConditionsBlock.MacrosSection.CartographicPainting.CartographicFCPainting.Instance.RemoveLastHighlighting();
        }

        /// <summary>
        /// Удаляет все выделения
        /// </summary>
        public static void RemoveAllHighlighting()
        {
            // Делегирование вызова
            Entities.FormatConditionsBlock.MacrosSection.CartographicPainting.CartographicFCPainting.Instance.RemoveAllHighlighting();
        }
    }
}
