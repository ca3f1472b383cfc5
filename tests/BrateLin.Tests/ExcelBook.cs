using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrateLin.Managers;
using ClosedXML.Excel;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BrateLin.Tests
{
    /// <summary>
    /// Один Excel (стенд-ин) на все тесты, как у надстройки; каждая книга пишется тестом в .xlsx и открывается в нём
    /// </summary>
    public static class ExcelBook
    {
        private static int _count;
        /// <summary>
        /// All tests share one App, which is why test parallelization is disabled.
        /// </summary>
        public static readonly Microsoft.Office.Interop.Excel.Application App = new Microsoft.Office.Interop.Excel.Application();

        static ExcelBook()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false; // формы без цикла сообщений: продолжения await его не ждут
            // The add-in's statics point at the same App the tests drive.
            ExcelDnaUtil.Application = App;
            CalculationManager.ExApp = App;
            MacrosLib.ExApp = App;
            SettingsManager.ResetAllSettings(); // каждый прогон начинается с настроек по умолчанию
        }

        public static string Save(Action<XLWorkbook> fill)
        {
            // A fresh folder per book keeps a BookN.xlsx from an earlier run from being
            // overwritten.
            string dir = Path.Combine(Path.GetTempPath(), "bratelin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, $"Book{Interlocked.Increment(ref _count)}.xlsx");
            using (var wb = new XLWorkbook())
            {
                fill(wb);
                wb.SaveAs(path);
            }
            return path;
        }

        public static Workbook Open(Action<XLWorkbook> fill) => App.Workbooks.Open(Save(fill));
    }

    /// <summary>
    /// Закрывает модальные окна, когда они готовы (окно Excel закрыл бы пользователь), и запоминает их тексты
    /// </summary>
    public sealed class ModalCloser : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks only while a message loop runs, such as a modal's own loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        public List<string> Seen { get; } = new List<string>();

        public ModalCloser(Func<Form, bool> ready = null)
        {
            // After 20 seconds every open form is closed even if ready says no, so a test cannot
            // hang on a modal.
            var deadline = DateTime.Now.AddSeconds(20);
            _timer.Tick += (s, e) =>
            {
                // OpenForms is copied first because closing a form changes that collection.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if ((ready ?? (_ => true))(form) || DateTime.Now > deadline)
                    {
                        Seen.Add(form.GetType().Name + ": " + form.Text + " | " + string.Join(" | ", Texts(form)));
                        form.Close();
                    }
                }
            };
            _timer.Start();
        }

        public static IEnumerable<string> Texts(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c)));

        public void Dispose() => _timer.Dispose();
    }
}
