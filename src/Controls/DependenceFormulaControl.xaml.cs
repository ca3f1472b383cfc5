/*
 * Shows a tree of CellNode formula dependencies inside a Windows Forms host and mirrors the tree
 * selection onto the Excel workbook. Whenever the selection changes, the control raises
 * OnFormulaNodeChanged and resolves each selected node's Location to an Excel range. It then makes
 * that range's sheet visible and active, and has FCFormManager select and paint the ranges. The
 * optional root location is painted separately and left out of the dependency colouring.
 * Window_Closing must run last: it disposes the paint manager and restores the sheet visibility
 * that the visibility manager changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrateLin.Entities;
using BrateLin.Entities.FormatConditionsBlock;
using BrateLin.Forms.Tree;
using BrateLin.Managers;
using BrateLin.Models;
using WinForm = System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;

namespace BrateLin.Controls
{
    /// <summary>
    /// Логика взаимодействия для DependenceFormulaControl.xaml
    /// </summary>
    public partial class DependenceFormulaControl
    {
        /// <summary>
        /// Host form, closed by the OK button.
        /// </summary>
        private WinForm.Form _form;
        private Excel.Application _exApp;
        private FCFormManager _fcFormManager;
        /// <summary>
        /// Cell the tree was built for; it stays null unless the four-argument constructor is used.
        /// It is painted by PaintRootNode and skipped when dependency cells are coloured.
        /// </summary>
        private Location _rootLocation;
        private WorksheetsVisibilityManager _visibilityManager;
        public event Action<CellNode> OnFormulaNodeChanged;

        public DependenceFormulaControl(WinForm.Form form, Excel.Application exApp)
        {
            InitializeComponent();
            _form = form;
            _exApp = exApp;
            _fcFormManager = new FCFormManager();
            _visibilityManager = new WorksheetsVisibilityManager();
            _tree.PreviewKeyDown += Tree_PreviewKeyDown;
        }

        /// <summary>
        /// Wraps the given node as the only top-level child of a new model and expands it so its
        /// first level of dependencies is visible.
        /// </summary>
        public DependenceFormulaControl(WinForm.Form form, Excel.Application exApp, CellNode node) : this(form, exApp)
        {
            DependenceFormulaModel depTree = new DependenceFormulaModel();
            depTree.Root.Children.Add(node);
            _tree.Model = depTree;

            if (_tree.Nodes.Count > 0)
            {
                var node1 = _tree.Nodes[0];
                if (node1 != null)
                {
                    node1.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Builds a copy of the subtree, recursing before sorting so every level is ordered.
        /// Children are ordered by the digits in their names, then by the full name. Only Name,
        /// Depth, Location and Children are copied.
        /// </summary>
        private CellNode SortTree(CellNode root)
        {
            if (root == null)
            {
                return null;
            }

            var sortedRoot = new CellNode
            {
                Name = root.Name,
                Depth = root.Depth,
                Location = root.Location
            };

            var sortedChildren = root.Children
                .Select(child => SortTree(child))
                .OrderBy(child => ExtractNumber(child.Name))
                .ThenBy(child => child.Name)
                .ToList();

            sortedRoot.Children.AddRange(sortedChildren);

            return sortedRoot;
        }

        private int ExtractNumber(string name)
        {
            // Joins every digit in the name, wherever it appears: "B3C4" gives 34 and "A12" gives
            // 12.
            var numberPart = new string(name.Where(char.IsDigit).ToArray());
            // Names with no digits, or with a digit run too long for an int, get int.MaxValue and
            // so sort after all numbered names.
            return int.TryParse(numberPart, out var number) ? number : int.MaxValue;
        }

        /// <summary>
        /// Chains through the node constructor, so the root location is assigned only after the
        /// tree is built.
        /// </summary>
        public DependenceFormulaControl(WinForm.Form form, Excel.Application exApp, Location rootLocation, CellNode node) : this(form, exApp, node)
        {
            _rootLocation = rootLocation;
        }

        /// <summary>
        /// Marks Up on the first item and Down on the last item as handled, so these keys do
        /// nothing more once the selection is at either end of the list.
        /// </summary>
        private void Tree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                var selected = _tree.SelectedItem;
                if (selected != null && _tree.Items[0] == selected)
                {
                    e.Handled = true;
                }
            }
            if (e.Key == Key.Down)
            {
                var selected = _tree.SelectedItem;
                if (selected != null && _tree.Items[_tree.Items.Count - 1] == selected)
                {
                    e.Handled = true;
                }
            }
        }

        public void ExpandCollapseNode()
        {
            if (_tree.SelectedNode is null)
            {
                return;
            }

            if (_tree.SelectedNode.IsExpanded)
            {
                _tree.SelectedNode.IsExpanded = false;
            }
            else
            {
                _tree.SelectedNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Notifies listeners before repainting, so they see the new node even if painting fails
        /// partway.
        /// </summary>
        public void Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SendSelectedNode();
            RestoreAndPaint();
        }

        private void RestoreAndPaint()
        {
            NodePreprocessing(out Excel.Range combineRangeSelect, out Excel.Range combineRangeColor);
            _fcFormManager.PaintAndSelect(combineRangeSelect, combineRangeColor, SettingsManager.DependCellColorSet);
        }

        private void SendSelectedNode()
        {
            // Only the first selected node is reported; entries whose Tag is not a CellNode become
            // null.
            List<CellNode> selectedCellNode = _tree.SelectedNodes?.ToList().ConvertAll(x => x?.Tag as CellNode);
            if (selectedCellNode is null || selectedCellNode.Count == 0)
            {
                return;
            }

            OnFormulaNodeChanged?.Invoke(selectedCellNode[0]);
        }

        /// <summary>
        /// Подготовленные списки диапазонов рабочих листов для выделения и закраски ячеек
        /// </summary>
        /// <param name="combineRangeSelect">Диапазон для выделения ячеек</param>
        /// <param name="combineRangeColor">Диапазон для закраски</param>
        private void NodePreprocessing(out Excel.Range combineRangeSelect, out Excel.Range combineRangeColor)
        {
            combineRangeSelect = null;
            combineRangeColor = null;

            // Sheet activation and visibility changes happen here, not in the caller.
            List<CellNode> selectedCellNode = _tree.SelectedNodes?.ToList().ConvertAll(x => x?.Tag as CellNode);
            if (selectedCellNode is null || selectedCellNode.Count == 0)
            {
                return;
            }
            foreach (CellNode node in selectedCellNode)
            {
                if (node?.Location is null)
                {
                    continue;
                }

                Excel.Range range;
                try
                {
                    // A link that cannot be resolved, or a sheet whose visibility check throws,
                    // causes the node to be skipped rather than aborting the whole selection.
                    range = _exApp.Range[node.Location.ExcelPathStyleLink];
                    _visibilityManager.MainVisibleCheck(range.Worksheet);
                }
                catch
                {
                    continue;
                }

                // Each node's sheet is activated in turn, so the sheet of the last resolvable node
                // ends up active.
                if (range.Worksheet != _exApp.ActiveSheet)
                {
                    range.Worksheet.Activate();
                }

                // Ranges can only be unioned within one worksheet. When a node lies on a different
                // sheet, the combined range restarts from that node. For example, selecting A1 and
                // A2 on one sheet and then B5 on another leaves only B5.
                combineRangeSelect = combineRangeSelect == null || combineRangeSelect.Worksheet != range.Worksheet ? range : _exApp.Union(combineRangeSelect, range);

                // The root cell is painted by PaintRootNode, so it is excluded here and keeps its
                // own colour.
                if (_rootLocation is null || _rootLocation != node.Location)
                {
                    combineRangeColor = combineRangeColor == null || combineRangeColor.Worksheet != range.Worksheet ? range : _exApp.Union(combineRangeColor, range);
                }
            }
        }

        private void PaintRootNode()
        {
            // Only runs when highlighting is enabled in settings and a root location was supplied.
            if (SettingsManager.HighlitingCellsSet && _rootLocation != null)
            {
                var rangeRoot = _exApp.Range[_rootLocation.ExcelPathStyleLink];

                _visibilityManager.MainVisibleCheck(rangeRoot.Worksheet);

                _fcFormManager.PaintRoot(rangeRoot);
            }
        }
        /// <summary>
        /// Replaces the whole model, which discards the current selection and expansion state, then
        /// expands the new top-level node.
        /// </summary>
        public void UpdateTree(CellNode newNode)
        {
            DependenceFormulaModel depTree = new DependenceFormulaModel();
            depTree.Root.Children.Add(newNode);
            _tree.Model = depTree;

            if (_tree.Nodes.Count > 0)
            {
                var rootNode = _tree.Nodes[0];
                if (rootNode != null)
                {
                    rootNode.IsExpanded = true;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _form.Close();
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Flips the form-type setting whatever item was clicked, then shows the item's header to
        /// the user.
        /// </summary>
        private void MoreButtonItem_Click(object sender, RoutedEventArgs e)
        {
            SettingsManager.useWpfForms = !SettingsManager.useWpfForms;
            if (sender is MenuItem menuItem)
            {
                MessageBox.Show($"Вы выбрали: {menuItem.Header}");
            }
        }

        /// <summary>
        /// Paints the root first and then repaints the current selection, so the workbook colouring
        /// is restored whenever the window regains focus.
        /// </summary>
        public void Window_Activated()
        {
            PaintRootNode();
            RestoreAndPaint();
        }

        /// <summary>
        /// Undoes the painting and sheet visibility changes made while the window was open.
        /// </summary>
        public void Window_Closing()
        {
            _fcFormManager.DeleteManager();
            _visibilityManager.RestoreDefaultVisibility();
        }

        public void SetFocus()
        {
            // Selects the first row, which also fires Tree_SelectionChanged and paints it in
            // Excel.
            _tree.SelectedIndex = 0;
            this.Focus();
        }

        public void SetEnabled(bool state)
        {
            this.IsEnabled = state;
        }

        /// <summary>
        /// Applies widths by position. Extra widths are ignored, and columns without a stored width
        /// keep their current width.
        /// </summary>
        public void LoadSizeColumns(double[] sizeColumns)
        {
            if (_tree.View is not GridView grid)
            {
                return;
            }

            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (i >= sizeColumns.Length)
                {
                    break;
                }

                grid.Columns[i].Width = sizeColumns[i];
            }
        }

        /// <summary>
        /// Returns widths in column order, in the form LoadSizeColumns expects; if the view is not
        /// a GridView it returns an empty array.
        /// </summary>
        public double[] SaveSizeColumns()
        {
            if (_tree.View is not GridView grid)
            {
                return Array.Empty<double>();
            }

            return grid.Columns.Select(x => x.Width).ToArray();
        }
    }
}
