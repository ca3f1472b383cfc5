using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using BrateLin.Entities;
using BrateLin.Forms;
using BrateLin.Managers;
using BrateLin.Services;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Application = Microsoft.Office.Interop.Excel.Application;


namespace BrateLin
{
    public static partial class ExcelCommands
    {
        // Для формы "Загрузкаб пожалуйста, ожидайте"
        private static ProgressForm progressForm;
        private static Thread progressThread;
        /// <summary>
        /// Разрабатывается
        /// </summary>
        public static void InBuildMessage(IRibbonControl control)
        {
            MessageBox.Show("Раздел находится в разработке\n" + $"Control: {control.Id}", "Предупреждение",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        [ExcelCommand]
        public static async void CallShortCutCreateInfluence()
        {
            string _oldRTBFormula = "";
            FormulaNode rtb = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(Settings._oldRTBText))
                {
                    _oldRTBFormula = Settings._oldRTBText;
                }

                dynamic activeCell = ((Application)ExcelDnaUtil.Application).ActiveCell;
                if (activeCell == null)
                {
                    HighlightServices.ShowInfoForm("Нет активной ячейки");
                    return;
                }
                if (!IsSpecialCase(activeCell))
                {
                    string formula = activeCell.Formula;
                    if (!string.IsNullOrWhiteSpace(formula))
                    {
                        if (formula.StartsWith("="))
                        {
                            Settings._oldRTBText = formula;
                        }
                        else
                        {
                            HighlightServices.ShowInfoForm("Ячейка не содержит формулы");
                            return;
                        }
                    }
                    else
                    {
                        HighlightServices.ShowInfoForm("Ячейка не содержит формулы");
                        return;
                    }
                }
                else
                {
                    Settings._oldRTBText = activeCell.Formula;
                }
                activeCell.Value = Settings._oldRTBText;
                var (root, formulaText) = await BuildInfluenceTree((Application)ExcelDnaUtil.Application, (Range)activeCell);
                ShowInfluenceForm((Application)ExcelDnaUtil.Application, root, formulaText);
            }
            catch (Exception ex)
            {
                HighlightServices.ShowInfoForm("Ошибка если данные не в правильном формате.");
            }
        }

        public static async void UpdateInfluenceTree(ExcelController excelController, Location rootCellLocation, string primalParent)
        {
            string _oldRTBFormula = "";
            string newFormula = "";
            try
            {
                dynamic dynamicActiveCell = excelController.Excel.ActiveCell;
                if (dynamicActiveCell != null)
                {
                    newFormula = dynamicActiveCell.Formula;
                    if (string.IsNullOrWhiteSpace(newFormula) || !newFormula.StartsWith("="))
                    {
                        HighlightServices.ShowInfoForm("Ячейка не содержит формулы");
                        return;
                    }
                }
                else
                {
                    HighlightServices.ShowInfoForm("Нет активной ячейки");
                    return;
                }
                InfluenceFormulaForm existingForm = FormManager.GetOpenedInfluenceForm(((Application)ExcelDnaUtil.Application).ActiveWorkbook.Name, rootCellLocation, primalParent);
                if (existingForm != null)
                {
                    _oldRTBFormula = existingForm.GetFormula();
                    FormulaNode rtb = JsonHelper.StringToNode(FormulaParser.StringToJsonNotation(_oldRTBFormula));

                    await Task.Yield();//https://github.com/ExcelDna/ExcelDna/issues/557

                    if (existingForm.InvokeRequired)
                    {
                        existingForm.BeginInvoke((System.Action)(() => existingForm.UpdateInfluenceTree()));
                    }
                    else
                    {
                        existingForm.UpdateInfluenceTree();
                    }
                }
                else
                {
                    HighlightServices.ShowInfoForm("Нечего обновлять либо форма закрыта");
                }
            }
            catch (Exception ex)
            {
                HighlightServices.ShowInfoForm(ex.Message);
            }
        }

