using Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock
{
    /// <summary>
    /// Обертка над необходимыми данными для раскрашивания и выделения диапазонов
    /// </summary>
    public class FCData
    {
        /// <summary>
        /// Выделенный диапазон
        /// </summary>
        public Range SelectedRange;

        /// <summary>
        /// Цвет заливки диапазона
        /// </summary>
        public Color SelectedColor;
    }

    /// <summary>
    /// Управляет так называемым телом (который узнается при выделении ячеек) и корнем окна форматных условий.
    /// Каждый раз создается, когда вызывается окно "Форматных условий" (ИЛИ), и удаляется (по событию) когда
    /// окно "Форматных условий" закрывается.
    /// </summary>
    public class FCFormManager
    {
        /// <summary>
        /// Сколько создано окон "Форматных условий", счетчик
        /// </summary>
        private static int _count = 1;
        /// <summary>
        /// Идентификатор окна "Форматных условий"
        /// </summary>
        public readonly int ClassId;
        /// <summary>
        /// Выделенные и раскрашенные ячейки в теле
        /// </summary>
        public FCData BodyData { get; }

        /// <summary>
        /// Выделенный и раскрашенный диапазон ячеек для корня
        /// </summary>
        public FCData RootData { get; }


        /// <summary>
        /// Событие, необходимое для уведомления FC Окна "Диапазон" о том, что выбранный диапазон
        /// был успешно переписан в соответсвующее окно FC
        /// </summary>
        public event EventHandler SelectedChanged;

        /// <summary>
        /// "Тело" формы. Cообщает об очищении ячеек диапазона, в случае если он был указан до.
        /// Кроме того обозначает, когда нужно записаать чистый диапазон (без диапазона ошибок)
        /// </summary>
        public event EventHandler DeleteFCEvent;

        /// <summary>
        /// (Root) События, часть событий для раскрашивания корневого диапазона.
        /// </summary>
        public event EventHandler PaintRootEvent;
        /// <summary>
        /// (Root) События, часть событий для раскрашивания корневого диапазона.
        /// </summary>
        public event EventHandler RemovePaintRootEvent;

        /// <summary>
        /// Событие, сообщающее о удалении форм FC (которая вызвала данный класс)
        /// </summary>
        public event EventHandler DeleteFCManager;

        /// <summary>
        /// Событие, сообщающее о том, что нам необходимо перенести фокус на форму FC, которая вызвала данный класс
        /// </summary>
        public event EventHandler ActivateWindow;


        /// <summary>
        /// Ids go 1, 2, 3 from the static counter. Once the counter reaches int.MaxValue it stops
        /// growing and every later manager gets 1.
        /// </summary>
        public FCFormManager()
        {
            //Присваиваем ID для каждого формы FC
            ClassId = _count == int.MaxValue ? 1 : _count++;
            BodyData = new FCData();
            RootData = new FCData();


            // Registering hands the manager to GlobalFCManager, which subscribes to its events and
            // keeps it in its list until DeleteManager runs.
            GlobalFCManager.Instance.AddFCFormManager(this);
        }

        /// <summary>
        /// Отправляет событие (из этого класса) запрашивающий перекинуть фокус (окнo) на эту форму
        /// </summary>
        public void ActivateFormManager()
        {
            // GlobalFCManager answers by lifting this form's body rule and then its root rule to
            // first priority.
            ActivateWindow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Обновляет данные тела, а так же сообщает, если нужно об удалении и об обновлении
        /// </summary>
        /// <param name="range">Диапазон для "тела"</param>
        /// <param name="color">Цвет заливки для тела</param>
        public void UpdateData(Range range, Color color)
        {
            if (range != null)
            {
                // Raised before BodyData changes, because the handler cancels the rule of the old
                // range read from BodyData.
                DeleteFCEvent?.Invoke(this, EventArgs.Empty);
                BodyData.SelectedRange = range;
                BodyData.SelectedColor = color;
                // Raised only after the new range and color are stored, so the handler adds the
                // rule for the new range.
                SelectedChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // No SelectedChanged here, so a null range only removes the old body rule and
                // clears the data.
                DeleteFCEvent?.Invoke(this, EventArgs.Empty);
                BodyData.SelectedRange = null;
                BodyData.SelectedColor = Color.Empty;
            }
        }

        /// <summary>
        /// Сообщает событием об удалении формы FC
        /// </summary>
        public void DeleteManager()
        {
            DeleteFCManager?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Выделяет диапазон тела и, если включена подсветка, перекрашивает тело
        /// </summary>
        /// <param name="combineRangeSelect">Диапазон тела</param>
        /// <param name="combineRangeColor">Диапазон тела для окрашивания</param>
        /// <param name="SelectCellColor">Цвет раскрашивания</param>
        public void PaintAndSelect(Range combineRangeSelect, Range combineRangeColor, Color SelectCellColor)
        {
            // A null select range skips selection, but the body is still repainted below.
            if (combineRangeSelect != null)
            {
                //Попытка выбрать диапазон (может вызвать ошибка, если диапазон был на другой паре вкладок)
                try
                {
                    // Range.Select fails unless the range's sheet is active, so the workbook and
                    // then the sheet are activated first.
                    Workbook book = null;
                    if (combineRangeSelect.Worksheet.Parent != null)
                        book = combineRangeSelect.Worksheet.Parent as Workbook;

                    //Перемещаемся в книгу, с указанным диапазоном
                    if (book != CalculationManager.ExApp.ActiveWorkbook && book != null)
                        book.Activate();

                    //Перемещаемся во вкладку, с указанным диапазоном
                    if (combineRangeSelect.Worksheet != CalculationManager.ExApp.ActiveSheet)
                        combineRangeSelect.Worksheet.Activate();

                    //При не существующем диапазоне - попытка выбрать вызовет ошибку
                    combineRangeSelect.Select();
                }
                catch
                {
                    // If selection fails the body keeps its old range and color, and no repainting
                    // happens.
                    return;
                }
            }

            //Если указано выделение диапазонов, высвечиваем их
            if (SettingsManager.HighlitingCellsSet)
                UpdateData(combineRangeColor, SelectCellColor);
        }

        public void PaintRoot(Range range)
        {
            // Uses the root color from settings as it is at call time.
            PaintRoot(range, SettingsManager.RootCellColorSet);
        }

        /// <summary>
        /// Высвечивает корневой диапазон ячеек
        /// </summary>
        /// <param name="range">Диапазон корневого элемента</param>
        /// <param name="color">Цвет заливки корневого диапазона</param>
        private void PaintRoot(Range range, Color color)
        {
            if (range != null)
            {
                // The old root rule is cancelled while RootData still holds the old range.
                RemovePaintRootEvent?.Invoke(this, EventArgs.Empty);

                RootData.SelectedRange = range;
                RootData.SelectedColor = color;

                PaintRootEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Removal is raised before clearing, for the same reason; PaintRootEvent is not
                // raised for null.
                RemovePaintRootEvent?.Invoke(this, EventArgs.Empty);
                DeleteFCRoot();
            }
        }
        /// <summary>
        /// Очищает структуру (но не вызывает событий)
        /// </summary>
        public void DeleteFCRoot()
        {
            RootData.SelectedRange = null;
            RootData.SelectedColor = Color.Empty;
        }

        /// <summary>
        /// Очищает все данные "тела" и "корня" данного окна
        /// </summary>
        public void RestoreAll()
        {
            // Root first, then body. Both calls raise only removal events.
            PaintRoot(null);
            UpdateData(null, Color.Empty);
        }
    }
}
