/*
 * Switches row-and-column axis painting on and off through one shared instance. Setting AxesFlag
 * to true creates a fresh AxesFCManager, subscribes to the selection and color-change events and
 * paints the axes of the active cell. Setting it to false removes the painting across the sheet
 * and unsubscribes. CheckAndDeleteAxesMacro clears everything when the painted range belongs to
 * the given sheet or book.
 */
using System;
using Microsoft.Office.Interop.Excel;
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes
{
    public sealed class ChiefAxesFCMacros
    {
        private AxesFCManager _axesFCManager;
        private bool _axesFlag;

        private static readonly object lockObject = new();
        private static ChiefAxesFCMacros instance;
        public static ChiefAxesFCMacros Instance
        {
            get
            {
                // Double-checked locking: the outer null test skips the lock once the instance
                // exists, and the ??= inside the lock stops two threads from creating two
                // instances.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        instance ??= new ChiefAxesFCMacros();
                    }
                }
                return instance;
            }
        }
        public bool AxesFlag
        {
            get { return _axesFlag; }
            set
            {
                _axesFlag = value;
                if (_axesFlag)
                    StartAxesWork();
                else CompletionAxesWork();
            }
        }

        public bool isWork = false;

        private void StartAxesWork()
        {
            _axesFCManager = new AxesFCManager();
            ExcelInterceptor.Instance.CellSelectionEvent += ExcelInterceptor_DynamicEvents;
            SettingsManagerInterceptor.Instance.ChangingBothAxesFCPaintingEvent += UpdateAxesPaintingEvent;

            Range initialSelectedCell = CalculationManager.ExApp.ActiveCell;
            SetFCAxes(initialSelectedCell);
            isWork = true;
        }

        private void ExcelInterceptor_DynamicEvents(object sender, EventArgs e)
        {
            // The selection event passes the selected range as the sender; any other sender
            // becomes null and is ignored.
            var selectedCell = sender as Range;
            SetFCAxes(selectedCell);
        }

        private void SetFCAxes(Range range)
        {
            if (range == null) return;
            _axesFCManager.SetFCAxes(range);
        }
        private void CompletionAxesWork()
        {
            // Painting is removed while the manager still holds its ranges, using whole-sheet
            // removal rather than cancelling each axis.
            _axesFCManager.DeleteRawAxesForcibly();
            ExcelInterceptor.Instance.CellSelectionEvent -= ExcelInterceptor_DynamicEvents;
            SettingsManagerInterceptor.Instance.ChangingBothAxesFCPaintingEvent -= UpdateAxesPaintingEvent;
            isWork = false;
        }

        public void PauseAxesWork()
        {
            // Only selection tracking stops; the color-change handler stays subscribed and the
            // current painting remains.
            ExcelInterceptor.Instance.CellSelectionEvent -= ExcelInterceptor_DynamicEvents;
        }

        public void ContinueAxesWork()
        {
            ExcelInterceptor.Instance.CellSelectionEvent += ExcelInterceptor_DynamicEvents;
        }

        private void UpdateAxesPaintingEvent(object sender, EventArgs e)
        {
            _axesFCManager.UpdateColorPaintingEvent();
        }

        public void ClearAll()
        {
            _axesFCManager.DeleteRawAxesForcibly();
            // Setting the flag to false runs CompletionAxesWork, which removes the painting again
            // and unsubscribes; then the ribbon button is refreshed to match.
            Instance.AxesFlag = false;
            Ribbon.Instance.UpdateRibbonButton("axisButton");
        }

        public Range GetRange()
        {
            return _axesFCManager.GetRange();
        }

        public void CheckAndDeleteAxesMacro(Worksheet worksheet, Workbook workbook)
        {
            if (_axesFlag)
            {
                Range range = Instance.GetRange();
                // When a worksheet is given, only that sheet is compared with the stored column
                // range; otherwise the workbook is compared instead.
                if (worksheet != null)
                {
                    if (GlobalFCManager.Instance.CompareRangeAndSheet(range, worksheet))
                        Instance.ClearAll();
                }
                else if (GlobalFCManager.Instance.CompareRangeAndBook(range, workbook))
                    Instance.ClearAll();
            }
        }
    }
}