        public static async void UpdateInfluenceFormulaTree(ExcelController excelController, Location rootCellLocation, string _oldRTBFormula, string newFormula, string primalParent)
        {
            try
            {
                InfluenceFormulaForm? existingForm = FormManager.GetOpenedInfluenceForm(((Application)ExcelDnaUtil.Application).ActiveWorkbook.Name, rootCellLocation, primalParent);
                if (existingForm != null)
                {
                    string oldFormulaRTB = existingForm.GetFormula();
                    if (string.IsNullOrWhiteSpace(oldFormulaRTB))
                    {
                        await Task.Yield();//https://github.com/ExcelDna/ExcelDna/issues/557
                        HighlightServices.ShowInfoForm("Нечего обновлять");
                    }
                    else
                    {
                        if (existingForm.InvokeRequired)
                        {
                            existingForm.BeginInvoke((System.Action)(() => existingForm.UpdateInfluenceFormulaTree()));
                        }
                        else
                        {
                            existingForm.UpdateInfluenceFormulaTree();
                        }
                    }
                }
                else
                {
                    HighlightServices.ShowInfoForm("Нечего обновлять либо форма закрыта");
                }
            }
            catch (Exception ex)
            {
                HighlightServices.ShowInfoForm(ex.Message);
            }
        }


        [ExcelCommand]
        public static async void CallShortCutCreateDepend()
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            dynamic activeCell = excelApp.ActiveCell;

            if (activeCell == null)
            {
                HighlightServices.ShowInfoForm("Нет активной ячейки");
                return;
            }

