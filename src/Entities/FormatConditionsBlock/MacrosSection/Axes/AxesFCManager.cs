/*
 * Paints the entire row and entire column of a single selected cell through conditional formats
 * handled by GlobalFCManager, and removes that painting again. Two FCData objects keep the current
 * row and column ranges and their colors, and the same marker value goes to every GlobalFCManager
 * call. SetFCAxes compares the new row and column with the stored ones, cancels only the axis that
 * changed and repaints it through ReloadFCAxes. The delete methods cancel by stored range or, when
 * forced, across the whole sheet.
 */
using Microsoft.Office.Interop.Excel;
using System;
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes
{
    public class AxesFCManager
    {
        public AxesFCManager()
        {

        }

        /// <summary>
        /// Hold the row and column that are currently painted; a null SelectedRange means that axis
        /// has not been painted yet, and the delete methods skip it.
        /// </summary>
        private FCData _fcRowAxisCell = new FCData();
        private FCData _fcColumnAxisCell = new FCData();
        /// <summary>
        /// Passed unchanged to every GlobalFCManager call here, so setting, lifting, cancelling and
        /// forced removal all work on the same rules.
        /// </summary>
        private static readonly int _formulaValue = -888;

        private Range _currentCell;
        public void SetFCAxes(Range range)
        {
            _currentCell = range;
            // A multi-cell selection is ignored and leaves the previous axes painted.
            if (range.Columns.Count == 1 && range.Rows.Count == 1)
            {
                var cellColumnValue = range.EntireColumn;
                var cellRowValue = range.EntireRow;

                bool rowFlag = false;
                bool columnFlag = false;


                // Any exception is swallowed, but a flag that was set before it still triggers a
                // repaint of that axis.
                try
                {
                    // Axes are compared by their A1 address text. Example: moving from B2 to B5
                    // keeps column $B:$B and changes the row from $2:$2 to $5:$5, so mode 1
                    // repaints only the row. On the first call both ranges are null and mode 0
                    // paints both.
                    if (_fcColumnAxisCell.SelectedRange == null || cellColumnValue.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] !=
                        _fcColumnAxisCell.SelectedRange.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
                    {
                        DeleteColumnFCAxes();
                        _fcColumnAxisCell.SelectedRange = cellColumnValue;
                        columnFlag = true;
                    }
                    if (_fcRowAxisCell.SelectedRange == null || cellRowValue.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] !=
                        _fcRowAxisCell.SelectedRange.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
                    {
                        DeleteRowFCAxes();
                        _fcRowAxisCell.SelectedRange = cellRowValue;
                        rowFlag = true;
                    }
                }
                catch (Exception) { }
                
                if (columnFlag & rowFlag)
                {
                    ReloadFCAxes(mode: 0);
                }
                else if (rowFlag)
                {
                    ReloadFCAxes(mode: 1);
                }
                else if (columnFlag)
                {
                    ReloadFCAxes(mode: 2);
                }

            }
        }

        public void UpdateColorPaintingEvent()
        {
            // Cancels both axes and repaints both with the colors now in settings.
            DeleteFCAxes();
            ReloadFCAxes();
        }

        private void ReloadFCAxes(int mode = 0)
        {
            _fcColumnAxisCell.SelectedColor = SettingsManager.AxesColumnColorSet;
            // The row gets its own color only when AxesBothColorSet is on; otherwise both axes
            // share the column color.
            _fcRowAxisCell.SelectedColor = SettingsManager.AxesBothColorSet ? SettingsManager.AxesRowColorSet : SettingsManager.AxesColumnColorSet;
            if (mode == 0)
            {
                GlobalFCManager.Instance.SetFC(_fcRowAxisCell, _formulaValue);
                GlobalFCManager.Instance.SetFC(_fcColumnAxisCell, _formulaValue);
                GlobalFCManager.Instance.LiftFC(_fcColumnAxisCell, _formulaValue);
                GlobalFCManager.Instance.LiftFC(_fcRowAxisCell, _formulaValue);
            }
            else if (mode == 1)
            {
                GlobalFCManager.Instance.SetFC(_fcRowAxisCell, _formulaValue);
                GlobalFCManager.Instance.LiftFC(_fcRowAxisCell, _formulaValue);
            }
            else if (mode == 2)
            {
                GlobalFCManager.Instance.SetFC(_fcColumnAxisCell, _formulaValue);
                GlobalFCManager.Instance.LiftFC(_fcColumnAxisCell, _formulaValue);
            }
        }
          
        public void DeleteFCAxes(int mode = 0)
        {
            if (mode == 0)
            {
                DeleteRowFCAxes();
                DeleteColumnFCAxes();
            }
            else if (mode == 1)
            {
                DeleteRowFCAxes();
            }
            else if (mode == 2)
            {
                DeleteColumnFCAxes();
            }
        }

        public void DeleteRawAxesForcibly()
        {
            DeleteRowsRawForcibly();
            DeleteColumnRawForcibly();
        }

        private void DeleteRowsRawForcibly()
        {
            // Removes painting that has the marker and the current row color from every cell of
            // the range's sheet, not just the stored row. Nothing happens if no row was ever
            // stored.
            if (_fcRowAxisCell.SelectedRange?.Worksheet is not { } activeSheet) return;
            GlobalFCManager.Instance.EmergencyRemovalOfAllPainting(activeSheet.Cells, _formulaValue, _fcRowAxisCell.SelectedColor);
        }

        private void DeleteColumnRawForcibly()
        {
            if (_fcColumnAxisCell.SelectedRange?.Worksheet is not { } activeSheet) return;
            GlobalFCManager.Instance.EmergencyRemovalOfAllPainting(activeSheet.Cells, _formulaValue, _fcColumnAxisCell.SelectedColor);
        }

        private void DeleteRowFCAxes()
        {
            if (_fcRowAxisCell.SelectedRange != null)
                GlobalFCManager.Instance.CancelFC(_fcRowAxisCell, _formulaValue);
        }

        private void DeleteColumnFCAxes()
        {
            if (_fcColumnAxisCell.SelectedRange != null)
                GlobalFCManager.Instance.CancelFC(_fcColumnAxisCell, _formulaValue);
        }

        /// <summary>
        /// Returns only the stored column range, or null before the first single-cell selection.
        /// </summary>
        public Range GetRange()
        {
            return _fcColumnAxisCell.SelectedRange;
        }
    }
}
