/*
 * Attaches and detaches the interceptor's Excel handlers on whatever application object
 * CalculationManager.ExApp holds at the time of the call. The close and delete handlers go
 * together, and the selection handler is separate so it can be switched on and off.
 */
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock
{
    /// <summary>
    /// Подписка на события Excel: закрытие книги и удаление листа - всегда, смена выделения - пока работают оси
    /// </summary>
    public sealed partial class ExcelInterceptor
    {
        private void SubscribeToExcelEventStatic()
        {
            CalculationManager.ExApp.WorkbookBeforeClose += Excel_WorkbookBeforeClose;
            CalculationManager.ExApp.SheetBeforeDelete += Excel_WorksheetBeforeDelete;
        }

        private void UnsubscribeFromExcelEventsStatic()
        {
            CalculationManager.ExApp.WorkbookBeforeClose -= Excel_WorkbookBeforeClose;
            CalculationManager.ExApp.SheetBeforeDelete -= Excel_WorksheetBeforeDelete;
        }

        /// <summary>
        /// Pair each call with the unsubscribe below; a second subscribe without one adds the
        /// handler again.
        /// </summary>
        public void SubscribeToDynamicExcelEvents()
        {
            CalculationManager.ExApp.SheetSelectionChange += Excel_CellSelectionEvent;
        }

        public void UnsubscribeFromDynamicExcelEvents()
        {
            CalculationManager.ExApp.SheetSelectionChange -= Excel_CellSelectionEvent;
        }
    }
}