            var cts = new CancellationTokenSource();
            ExcelController excelController = new ExcelController(excelApp);
            var searchTask = Task.Run(() => excelController.SearchDependCells(cts.Token));
            _ = ShowProgressFormAsync(cts, searchTask);
            try
            {
                var rootCell = await searchTask;

                bool finalStopped = cts.Token.IsCancellationRequested;

                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    try
                    {
                        if (activeCell != null && activeCell.Worksheet.Application.Visible)
                        {
                            activeCell.Worksheet.Activate();
                            activeCell.Select();
                        }
                        if (rootCell != null && finalStopped || rootCell != null && !cts.IsCancellationRequested)
                        {
                            CloseProgressForm();
                            if (rootCell != null)
                            {
                                DependenceFormulaForm dependenceFormulaForm = new DependenceFormulaForm(excelApp, rootCell.Location, rootCell);
                                dependenceFormulaForm.Show();
                            }
                        }
                        else
                        {
                            // Закрытие формы ожидания(ProgressForm)
                            // Завершаем фоновый поток с формой ожидания и закрываем форму
                            CloseProgressForm();
                        }
                    }
                    catch (Exception ex)
                    {
                        CloseProgressForm();
                        HighlightServices.ShowInfoForm(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                CloseProgressForm();
                excelApp.Interactive = true;

                // При открытом диалоговом окне нет доступа к другим окнам
                // Excel, поэтому закрываем открытое диалоговое окно перед концом работы.
                // Отправляем в буфер сообщения Excel, заставляя закрыть окно
                SearchpPopupForm searchpPopupForm = new SearchpPopupForm(excelApp, false, "dependent_1");
                searchpPopupForm.RunModelessForm();
                searchpPopupForm.Close();
            }
            finally { cts.Dispose(); }
        }

        public static async void UpdateDependTree(ExcelController excelController, Location rootCellLocation)
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            dynamic activeCell = excelApp.ActiveCell;

            if (activeCell == null)
            {
                HighlightServices.ShowInfoForm("Нет активной ячейки");
                return;
            }

            var cts = new CancellationTokenSource();
            var searchTask = Task.Run(() => excelController.SearchDependCells(cts.Token));
            _ = ShowProgressFormAsync(cts, searchTask);
            try
            {
                var rootCell = await searchTask;

                bool finalStopped = cts.Token.IsCancellationRequested;

                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    try
                    {
                        if (rootCell != null && finalStopped || rootCell != null && !cts.IsCancellationRequested)
                        {
                            CloseProgressForm();
                            if (rootCell != null)
                            {
                                string? workbookName = excelApp.ActiveWorkbook.Name;

                                DependenceFormulaForm? existingForm = FormManager.GetOpenedDependForm(workbookName, rootCell.Location);
                                if (existingForm != null)
                                {
                                    if (existingForm.InvokeRequired)
                                    {
                                        existingForm.BeginInvoke((System.Action)(() =>
                                        {
                                            existingForm.Activate();
                                        }));
                                        existingForm.BeginInvoke((System.Action)(() =>
                                        {
                                            existingForm.SetNewRootTree(rootCell);
                                        }));
                                    }
                                    else
                                    {
                                        existingForm.Activate();
                                        existingForm.SetNewRootTree(rootCell);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Ошибка обновления дерева зависимых.");
                                }
                            }
                        }
                        else
                        {
                            // Закрытие формы ожидания(ProgressForm)
                            // Завершаем фоновый поток с формой ожидания и закрываем форму
                            CloseProgressForm();
                        }
                        ((Range)activeCell).Activate();
                    }
                    catch (Exception ex)
                    {
                        HighlightServices.ShowInfoForm(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                CloseProgressForm();
                HighlightServices.ShowInfoForm(ex.Message);
            }
            finally { cts.Dispose(); }
        }





        /// <summary>
        /// Отобразить ProgressForm либо сразу либо только если
        /// время выполнения операции провысит заданный порог.
        /// </summary>
        /// <param name="cts">Токен отмены задачи.</param>
        /// <param name="mainTask">Выполняемая задача.</param>
        /// <remarks>Задача должна сама прерваться по cts.Token.IsCancellationRequested</remarks>
        public static async Task ShowProgressFormAsync(CancellationTokenSource cts, Task mainTask)
        {
            if (mainTask == null)
            {
                ExcelAsyncUtil.QueueAsMacro(() => ShowProgressFormInternal(cts));
                return;
            }

            // Запускаем задержку параллельно
            var delayTask = Task.Delay(ProgressFormDelayMs, cts.Token);

            // Ждём, что завершится первым: работа или "истечение таймера"
            var completed = await Task.WhenAny(delayTask, mainTask);

            // Если основная задача завершилась — слот закрываем без показа формы
            if (completed == mainTask)
            {
                return;
            }

            if (completed == delayTask)
            {
                // Время вышло - показываем форму
                if (!cts.Token.IsCancellationRequested)
                {
                    ExcelAsyncUtil.QueueAsMacro(() => ShowProgressFormInternal(cts));
                }
            }
        }

        public static void CloseProgressForm()
        {
            var form = progressForm;
            if (form == null) return;

            try
            {
                if (!form.IsDisposed && form.IsHandleCreated)
                {
                    if (form.InvokeRequired)
                    {
                        form.BeginInvoke((System.Action)(() => SafeClose(form)));
                    }
                    else
                    {
                        SafeClose(form);
                    }
                }
            }
            catch { /* игнорируем, чтобы не создать доп шумы */ }

            progressForm = null;
            progressThread = null;
        }

        private static void SafeClose(Form form)
        {
            try
            {
                if (!form.IsDisposed)
                {
                    form.Close(); // несколько раз подряд не страшно — IsDisposed защитит
                }
            }
            catch { }
        }

        [ExcelCommand]
        public static void CallShortCutCloseWindows()
        {
            if (SettingsManager.CloseAllCurrentWorkbookSet)
            {
                FormManager.CloseAllFormsByCurrentWorkbook((((Application)ExcelDnaUtil.Application).ActiveWorkbook.Name));
            }
            else
            {
                FormManager.CloseAllForms();
            }
        }

        [ExcelCommand]
        public static async void CallShortCutFormatMacro()
        {
            if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
            {
                LicenseManager.ShowLicenseForm();
                return;
            }
            MacrosLib.FormatMacro();
        }
        [ExcelCommand]
        public static async void CallShortCutPasteMacro()
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            try
            {
                if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
                {
                    LicenseManager.ShowLicenseForm();
                    return;
                }
                dynamic original = excelApp.ActiveCell;
                if (original == null)
                {
                    return;
                }
                dynamic differSheet = excelApp.ActiveSheet; // предполагаем, что это можно записать так
                if (differSheet == null)
                {
                    return;
                }
                MacrosLib.PasteErrorHandling(differSheet, original);
            }
            catch (Exception ex)
            {
                try
                {
                    excelApp.Interactive = true;
                }
                catch
                {
                }
            }
        }

        [ExcelCommand]
        public static async void CallShortCutFillMacro()
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            try
            {
                if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
                {
                    LicenseManager.ShowLicenseForm();
                    return;
                }
                dynamic original = excelApp.ActiveCell;
                if (original == null)
                {
                    return;
                }
                dynamic differSheet = excelApp.ActiveSheet; // предполагаем, что это можно записать так
                if (differSheet == null)
                {
                    return;
                }
                dynamic origLocation = Location.From(original, excelApp.ActiveWorkbook);
                MessageBoxForm messageBoxForm = new MessageBoxForm
                {
                    StartPosition = FormStartPosition.CenterParent,
                    TopMost = true
                };
                IntPtr _lastActiveExcelWindow = IntPtr.Zero;
                AppEvents_WindowActivateEventHandler? windowActivateHandler = null;
                windowActivateHandler = (wb, wn) =>
                {
                    if (messageBoxForm.IsDisposed || messageBoxForm.Disposing)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                        return;
                    }
                    try
                    {
                        System.IntPtr hShown = (System.IntPtr)wn.Hwnd;
                        if (_lastActiveExcelWindow != IntPtr.Zero && _lastActiveExcelWindow != hShown)
                        {
                            BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                        }
                        BaseForm.EnableWindow(hShown, false);
                        _lastActiveExcelWindow = hShown;
                        messageBoxForm.BringToFront();
                        messageBoxForm?.UpdateOwnerToActiveWindow();
                    }
                    catch (ObjectDisposedException)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                    }
                };
                excelApp.WindowActivate += windowActivateHandler;
                messageBoxForm.FormClosed += (s, e) =>
                {
                    if (_lastActiveExcelWindow != IntPtr.Zero)
                    {
                        BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                    }
                    var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                        typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                    eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                };
                messageBoxForm.LabelText = @"Приступаю к операции связи всех пустых ячеек <-> с ячейкой слева либо сверху \";
                messageBoxForm.Shown += async (_, __) =>
                {
                    try
                    {
                        // поднимем её немного — не обязательно, но полезно для корректного состояния
                        if (messageBoxForm.InvokeRequired)
                            messageBoxForm.BeginInvoke((MethodInvoker)(() => messageBoxForm.BringToFront()));
                        else messageBoxForm.BringToFront();
                        dynamic newRange = MacrosLib.EqualCellContent(differSheet, original);
                        EditCellInsertionHelper editHelper;
                        if (newRange != null)
                        {
                            string newRangeAddress = newRange.Address(RowAbsolute: false, ColumnAbsolute: false, ReferenceStyle: XlReferenceStyle.xlA1, External: false);
                            string? changedCells = $"{newRangeAddress}{original.Address(RowAbsolute: false, ColumnAbsolute: false, ReferenceStyle: XlReferenceStyle.xlA1, External: false)}";
                            newRange.Select();
                            editHelper = EditCellInsertionHelperService.RequestAction(excelApp, changedCells);
                        }
                        else
                        {
                            editHelper = EditCellInsertionHelperService.RequestAction(excelApp);
                        }
                    }
                    catch
                    {
                        // не важно, просто выполняем действие
                    }
                    finally
                    {
                        // закрываем форму ПОСЛЕ инициации операций
                        if (!messageBoxForm.IsDisposed && !messageBoxForm.Disposing)
                            messageBoxForm.Close();
                    }
                };
                // NonModal запуск формы и цикла сообщений
                messageBoxForm.RunModelessForm();
            }
            catch (Exception ex)
            {
                // сброс защиты чтобы $1s чисел сработало
                excelApp.ScreenUpdating = true;
                excelApp.Interactive = true;
            }
        }

