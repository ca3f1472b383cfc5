/*
 * Re-raises Excel application events as .NET events from one shared instance. Subscribers attach
 * to the events on Instance, and the private handlers pass the Excel object on as the sender with
 * empty arguments.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock
{
    // Оболочка, т.к. в программе много ссылок на Instance
    [ComVisible(true)]
    public sealed partial class ExcelInterceptor
    {
        /// <summary>
        /// Guards the first creation of the instance so that two threads cannot each build one and
        /// subscribe twice.
        /// </summary>
        private static readonly object lockObject = new object();
        private static ExcelInterceptor instance;
        private ExcelInterceptor()
        {
            // Runs once, when Instance is first read, so the Excel subscription follows the first
            // reader.
            SubscribeToExcelEventStatic();
        }

        public static ExcelInterceptor Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                            instance = new ExcelInterceptor();
                    }
                }
                return instance;
            }
        }

        public event EventHandler WorkbookClosingEvent;
        public event EventHandler WorksheetDeletingEvent;
        public event EventHandler ExcelClosingEvent;
        public event EventHandler CellSelectionEvent;

        private void Excel_CellSelectionEvent(object Sh, Excel.Range Target)
        {
            // The selected range is passed as the sender, not the sheet.
            CellSelectionEvent?.Invoke(Target, EventArgs.Empty);
        }
        private void Excel_WorkbookBeforeClose(Excel.Workbook Wb, ref bool Cancel)
        {
            // Compares against the number of workbooks still open. Closing the last one counts as
            // Excel closing, and the instance unsubscribes before notifying. Cancel is left
            // untouched.
            if (CalculationManager.ExApp.Workbooks.Count == 1)
            {
                UnsubscribeFromExcelEventsStatic();
                ExcelClosingEvent?.Invoke(Wb, EventArgs.Empty);
            }
            else
                WorkbookClosingEvent?.Invoke(Wb, EventArgs.Empty);
        }

        private void Excel_WorksheetBeforeDelete(object Ws)
        {
            WorksheetDeletingEvent?.Invoke(Ws, EventArgs.Empty);
        }
    }
}
