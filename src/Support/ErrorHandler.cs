/*
 * Routes unhandled exceptions from five sources to one modal error dialog: the AppDomain,
 * unobserved tasks, Windows Forms threads, the calling thread's WPF dispatcher, and Excel-DNA
 * function calls. Each extra call to Initialize adds another subscription, and so another dialog
 * per error.
 */
using System;
using ExcelDna.Integration;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Forms;

namespace BrateLin.Support
{
    public static class ErrorHandler
    {
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            TaskScheduler.UnobservedTaskException += UnhandledException;
            Application.ThreadException += UnhandledException; // при ошибках неперехваченных в сборках
            // CurrentDispatcher belongs to the thread running Initialize, and one is created for
            // that thread if it has none.
            Dispatcher.CurrentDispatcher.UnhandledException += UnhandledException;
            ExcelIntegration.RegisterUnhandledExceptionHandler(UnhandledException);
        }

        private static object UnhandledException(object exceptionObject)
        {
            ShowError(exceptionObject as Exception);
            // The Excel-DNA handler's return value becomes the cell's result, so a failing
            // function shows a value error instead of a result.
            return ExcelError.ExcelErrorValue; // ячейка показывает #ЗНАЧ!, а не ИСТИНА
        }

        private static void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowError(e.Exception);
        }

        private static void UnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            ShowError(e.Exception);
        }

        private static void UnhandledException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            ShowError(e.Exception);
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowError(e.ExceptionObject as Exception);
        }

        private static void ShowError(Exception exception)
        {
            // Non-Exception objects arrive here as null and show nothing.
            if (exception != null)
            {
                (new BrateLin.Forms.MessageBoxForm(exception, $"Глобальный перехват ошибки" + Environment.NewLine + $"{exception}", "Ошибка", "", "")).ShowDialog();
            }
        }
    }
}
