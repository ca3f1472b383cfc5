/*
 * Hosts a WPF tree control that shows the parts of a formula for one root cell in Excel, with a
 * text box for the full formula and two buttons below it. When a tree node is selected, the form
 * highlights that node's span in the formula text. If the node points to another workbook, the
 * form may open that workbook and re-register itself with FormManager under that workbook's name.
 * The button captions act as the form's mode: "Ок"/"Ещё" while browsing and "Применить"/"Отменить"
 * while editing the formula. Column widths are cached when the form closes or hides, and a new
 * form copies size and widths from FormManager.AllWorkbooksLastForm. The form registers itself
 * with FormManager only through the new Show method, and unregisters while closing.
 */
using BrateLin.Controls;
using BrateLin.Entities;
using BrateLin.Managers;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace BrateLin.Forms
{
    public class InfluenceFormulaForm : BaseForm
    {
        /// <summary>
        /// The hosted tree. It is created in the constructor, and its OnFormulaNodeChanged event
        /// drives HandleFormulaNodeChanged.
        /// </summary>
        public readonly InfluenceFormulaControl _wpf;

        private Microsoft.Office.Interop.Excel.Application _exApp;
        private ExcelController _excelController;
        /// <summary>
        /// Starts true and becomes false only in Show. FormClosing and Hide set it back, and
        /// SizeColumns uses it to choose live or cached widths.
        /// </summary>
        private bool _isClosedOrHide = true;

        // Ширина столбцов
        private double[] _sizeColumns = Array.Empty<double>();
         
        /// <summary>
        /// While the form is shown this asks the tree for its current widths. Otherwise, or if the
        /// tree is null, it returns the array cached by FormClosing or Hide, so a closed form can
        /// still pass its widths to the next form.
        /// </summary>
        public double[] SizeColumns
        {
            get
            {
                return _isClosedOrHide ? _sizeColumns :
                    _wpf?.SaveSizeColumns() ?? _sizeColumns;
            }
        }

        // Условия на состояния узла
        private FormulaNode? _currentNode;
        /// <summary>
        /// Name of the workbook this form is registered under in FormManager. It starts as the
        /// active workbook's name and is passed to AddForm, Remove and RewriteFormPrimalParent, so
        /// it must change together with each re-registration.
        /// </summary>
        private string _primalParent { get; set; }
        /// <summary>
        /// Set together with the two flags below by SetNodeTypeFlags for the selected node, and
        /// read when the "Ещё" menu opens to enable its items.
        /// </summary>
        private bool _isCellNode;
        private bool _isRangeNode;
        private bool _isFilePathNode;

        /// <summary>
        /// Last formula text set through SetRichTextBoxText. It is the baseline that cancel
        /// restores and that apply sends as the old formula.
        /// </summary>
        private string _rtbFullFormula = string.Empty;

        /// <summary>
        /// File locations the user has already been asked to open, recorded for both answers, so
        /// each location is prompted for at most once per form; List.Contains finds them by
        /// FileLocation's equality.
        /// </summary>
        private List<FileLocation> _isAskedOpen = new List<FileLocation>();
        /// <summary>
        /// When false, refresh does not touch Excel and apply discards the edited text.
        /// </summary>
        public bool IsRootCellAccessible = true;

        public Location RootCellLocation { get; set; }

        /// <summary>
        /// Extra X and Y shift, in pixels, given to a new form opened over the last form of the
        /// same workbook.
        /// </summary>
        private const int _newFormOffset = 25;

        public InfluenceFormulaForm(Microsoft.Office.Interop.Excel.Application exApp, Location rootLocation, FormulaNode node)
        {
            HideInTaskBar();
            HideInTaskList();
            
            // Must run before InitializeCustomButtonWithMenu, because the designer code creates
            // moreButton and acceptButton.
            InitializeComponent();

            InitializeCustomButtonWithMenu();

            KeyPreview = true;

            RootCellLocation = rootLocation;

            _wpf = new InfluenceFormulaControl(this, exApp, rootLocation, node);
            _wpf.OnFormulaNodeChanged += HandleFormulaNodeChanged;
            _wpf.MinWidth = 0;

            _exApp = exApp;
            _excelController = new ExcelController(exApp);
            _primalParent = _exApp.ActiveWorkbook.Name;

            // Row 0 takes all spare height for the tree, row 1 sizes to the formula box, and row 2
            // is fixed at the accept button's height plus 10, for example 48 + 10 = 58.
            var container = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Padding = new Padding(5, 5, 5, 0),
            };
            container.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            container.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            container.RowStyles.Add(new RowStyle(SizeType.Absolute, acceptButton.Height + 10));
            Controls.Add(container);
 
            var elementHost = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = _wpf,
                TabIndex = 0
            };
            // Escape is handled here as well as in KeyDown, so that it closes the form while focus
            // is inside the hosted WPF tree.
            elementHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp; 
            container.Controls.Add(elementHost, 0, 0);
 
            // Adding the designer's text box to the table moves it out of the form's own Controls
            // into row 1.
            container.Controls.Add(fullFormulaRtb, 0, 1);
 
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0, 5, 0, 5),
            };
            buttonPanel.Controls.Add(moreButton);
            buttonPanel.Controls.Add(acceptButton);
            container.Controls.Add(buttonPanel, 0, 2);

            StartPosition = FormStartPosition.Manual;

            // For example, if the last form sits at (100, 200) and is also the last form for this
            // workbook, this calls ScreenLocation(100, 200, 25, 25). A last form from another
            // workbook gives offsets of 0.
            if (FormManager.AllWorkbooksLastForm != null)
            {
                var activeForm = FormManager.AllWorkbooksLastForm;

                Size = activeForm.Size;
                _sizeColumns = activeForm.SizeColumns;
                _wpf.LoadSizeColumns(_sizeColumns);

                int newFormOffset = activeForm == FormManager.GetLastFormForWorkbook(_excelController.Workbook.Name) ? _newFormOffset : 0;
                ScreenLocation(activeForm.Location.X, activeForm.Location.Y, newFormOffset, newFormOffset);
            }
            else
            {
                ScreenLocation(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Builds the "Ещё" drop-down menu. Each item calls a private action method, and enabled
        /// states are recomputed from the node flags each time the menu opens.
        /// </summary>
        private void InitializeCustomButtonWithMenu()
        {
            var contextMenu = new ContextMenuStrip();

            var editFormulaItem = new ToolStripMenuItem("Редактировать формулу",
                image: null, (s, e) => EditFormula());
            var explorePrecedentsItem = new ToolStripMenuItem("Влияющие",
                image: null, (s, e) => CreateInfluence());
            var exploreDependenceItem = new ToolStripMenuItem("Зависимые",
                image: null, (s, e) => CreateDependence());
            var openFileItem = new ToolStripMenuItem("Открыть файл",
                image: null, (s, e) => OpenFile());
            var refreshTreeItem = new ToolStripMenuItem("Обновить дерево",
                image: null, (s, e) => RefreshTree());
            var ToggleExpandCollapseItem = new ToolStripMenuItem("Раскрыть/скрыть всё",
                image: null, (s, e) => ToggleExpandCollapse());


            contextMenu.Items.Add(editFormulaItem);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(explorePrecedentsItem);
            contextMenu.Items.Add(exploreDependenceItem);
            contextMenu.Items.Add(openFileItem);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(refreshTreeItem);
            contextMenu.Items.Add(ToggleExpandCollapseItem);

            // The button caption selects the action: "Ещё" opens the menu below the button, and
            // "Отменить", set by EditFormula, cancels editing.
            moreButton.Click += (s, e) =>
            {
                if (moreButton.Text == "Ещё")
                {
                    explorePrecedentsItem.Enabled = _isCellNode && !_isFilePathNode;
                    exploreDependenceItem.Enabled = (_isCellNode || _isRangeNode) && !_isFilePathNode;
                    // _currentNode is read only after _isFilePathNode is true. That flag is set
                    // only after a non-null node has been stored, so the short-circuit keeps this
                    // from reading a null node.
                    openFileItem.Enabled = _isFilePathNode && _currentNode.Location.FileLocation.FilePath != "";

                    contextMenu.Show(moreButton, new Point(0, moreButton.Height));
                }
                else if (moreButton.Text == "Отменить")
                {
                    CancelEdition();
                }
            };
        }

        /// <summary>
        /// Hides Form.Show, so calling Show through a Form or BaseForm reference skips the
        /// registration and focus steps. The form is added to FormManager under _primalParent
        /// before it becomes visible.
        /// </summary>
        public new void Show()
        {
            SetDefaultExcelWindow();
            FormManager.AddForm(this, _primalParent);

            base.Show();

            _isClosedOrHide = false;
            _wpf?.Window_Activated();
            _wpf?.SetFocus();
        }

        private void InfluenceFormulaForm_Activated(object sender, EventArgs e)
        {
            _wpf?.Window_Activated();
        }

        private void InfluenceFormulaForm_Deactivate(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closes on Escape released inside the WPF tree. This routes through FormClosing like any
        /// other close.
        /// </summary>
        private void WpfElement_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// With KeyPreview set in the constructor, this sees Escape before the focused WinForms
        /// control does.
        /// </summary>
        private void InfluenceFormulaForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Widths are cached before the tree's Window_Closing runs, so SizeColumns still returns
        /// them after the form is gone. The form is then removed under its current workbook name
        /// and focus returns to Excel.
        /// </summary>
        private void InfluenceFormulaForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _isClosedOrHide = true;
            _sizeColumns = _wpf?.SaveSizeColumns() ?? Array.Empty<double>();
            _wpf?.Window_Closing();
            FormManager.Remove(this, _primalParent);

            ActivateExcelWindow();
        }

        /// <summary>
        /// Saves the widths like closing does, but the form stays registered in FormManager and
        /// Excel is not activated.
        /// </summary>
        public new void Hide()
        {
            _isClosedOrHide = true;
            _sizeColumns = _wpf?.SaveSizeColumns() ?? Array.Empty<double>();
            _wpf?.Window_Closing();

            base.Hide();
        }

        /// <summary>
        /// Null nodes are ignored and leave the previous state in place. Otherwise the node is
        /// stored, its flags are set and its span is highlighted before ownership is handled. If a
        /// file-path node's workbook is not open and is not opened, the method returns after
        /// highlighting, with no repaint and no ownership change.
        /// </summary>
        private void HandleFormulaNodeChanged(FormulaNode? node)
        {
            if (node == null)
            {
                return;
            }

            _currentNode = node;
            SetNodeTypeFlags(node);
            HighlightingFullFormula(node.StartIndex, node.Length);

            // Определение книги владельца
            if (_isFilePathNode)
            {
                if (CheckAndOpenExcelFile(node))
                {
                    _wpf.RestoreAndPaint();
                    base.UpdateOwnerToActiveWindow();

                    FormManager.RewriteFormPrimalParent(this, _primalParent, node.Location.FileLocation.FileName);
                    _primalParent = node.Location.FileLocation.FileName;

                    // Rebuilds the tree only when the node has a real path and the root cell can
                    // be reached.
                    if (!string.IsNullOrEmpty(node.Location.FileLocation.FilePath) && IsRootCellAccessible)
                    {
                        ExcelCommands.UpdateInfluenceTree(_excelController, RootCellLocation, _primalParent);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // The brackets are stripped before storing, so "[Book1.xlsx]" is registered as
                // "Book1.xlsx".
                if (node.Location != null && _primalParent != node.Location.WorkbookName)
                {
                    RestorePrimalOwner();
                    FormManager.RewriteFormPrimalParent(this, _primalParent, node.Location.WorkbookName.TrimStart('[').TrimEnd(']'));
                    _primalParent = node.Location.WorkbookName.TrimStart('[').TrimEnd(']');
                }
                _wpf.RestoreAndPaint();
            }
        }

        /// <summary>
        /// "CellLink" and "Range" exclude each other, but IsFilePath is checked on its own, so a
        /// node can be both a cell link and a file path. A null node clears all three flags.
        /// </summary>
        private void SetNodeTypeFlags(FormulaNode? node)
        {
            if (node != null && node.Type == "CellLink")
            {
                _isCellNode = true;
            }
            else
            {
                _isCellNode = false;
            }

            if (node != null && node.Type == "Range")
            {
                _isRangeNode = true;
            }
            else
            {
                _isRangeNode = false;
            }

            if (node != null && node.IsFilePath)
            {
                _isFilePathNode = true;
            }
            else
            {
                _isFilePathNode = false;
            }
        }

        /// <summary>
        /// Returns true when a workbook with a matching full path or name, ignoring case, is
        /// already open. Otherwise it gives up silently when the location was already asked about
        /// or has an empty path. Else it prompts once and records the answer. Any exception from
        /// enumerating or opening is shown in a dialog and yields false.
        /// </summary>
        public bool CheckAndOpenExcelFile(FormulaNode node)
        {
            string fileName = node.Location.FileLocation.FullFilePathName;

            try
            {
                foreach (Microsoft.Office.Interop.Excel.Workbook openedWorkbook in _exApp.Workbooks)
                {
                    if (openedWorkbook.FullName.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                        openedWorkbook.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                if (_isAskedOpen.Contains(node.Location.FileLocation) ||
                    node.Location.FileLocation.FilePath == "")
                {
                    return false;
                }

                if (System.Windows.MessageBox.Show($"Открыть файл {node.Location.FileLocation.FileName}?",
                    "Открытие файла",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK)
                {
                    _exApp.Workbooks.Open(fileName);
                    _isAskedOpen.Add(node.Location.FileLocation);
                    return true;
                }
                else
                {
                    _isAskedOpen.Add(node.Location.FileLocation);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Открытие файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Used by the explicit "Открыть файл" command: same open-workbook check, but it opens with
        /// no prompt and does not consult or update _isAskedOpen.
        /// </summary>
        public bool CheckAndOpenExcelFile(FileLocation fileLocation)
        {
            string fileName = fileLocation.FullFilePathName;

            try
            {
                foreach (Microsoft.Office.Interop.Excel.Workbook openedWorkbook in _exApp.Workbooks)
                {
                    if (openedWorkbook.FullName.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                        openedWorkbook.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                _exApp.Workbooks.Open(fileName);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Открытие файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as the file-path branch of HandleFormulaNodeChanged for the
        /// selected node, and adds Activate so this form comes back to the front.
        /// </summary>
        private void OpenFile()
        {
            if (_currentNode == null)
            {
                return;
            }

            if (CheckAndOpenExcelFile(_currentNode.Location.FileLocation))
            {
                _wpf.RestoreAndPaint();
                base.UpdateOwnerToActiveWindow();

                FormManager.RewriteFormPrimalParent(this, _primalParent, _currentNode.Location.FileLocation.FileName);
                _primalParent = _currentNode.Location.FileLocation.FileName;

                Activate();

                if (!string.IsNullOrEmpty(_currentNode.Location.FileLocation.FilePath) && IsRootCellAccessible)
                {
                    ExcelCommands.UpdateInfluenceTree(_excelController, RootCellLocation, _primalParent);
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Updates both the visible text and the cached baseline used by cancel and apply.
        /// </summary>
        public void SetRichTextBoxText(string fullFormula)
        {
            fullFormulaRtb.Text = fullFormula;
            _rtbFullFormula = fullFormula;
        }

        /// <summary>
        /// Returns the cached baseline, not any unapplied edits in the box.
        /// </summary>
        public string GetFormula()
        {
            return _rtbFullFormula;
        }

        /// <summary>
        /// Перестраивает дерево по текущей формуле корневой ячейки
        /// </summary>
        public async void UpdateInfluenceTree()
        {
            // Async void: the caller continues at the first await, and the tree and text are
            // replaced only after BuildInfluenceTree completes.
            var cell = _exApp.Range[RootCellLocation.ExcelPathStyleLink];
            var (root, formulaText) = await ExcelCommands.BuildInfluenceTree(_exApp, cell);
            SetNewRootTree(root);
            SetRichTextBoxText(formulaText);
        }

        /// <summary>
        /// Записывает отредактированную формулу в корневую ячейку и перестраивает дерево
        /// </summary>
        public void UpdateInfluenceFormulaTree()
        {
            var cell = _exApp.Range[RootCellLocation.ExcelPathStyleLink];
            // Writes with FormulaLocal when the local formula language setting is on, and with
            // Formula otherwise, then rebuilds from the cell.
            if (SettingsManager.LocalFormulaLanguageSet)
                cell.FormulaLocal = fullFormulaRtb.Text;
            else
                cell.Formula = fullFormulaRtb.Text;
            UpdateInfluenceTree();
        }

        public void SetNewRootTree(FormulaNode node)
        {
            _wpf.UpdateTree(node);
        }

        public void SetActiveTreeUpdatedFlag()
        {
            _wpf.SetActiveTreeUpdatedFlag();
        }

        private void ToggleExpandCollapse()
        {
            _wpf.ExpandCollapseNode();
        }

        /// <summary>
        /// Enters edit mode: the tree is disabled and the captions change, which switches what both
        /// button handlers do.
        /// </summary>
        private void EditFormula()
        {
            _wpf.SetEnabled(false);
            fullFormulaRtb.ReadOnly = false;
            
            acceptButton.Text = "Применить";
            moreButton.Text = "Отменить";

            fullFormulaRtb.Focus();
        }

        /// <summary>
        /// Leaves edit mode and discards edits by restoring the cached formula text.
        /// </summary>
        public void CancelEdition()
        {
            _wpf?.SetEnabled(true);
            fullFormulaRtb.ReadOnly = true;

            acceptButton.Text = "Ок";
            moreButton.Text = "Ещё";
            fullFormulaRtb.Text = _rtbFullFormula;
        }

        private void CreateInfluence()
        {
            // Excel is activated first so that the shortcut is sent to the Excel window, not to
            // this form.
            ActivateExcelWindow();
            ExcelCommands.CallShortCutCreateInfluence();
        }

        private void CreateDependence()
        {
            ActivateExcelWindow();
            ExcelCommands.CallShortCutCreateDepend();
        }

        private void RefreshTree()
        {
            if (IsRootCellAccessible)
            {
                ExcelCommands.UpdateInfluenceTree(_excelController, RootCellLocation, _primalParent);
            }
        }

        /// <summary>
        /// Applies the edit through ExcelCommands with both the old and new formula text, or
        /// reverts the text when the root cell is unreachable. Either way it returns to browse
        /// mode.
        /// </summary>
        private void RefreshTreeWithFormula()
        {
            if (IsRootCellAccessible)
            {
                ExcelCommands.UpdateInfluenceFormulaTree(_excelController, RootCellLocation,
                    _rtbFullFormula, fullFormulaRtb.Text, _primalParent);
            }
            else
            {
                fullFormulaRtb.Text = _rtbFullFormula;
            }

            _wpf?.SetEnabled(true);
            fullFormulaRtb.ReadOnly = true;

            acceptButton.Text = "Ок";
            moreButton.Text = "Ещё";
        }

        /// <summary>
        /// Resets colors and font of the whole text to the box defaults, then collapses the
        /// selection to position 0.
        /// </summary>
        public void ClearHighlightingFullFormula()
        {
            fullFormulaRtb.SelectAll();
            fullFormulaRtb.SelectionBackColor = fullFormulaRtb.BackColor;
            fullFormulaRtb.SelectionColor = fullFormulaRtb.ForeColor;
            fullFormulaRtb.SelectionFont = fullFormulaRtb.Font;
            fullFormulaRtb.Select(0, 0);
        }

        /// <summary>
        /// Clears first so that only one span is highlighted. For example, start 3 and length 5
        /// highlight characters 3 through 7.
        /// </summary>
        private void HighlightingFullFormula(int startIndex, int length)
        {
            ClearHighlightingFullFormula();
            fullFormulaRtb.SelectionLength = 0;
            fullFormulaRtb.Select(startIndex, length);
            fullFormulaRtb.SelectionBackColor = Color.LightBlue;
        }

        /// <summary>
        /// "Ок" closes the form, and "Применить", set by EditFormula, applies the edited formula.
        /// </summary>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            if (acceptButton.Text == "Ок")
            {
                Close();
            }
            else if (acceptButton.Text == "Применить")
            {
                RefreshTreeWithFormula();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private RichTextBox fullFormulaRtb;
        private Button acceptButton;
        private Button moreButton;

        /// <summary>
        /// Designer layout; the constructor later moves these three controls into its table layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.fullFormulaRtb = new System.Windows.Forms.RichTextBox();
            this.acceptButton = new System.Windows.Forms.Button();
            this.moreButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // fullFormulaRtb
            // 
            this.fullFormulaRtb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fullFormulaRtb.AutoSize = true;
            this.fullFormulaRtb.Location = new System.Drawing.Point(18, 637);
            this.fullFormulaRtb.Name = "fullFormulaRtb";
            this.fullFormulaRtb.ReadOnly = true;
            this.fullFormulaRtb.Size = new System.Drawing.Size(1159, 249);
            this.fullFormulaRtb.TabIndex = 2;
            this.fullFormulaRtb.TabStop = false;
            this.fullFormulaRtb.Text = "";
            // 
            // acceptButton
            // 
            this.acceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.acceptButton.AutoSize = true;
            this.acceptButton.Location = new System.Drawing.Point(1048, 894);
            this.acceptButton.MinimumSize = new System.Drawing.Size(136, 48);
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new System.Drawing.Size(136, 48);
            this.acceptButton.TabIndex = 1;
            this.acceptButton.TabStop = false;
            this.acceptButton.Text = "Ок";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
            // 
            // moreButton
            // 
            this.moreButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.moreButton.AutoSize = true;
            this.moreButton.Location = new System.Drawing.Point(890, 894);
            this.moreButton.MinimumSize = new System.Drawing.Size(136, 48);
            this.moreButton.Name = "moreButton";
            this.moreButton.Size = new System.Drawing.Size(136, 48);
            this.moreButton.TabIndex = 2;
            this.moreButton.TabStop = false;
            this.moreButton.Text = "Ещё";
            this.moreButton.UseVisualStyleBackColor = true;
            // 
            // InfluenceFormulaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1197, 960);
            this.Controls.Add(this.acceptButton);
            this.Controls.Add(this.moreButton);
            this.Controls.Add(this.fullFormulaRtb);
            this.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.MinimumSize = new System.Drawing.Size(831, 554);
            this.Name = "InfluenceFormulaForm";
            this.ShowIcon = false;
            this.Text = "Влияющие";
            this.Activated += new System.EventHandler(this.InfluenceFormulaForm_Activated);
            this.Deactivate += new System.EventHandler(this.InfluenceFormulaForm_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InfluenceFormulaForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InfluenceFormulaForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion 
    }
}
