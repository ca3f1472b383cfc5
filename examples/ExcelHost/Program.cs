// Plays Excel loading the BrateLin add-in: opens the workbook in the Excel stand-in, selects the range, loads the
// add-in (AutoOpen, ribbon), presses the ribbon control (its onAction, as Excel does) or the hotkey (the macro bound
// by OnKey), runs the message loop while a window is open, then saves the workbook.
// Usage: ExcelHost.exe BOOK.xlsx Sheet1!B2 CONTROL_ID|HOTKEY OUT.xlsx [SECONDS_TO_KEEP_WINDOWS_OPEN]
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BrateLin;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Carries only the id of the pressed control; the same instance goes to getPressed and
    /// onAction, so both callbacks see one control.
    /// </summary>
    internal sealed class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Handed to the ribbon's onLoad callback; invalidation requests are only printed, so nothing
    /// is redrawn.
    /// </summary>
    internal sealed class RibbonUI : IRibbonUI
    {
        public void InvalidateControl(string controlId) => Console.WriteLine("Лента: обновить " + controlId);
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // The first four arguments are required: with fewer, the usage line is printed and
            // exit code 2 returned, while the fifth, seconds, is optional.
            if (args.Length < 4)
            {
                Console.WriteLine("ExcelHost.exe BOOK.xlsx Sheet1!B2 CONTROL_ID|HOTKEY OUT.xlsx [SECONDS]");
                return 2;
            }

            var app = new Excel.Application();
            var workbook = app.Workbooks.Open(args[0]);
            app.Range[args[1]].Select();
            // Publishing the application through ExcelDnaUtil lets add-in code that reads
            // ExcelDnaUtil.Application, such as the forms' owner lookup, reach this instance.
            ExcelDnaUtil.Application = app;
            // Installed first because the next line reads SynchronizationContext.Current; posted
            // work lands in this thread's WinForms queue and runs during the DoEvents loop below.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ExcelAsyncUtil.MacroContext = SynchronizationContext.Current;

            new AddIn().AutoOpen();
            var ribbon = new Ribbon();
            var customUI = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            // The root's onLoad attribute names a public Ribbon method, which Call invokes by
            // reflection with the RibbonUI.
            Call(ribbon, (string)customUI.Root.Attribute("onLoad"), new RibbonUI());

            string target = args[2];
            // Key bindings are checked first, so a target that is both a bound key and a control
            // id runs the macro, not the ribbon callback.
            if (app.KeyBindings.TryGetValue(target, out string macro))
            {
                Console.WriteLine($"Горячая клавиша {target} → {macro}");
                // The bound name is taken as a public static parameterless method of
                // ExcelCommands.
                typeof(ExcelCommands).GetMethod(macro).Invoke(null, null);
            }
            else
            {
                // Searches every element of the custom UI, at any depth, for the first whose id
                // equals the target.
                var control = customUI.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == target)
                    ?? throw new ArgumentException("Нет такой кнопки на ленте: " + target);
                var pressed = new RibbonControl { Id = target };
                string onAction = (string)control.Attribute("onAction");
                Console.WriteLine($"Кнопка {target} → {onAction}");
                // A toggle button is flipped: its getPressed state is read and the negation passed
                // to onAction, so a toggle reporting false is called with true.
                if (control.Name.LocalName == "toggleButton")
                    Call(ribbon, onAction, pressed, !(bool)Call(ribbon, (string)control.Attribute("getPressed"), pressed));
                else
                    Call(ribbon, onAction, pressed);
            }

            var start = DateTime.Now;
            var until = args.Length > 4 ? start.AddSeconds(double.Parse(args[4])) : DateTime.MaxValue;
            // Runs at least one second so windows opened by posted work can appear, then while any
            // form is open, until the deadline; with 5 it stops after five seconds even if windows
            // remain.
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            while ((Application.OpenForms.Count > 0 || DateTime.Now - start < TimeSpan.FromSeconds(1)) && DateTime.Now < until);

            // Windows listed here were still open when the deadline ended the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                Console.WriteLine("Окно: " + form.Text);
            workbook.SaveAs(args[3]);
            Console.WriteLine("Сохранено: " + workbook.FullName);
            return 0;
        }

        /// <summary>
        /// Resolves a public Ribbon method by the name taken from a custom UI attribute and calls
        /// it on the given instance.
        /// </summary>
        private static object Call(Ribbon ribbon, string method, params object[] arguments) =>
            typeof(Ribbon).GetMethod(method).Invoke(ribbon, arguments);
    }
}
