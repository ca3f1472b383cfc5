// Stand-in for the Excel application events BrateLin hooks (AppEvents_Event): raised by the stand-in's own
// Select, Close and Delete.
namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_SheetBeforeDeleteEventHandler(object Sh);

    public partial class Application
    {
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;

        internal void RaiseSelectionChange(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }

        internal bool RaiseBeforeClose(Workbook wb)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return cancel;
        }

        internal void RaiseBeforeDelete(Worksheet sheet)
        {
            if (EnableEvents) SheetBeforeDelete?.Invoke(sheet);
        }
    }
}
