/*
 * Shows the tree of cells depending on the selection in a WPF control hosted in a tool window
 * without a taskbar entry. The control reports the chosen node through OnFormulaNodeChanged, kept
 * in CurrentNode. Show registers the form with FormManager under the name of the workbook active
 * at construction, and closing removes it under that name. Keys from the WinForms side and from
 * the WPF tree both reach OnKey: Escape closes, F5 rebuilds from RootLocation.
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
    /// Окно "Зависимые": дерево ячеек, зависящих от выделенных. F5 - обновить дерево
    /// </summary>
    public class DependenceFormulaForm : BaseForm
    {
        private readonly DependenceFormulaControl _wpf;
        private readonly ExcelController _excelController;
        private readonly string _primalParent;

        public Location RootLocation { get; }
        public CellNode CurrentNode { get; private set; }

        public DependenceFormulaForm(Microsoft.Office.Interop.Excel.Application exApp, Location rootLocation, CellNode root)
        {
            HideInTaskBar();
            HideInTaskList();
            Text = "Зависимые";
            ShowIcon = false;
            KeyPreview = true;
            Size = new Size(600, 450);
            ScreenLocation(0, 0, 0, 0);

            RootLocation = rootLocation;
            _excelController = new ExcelController(exApp);
            // Read once, so registration in Show and removal on close use the same key even if
            // another workbook becomes active.
            _primalParent = exApp.ActiveWorkbook.Name;

            _wpf = new DependenceFormulaControl(this, exApp, rootLocation, root);
            _wpf.OnFormulaNodeChanged += node => CurrentNode = node;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _wpf });

            Activated += (s, e) => _wpf.Window_Activated();
            // The WPF key is converted through its virtual-key code so both paths compare against
            // WinForms Keys values.
            _wpf.PreviewKeyUp += (s, e) => OnKey((Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key)); // фокус в дереве WPF
            KeyDown += (s, e) => OnKey(e.KeyCode);
            FormClosing += (s, e) =>
            {
                // On closing, the WPF control is notified first, then the form leaves FormManager,
                // then focus returns to the Excel window.
                _wpf.Window_Closing();
                FormManager.Remove(this, _primalParent);
                ActivateExcelWindow();
            };
        }

        private void OnKey(Keys key)
        {
            if (key == Keys.Escape)
                Close();
            else if (key == Keys.F5)
                ExcelCommands.UpdateDependTree(_excelController, RootLocation);
        }

        /// <summary>
        /// Declared with new, it hides BaseForm's Show: calling Show through a Form or BaseForm
        /// reference skips owner setup and registration.
        /// </summary>
        public new void Show()
        {
            SetDefaultExcelWindow();
            FormManager.AddForm(this, _primalParent);
            base.Show();
            _wpf.Window_Activated();
            _wpf.SetFocus();
        }

        /// <summary>
        /// Replaces the displayed tree in place, keeping the same window.
        /// </summary>
        public void SetNewRootTree(CellNode root)
        {
            _wpf.UpdateTree(root);
        }
    }
}
