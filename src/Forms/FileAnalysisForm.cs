/*
 * Builds a window with two tabs, file parts and sheets, each hosting a WPF control. The active
 * workbook is analysed synchronously in the constructor, before the form is shown, and the result
 * is kept in Report; the controls receive data only when it is not null.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using BrateLin.Controls;
using BrateLin.Entities;
using BrateLin.Managers;

namespace BrateLin.Forms
{
    /// <summary>
    /// Анализ веса файла активной книги: части файла и листы
    /// </summary>
    public class FileAnalysisForm : BaseForm
    {
        /// <summary>
        /// Результат анализа (null, если сохранённый файл книги прочитать не удалось)
        /// </summary>
        public FileAnalysisReport Report { get; }

        public FileAnalysisForm()
        {
            Text = "Анализ веса файла";
            ShowIcon = false;
            Size = new Size(720, 520);
            ScreenLocation(0, 0, 0, 0);
            KeyPreview = true;
            // KeyPreview routes key presses to the form before its controls, so Escape closes it.
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };

            // The path comes from CalculationManager.ExApp, so that application must be set before
            // the form is created.
            Report = FileAnalysisCalculator.CalculateAllValues(CalculationManager.ExApp.ActiveWorkbook.FullName);
            ShowReport();
        }

        private void ShowReport()
        {
            var fileControl = new FileAnalysisControl(this);
            var sheetsControl = new SheetsAnalysisControl(this);
            // With a null report both tabs are still added, just empty.
            if (Report != null)
            {
                fileControl.SetData(Report);
                sheetsControl.SetSheets(Report.sheetsStats);
            }

            var tabs = new TabControl { Dock = DockStyle.Fill };
            var fileTab = new TabPage("Файл");
            fileTab.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = fileControl });
            var sheetsTab = new TabPage("Листы");
            sheetsTab.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = sheetsControl });
            tabs.TabPages.Add(fileTab);
            tabs.TabPages.Add(sheetsTab);
            Controls.Add(tabs);
        }
    }
}
