/*
 * Remembers the original visibility of each sheet it unhides and restores all of them in one call.
 * Keep one instance from the first MainVisibleCheck until RestoreDefaultVisibility.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Managers
{
    /// <summary>
    /// Делает скрытый лист видимым, чтобы выделить на нём ячейки, и потом возвращает прежнюю видимость
    /// </summary>
    public class WorksheetsVisibilityManager
    {
        private readonly Dictionary<Worksheet, XlSheetVisibility> _hiddenWorksheets = new Dictionary<Worksheet, XlSheetVisibility>();

        public void MainVisibleCheck(Worksheet worksheet)
        {
            if (worksheet.Visible != XlSheetVisibility.xlSheetVisible)
            {
                // Only the first state is kept, so a sheet checked twice still returns to its
                // original hidden or very hidden state.
                if (!_hiddenWorksheets.ContainsKey(worksheet))
                    _hiddenWorksheets.Add(worksheet, worksheet.Visible);
                worksheet.Visible = XlSheetVisibility.xlSheetVisible;
            }
        }

        public void RestoreDefaultVisibility()
        {
            foreach (var hidden in _hiddenWorksheets)
                hidden.Key.Visible = hidden.Value;
            _hiddenWorksheets.Clear();
        }
    }
}