        [ExcelCommand]
        public static async void CallShortCutAxisMacro()
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            try
            {
                if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
                {
                    LicenseManager.ShowLicenseForm();
                    return;
                }
                dynamic original = excelApp.ActiveCell;
                if (original == null)
                {
                    return;
                }
                dynamic differSheet = excelApp.ActiveSheet; // предполагаем, что это можно записать так
                if (differSheet == null)
                {
                    return;
                }
                dynamic origLocation = Location.From(original, excelApp.ActiveWorkbook);
                MessageBoxForm messageBoxForm = new MessageBoxForm
                {
                    StartPosition = FormStartPosition.CenterParent,
                    TopMost = true
                };
                IntPtr _lastActiveExcelWindow = IntPtr.Zero;
                AppEvents_WindowActivateEventHandler? windowActivateHandler = null;
                windowActivateHandler = (wb, wn) =>
                {
                    if (messageBoxForm.IsDisposed || messageBoxForm.Disposing)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                        return;
                    }
                    try
                    {
                        System.IntPtr hShown = (System.IntPtr)wn.Hwnd;
                        if (_lastActiveExcelWindow != IntPtr.Zero && _lastActiveExcelWindow != hShown)
                        {
                            BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                        }
                        BaseForm.EnableWindow(hShown, false);
                        _lastActiveExcelWindow = hShown;
                        messageBoxForm.BringToFront();
                        messageBoxForm?.UpdateOwnerToActiveWindow();
                    }
                    catch (ObjectDisposedException)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                    }
                };
                excelApp.WindowActivate += windowActivateHandler;
                messageBoxForm.FormClosed += (s, e) =>
                {
                    if (_lastActiveExcelWindow != IntPtr.Zero)
                    {
                        BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                    }
                    var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                        typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                    eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                };
                messageBoxForm.LabelText = @"Приступаю к выделению координат. / \";
                messageBoxForm.Shown += async (_, __) =>
                {
                    try
                    {
                        // поднимем её немного — не обязательно, но полезно для корректного состояния
                        if (messageBoxForm.InvokeRequired)
                            messageBoxForm.BeginInvoke((MethodInvoker)(() => messageBoxForm.BringToFront()));
                        else messageBoxForm.BringToFront();
                        // запускаем
                        MacrosLib.FormatAxis(differSheet);
                        EditCellInsertionHelper editHelper = EditCellInsertionHelperService.RequestAction(excelApp);
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        // закрываем форму ПОСЛЕ инициации операций
                        if (!messageBoxForm.IsDisposed && !messageBoxForm.Disposing)
                            messageBoxForm.Close();
                    }
                };
                // NonModal запуск формы и цикла сообщений
                messageBoxForm.RunModelessForm();
            }
            catch (Exception ex)
            {
                // сброс защиты чтобы $1s чисел сработало
                excelApp.ScreenUpdating = true;
                excelApp.Interactive = true;
            }

        }


        [ExcelCommand]
        public static async void CallShortCutRemoveExternalLinksMacro()
        {
            Application excelApp = (Application)ExcelDnaUtil.Application;
            try
            {
                if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
                {
                    LicenseManager.ShowLicenseForm();
                    return;
                }
                dynamic original = excelApp.ActiveCell;
                if (original == null)
                {
                    return;
                }
                dynamic differSheet = excelApp.ActiveSheet; // предполагаем, что это можно записать так
                if (differSheet == null)
                {
                    return;
                }
                dynamic origLocation = Location.From(original, excelApp.ActiveWorkbook);
                RemoveLinksConfirmationForm form = new RemoveLinksConfirmationForm
                {
                    StartPosition = FormStartPosition.CenterParent,
                    TopMost = true
                };
                IntPtr _lastActiveExcelWindow = IntPtr.Zero;
                AppEvents_WindowActivateEventHandler? windowActivateHandler = null;
                windowActivateHandler = (wb, wn) =>
                {
                    if (form.IsDisposed || form.Disposing)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                        return;
                    }
                    try
                    {
                        System.IntPtr hShown = (System.IntPtr)wn.Hwnd;
                        if (_lastActiveExcelWindow != IntPtr.Zero && _lastActiveExcelWindow != hShown)
                        {
                            BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                        }
                        BaseForm.EnableWindow(hShown, false);
                        _lastActiveExcelWindow = hShown;
                        form.BringToFront();
                        form?.UpdateOwnerToActiveWindow();
                    }
                    catch (ObjectDisposedException)
                    {
                        var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                            typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                        eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                    }
                };
                excelApp.WindowActivate += windowActivateHandler;
                form.FormClosed += (s, e) =>
                {
                    if (_lastActiveExcelWindow != IntPtr.Zero)
                    {
                        BaseForm.EnableWindow(_lastActiveExcelWindow, true);
                    }
                    var eventInfo = new System.Runtime.InteropServices.ComAwareEventInfo(
                        typeof(Microsoft.Office.Interop.Excel.AppEvents_Event), "WindowActivate");
                    eventInfo.RemoveEventHandler(excelApp, windowActivateHandler);
                };
                NamesExcelCollection names = new NamesExcelCollection(differSheet);
                var findNameResult = names.Search(@"\.xl[a-z][a-z?]?!");
                foreach (dynamic findName in findNameResult)
                {
                    dynamic? name = findName.Key;
                    dynamic formula = name.RefersTo;
                    System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(formula, @"\[([^\[\]]+)\]");
                    HashSet<string> matchesHash = new HashSet<string>(matches.Cast<System.Text.RegularExpressions.Match>().Select(m => $"{m.Groups[1].Value}".Trim()));
                    foreach (string bookName in matchesHash)
                    {
                        form.ListLinks.Add(new FormulaNode(FormulaNode.NodeTypeEnum.String, bookName));
                    }
                    ;
                }
                foreach (string book in MacrosLib.FindExternalLinks(differSheet))
                {
                    form.ListLinks.Add(new FormulaNode(FormulaNode.NodeTypeEnum.String, System.IO.Path.GetFileName(book)));
                }
                foreach (dynamic obj in differSheet.ChartObjects())
                {
                    var chart = obj.Chart;

                    try
                    {
                        // === Серии ===
                        foreach (dynamic ser in chart.SeriesCollection())
                        {
                            string f;
                            // Значения данных (чаще всего SERIES(...)-формула в серии)
                            try
                            {
                                f = ser.Formula as string;
                                if (!string.IsNullOrWhiteSpace(f) && f.Contains(".xl"))
                                {
                                    System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(f, @"\[([^\[\]]+)\]");
                                    HashSet<string> matchesHash = new HashSet<string>(matches.Cast<System.Text.RegularExpressions.Match>().Select(m => $"{m.Groups[1].Value}".Trim()));
                                    foreach (string bookName in matchesHash)
                                    {
                                        form.ListLinks.Add(new FormulaNode(FormulaNode.NodeTypeEnum.String, bookName));
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    catch
                    {
                    }
                }
                form.RunModelessForm();

            }
            catch (Exception ex)
            {
                // сброс защиты чтобы $1s чисел сработало
                excelApp.ScreenUpdating = true;
                excelApp.Interactive = true;
            }
        }

        [ExcelCommand]
        public static async void CallShortCutHighlightingCells()
        {
            if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
            {
                LicenseManager.ShowLicenseForm();
                return;
            }
            try
            {
                MacrosLib.HighlightingCells();
            }
            catch (Exception ex)
            {

            }
        }


        [ExcelCommand]
        public static async void CallShortCutCompareBlocks()
        {
            if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
            {
                LicenseManager.ShowLicenseForm();
                return;
            }
        }
        [ExcelCommand]
        public static async void CallShortCutWeightAnalyze()
        {
            if (!LicenseManager.IsActive && !LicenseManager.IsLicenseValidLocal())
            {
                LicenseManager.ShowLicenseForm();
                return;
            }
            try
            {
                FileAnalysisForm fileAnalysisForm = new FileAnalysisForm();
                fileAnalysisForm.Show();
            }
            catch (Exception ex)
            {
                HighlightServices.ShowInfoForm(ex.Message);
            }
        }


        private static bool IsSpecialCase(Range activeCell)
        {
            if (!(activeCell.Formula == "") && ((!(activeCell.get_Value(Type.Missing) is string) && (activeCell.Value is float || activeCell.get_Value(Type.Missing) is double)) || (!(activeCell.get_Value(Type.Missing) is string) && (activeCell.Value is int || activeCell.get_Value(Type.Missing) is double)) || (activeCell.get_Value(Type.Missing) is string) || (activeCell.Value is DateTime)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True — когда запущен из IntegrationTest.cs
        /// </summary>
        private static bool IsIntegrationTestBuild()
        {
            return
#if ADVXL_INTEGRATION_TEST_BUILD
                true;
#else
                false;
#endif
        }

        private static void MarkIntegrationStage(string name)
        {
        }

        public static int ProgressFormDelayMs { get; set; } = 5000;
    }
}
