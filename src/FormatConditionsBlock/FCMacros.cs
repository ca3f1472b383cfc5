using System;
using BrateLin.Entities.FormatConditionsBlock;
using Excel = Microsoft.Office.Interop.Excel;


namespace BrateLin
{
    public static class MacrosLib
    {
        public static Excel.Application ExApp { get; set; }

        public static void FormatMacro()
        {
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
            Excel.Workbook workbook = ExApp.ActiveWorkbook;
            int removedLinks = 0;
            int skippedLinks = 0;

            try
            {
                // === ШАГ 0: Снять защиту со всех листов ===
                foreach (Excel.Worksheet ws in workbook.Sheets)
                {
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
                        dynamic refersTo = name.RefersTo;
                        if (refersTo != null && refersTo.Contains("["))
                        {
                            try
                            {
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
                        skippedLinks++;
                    }
                }

                // === ШАГ 3: Удалить таблицы запросов (QueryTable) ===
                if (Managers.SettingsManager.RemoveLinksQueryTableSet)
                {
                    foreach (Excel.Worksheet sheet in workbook.Sheets)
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
                        if (model != null)
                        {
                            var tables = model.ModelTables;
                            if (tables != null && tables.Count > 0)
                            {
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
                    catch (Exception ex41)
                    {
                        skippedLinks++;
                    }
                }

                System.Windows.MessageBox.Show(
                    "Удалены все внешние связи, которые удалось удалить.\n" +
                    $"Удалено: {removedLinks}, пропущено: {skippedLinks}.\n",
                    "Информация",
                    System.Windows.MessageBoxButton.OK
                );
            }
            catch (Exception exMain)
            {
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
