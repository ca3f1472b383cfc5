// Stand-in for Excel-DNA (ExcelDna.Integration): the host hands in the Excel application, runs queued macros,
// dispatches ribbon callbacks. Only the members BrateLin uses; written from its callers.
using System;
using System.Threading;

namespace ExcelDna.Integration
{
    public delegate void ExcelAction();
    public delegate object UnhandledExceptionHandler(object exceptionObject);

    /// <summary>Ошибки листа, которые функция возвращает в ячейку (коды ошибок Excel).</summary>
    public enum ExcelError : short
    {
        ExcelErrorValue = 15
    }

    /// <summary>Excel-DNA вызывает AutoOpen при загрузке надстройки и AutoClose при выгрузке.</summary>
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelCommandAttribute : Attribute
    {
    }

    public static class ExcelDnaUtil
    {
        /// <summary>The host's Excel application, set by the host.</summary>
        public static object Application { get; set; }
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>The host's UI thread context, installed by the host; null runs the action at once.</summary>
        public static SynchronizationContext MacroContext { get; set; }

        public static void QueueAsMacro(ExcelAction action)
        {
            var context = MacroContext;
            // With no context the action runs at once, inline, unlike Excel-DNA, which always
            // queues it for later on Excel's main thread.
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }

    public static class ExcelIntegration
    {
        public static UnhandledExceptionHandler UnhandledExceptionHandler { get; private set; }

        public static void RegisterUnhandledExceptionHandler(UnhandledExceptionHandler handler)
        {
            UnhandledExceptionHandler = handler;
        }
    }
}

namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IRibbonUI
    {
        void InvalidateControl(string controlId);
    }

    /// <summary>Base of a ribbon: the host reads GetCustomUI and calls the callbacks it names by reflection.</summary>
    public abstract class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID) => null;

        public virtual void OnBeginShutdown(ref Array custom)
        {
        }
    }
}
