/*
 * A WPF user control that shows a tree of FormulaNode items and mirrors the tree selection onto
 * Excel. Each selection change records the selected index and raises OnFormulaNodeChanged with the
 * first selected node. RestoreAndPaint resolves the selected nodes' locations to Excel ranges,
 * activating their workbook and sheet, and hands the combined ranges to FCFormManager to paint and
 * select; the cell at _rootLocation is painted separately through PaintRootNode. UpdateTree swaps
 * in a new model and carries over expanded nodes and the selection only when the new tree has the
 * same shape as the old one. Window_Closing releases the painting manager and restores sheet
 * visibility.
 */
using BrateLin.Entities;
using BrateLin.Entities.FormatConditionsBlock;
using BrateLin.Forms.Tree;
using BrateLin.Managers;
using BrateLin.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace BrateLin.Controls
{
    /// <summary>
    /// Interaction logic for InfluenceFormulaControl.xaml
    /// </summary>
    public partial class InfluenceFormulaControl : UserControl
    {
        private System.Windows.Forms.Form _form;
        /// <summary>
        /// Excel application used to turn location links into ranges and to union ranges.
        /// </summary>
        private Application _exApp;
        /// <summary>
        /// Paints and selects ranges in Excel; RestoreAndPaint resets it before each repaint and
        /// Window_Closing releases it.
        /// </summary>
        private FCFormManager _fcFormManager;
        /// <summary>
        /// Cell of the root formula; null unless the four-argument constructor is used, in which
        /// case PaintRootNode paints it instead of the normal paint range.
        /// </summary>
        private Location _rootLocation;
        /// <summary>
        /// Tree index saved on each non-empty selection change; UpdateTree reapplies it after
        /// reloading a tree of the same shape.
        /// </summary>
        private int _selectedIndex;
        private bool _treeUpdated;
        /// <summary>
        /// Makes a range's worksheet visible before it is selected or painted, and restores default
        /// visibility when the window closes.
        /// </summary>
        private WorksheetsVisibilityManager _visibilityManager;

        /// <summary>
        /// Raised with the first selected FormulaNode, and only when the selection is not empty.
        /// </summary>
        public event Action<FormulaNode> OnFormulaNodeChanged;

        // This stores which nodes of the tree are expanded so that it can be restored after an update
        private NodeState _nodeState = new NodeState();

        /// <summary>
        /// Snapshot of one tree level: expandIndex holds the positions of expanded children,
        /// children holds a nested snapshot per child; e.g. a node whose second and third children
        /// are expanded gets expandIndex {1, 2}.
        /// </summary>
        class NodeState
        {
            /// <summary>
            /// Number of child snapshots, not of expanded children; UpdateTree uses it to tell
            /// whether an earlier tree was captured.
            /// </summary>
            public int Count
            {
                get
                {
                    return children.Count;
                }
            }
            public List<int> expandIndex = new List<int>();
            public List<NodeState> children = new List<NodeState>();
        }

        /// <summary>
        /// Leaves the tree without a model; the other constructors supply one.
        /// </summary>
        public InfluenceFormulaControl(System.Windows.Forms.Form form, Application exApp)
        {
            InitializeComponent();
            _form = form;
            _exApp = exApp;
            _fcFormManager = new FCFormManager();
            _visibilityManager = new WorksheetsVisibilityManager();
            _tree.PreviewKeyDown += Tree_PreviewKeyDown;
        }

        /// <summary>
        /// The node becomes the single top-level item under the model's hidden root and starts
        /// expanded.
        /// </summary>
        public InfluenceFormulaControl(System.Windows.Forms.Form form, Application exApp, FormulaNode node) : this(form, exApp)
        {
            var model = new InfluenceFormulaModel();
            model.Root.Children.Add(node);
            _tree.Model = model;

            if (_tree.Nodes.Count > 0)
            {
                var childNode = _tree.Nodes[0];
                if (childNode != null)
                {
                    childNode.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// _rootLocation is set only after the chained constructors have finished, so it is still
        /// null while they run.
        /// </summary>
        public InfluenceFormulaControl(System.Windows.Forms.Form form, Application exApp, Location rootLocation, FormulaNode node) : this(form, exApp, node)
        {
            _rootLocation = rootLocation;
        }

        public void SetActiveTreeUpdatedFlag()
        {
            _treeUpdated = true;
        }
        /// <summary>
        /// Up on the first item and Down on the last item are marked handled, so the tree's own key
        /// handling never receives them at the ends of the list.
        /// </summary>
        private void Tree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                var item = _tree.SelectedItem;
                if (item != null)
                {
                    if (_tree.Items[0] == item)
                    {
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == Key.Down)
            {
                var item = _tree.SelectedItem;
                if (item != null)
                {
                    if (_tree.Items[_tree.Items.Count - 1] == item)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
        /// <summary>
        /// An expanded node whose direct children are all expanded has its whole subtree collapsed;
        /// any other selected node gets its whole subtree expanded.
        /// </summary>
        public void ExpandCollapseNode()
        {
            if (_tree.SelectedNode == null) return;
            if (_tree.SelectedNode.IsExpanded)
            {
                if (CheckingExpandChilds(_tree.SelectedNode))
                {
                    CollapseChild(_tree.SelectedNode);
                }
                else
                {
                    ExpandChild(_tree.SelectedNode);
                }
            }
            else
            {
                ExpandChild(_tree.SelectedNode);
            }
        }
        /// <summary>
        /// Looks only at direct children, so a node with no children counts as fully expanded.
        /// </summary>
        public bool CheckingExpandChilds(TreeNode node)
        {
            foreach (var child in node.Children)
            {
                if (!child.IsExpanded)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Recurses through every level, so the recursion depth equals the depth of the subtree.
        /// </summary>
        public void ExpandChild(TreeNode node)
        {
            node.IsExpanded = true;
            foreach (TreeNode child in node.Children)
            {
                ExpandChild(child);
            }
        }
        public void CollapseChild(TreeNode node)
        {
            node.IsExpanded = false;
            foreach (TreeNode child in node.Children)
            {
                CollapseChild(child);
            }
        }

        public void Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SendSelectedNode();
        }

        /// <summary>
        /// The first PaintAndSelect call, with null ranges, runs before any new ranges are built.
        /// New ranges are built only when the first selected node is a leaf or has its own
        /// location, so a grouping node without a location paints nothing further.
        /// </summary>
        public void RestoreAndPaint()
        {
            // Tags that are not FormulaNode become null entries, which NodePreprocessing skips.
            var selectedNodes = _tree.SelectedNodes?.ToList().ConvertAll(x => x?.Tag as FormulaNode);
            if (selectedNodes == null || selectedNodes.Count == 0)
                return;

            _fcFormManager.PaintAndSelect(null, null, SettingsManager.InfluenceCellColorSet);
            Range combineRangeSelect, combineRangePaint;
            var firstNode = selectedNodes[0];
            if (firstNode.Children.Count == 0 || firstNode.Location != null)
            {
                NodePreprocessing(out combineRangeSelect, out combineRangePaint, selectedNodes);
                _fcFormManager.PaintAndSelect(combineRangeSelect, combineRangePaint, SettingsManager.InfluenceCellColorSet);
            }
        }

        /// <summary>
        /// Stops descending at the first node that has a location, so only the topmost located
        /// nodes are collected; a located child of a located node is not added.
        /// </summary>
        private static void CollectNodesWithLocation(FormulaNode node, List<FormulaNode> result)
        {
            if (node.Location != null)
            {
                result.Add(node);
                return;
            }
            foreach (var child in node.Children)
                CollectNodesWithLocation(child, result);
        }

        private void SendSelectedNode()
        {
            var selectedNodes = _tree.SelectedNodes?.ToList().ConvertAll(x => x?.Tag as FormulaNode);
            if (selectedNodes == null || selectedNodes.Count == 0)
                return;

            _selectedIndex = _tree.SelectedIndex;
            OnFormulaNodeChanged?.Invoke(selectedNodes[0]);
        }

        /// <summary>
        /// Ranges that cannot be resolved are skipped. Each resolved node's workbook and sheet are
        /// activated, so Excel ends on the sheet of the last resolved node. Example: nodes at
        /// Sheet1!A1, Sheet1!B2 and Sheet2!C3 give A1 and B2 united, which C3 then replaces, so
        /// both results hold only C3.
        /// </summary>
        private void NodePreprocessing(out Range combineRangeSelect, out Range combineRangePaint, List<FormulaNode> nodes)
        {
            combineRangeSelect = null;
            combineRangePaint = null;
            foreach (var node in nodes)
            {
                if (node != null && node.Location != null)
                {
                    Range rangeToSelect;
                    try
                    {
                        // A bad link or a failing visibility check throws here, and the node is
                        // skipped before anything is activated.
                        rangeToSelect = _exApp.Range[node.Location.ExcelPathStyleLink];
                        _visibilityManager.MainVisibleCheck(rangeToSelect.Worksheet);
                    }
                    catch
                    {
                        continue;
                    }
                    Workbook anotherWorkbook = null;
                    // A worksheet's Parent is its workbook; the as-cast yields null for anything
                    // else.
                    if (rangeToSelect.Worksheet.Parent != null)
                    {
                        anotherWorkbook = (rangeToSelect.Worksheet.Parent as Workbook);
                    }
                    if (anotherWorkbook != null && anotherWorkbook != CalculationManager.ExApp.ActiveWorkbook)
                    {
                        anotherWorkbook.Activate();
                    }
                    if (rangeToSelect.Worksheet != CalculationManager.ExApp.ActiveSheet)
                    {
                        rangeToSelect.Worksheet.Activate();
                    }

                    // Объединяются только диапазоны одного листа: выделяется лист, активированный последним
                    combineRangeSelect = combineRangeSelect == null || combineRangeSelect.Worksheet != rangeToSelect.Worksheet ? rangeToSelect : _exApp.Union(combineRangeSelect, rangeToSelect);
                    // The root cell still joins the selection union but is kept out of the paint
                    // union, so it keeps the root colouring.
                    if (_rootLocation == null || !_rootLocation.Equals(node.Location))
                    {
                        combineRangePaint = combineRangePaint == null || combineRangePaint.Worksheet != rangeToSelect.Worksheet ? rangeToSelect : _exApp.Union(combineRangePaint, rangeToSelect);
                    }
                    else if (_rootLocation != null || _rootLocation.Equals(node.Location))
                    {
                        PaintRootNode();
                    }
                }
            }
        }

        /// <summary>
        /// Appends every descendant of the given nodes to the caller's list, then looks only at
        /// ranges on the same worksheet and workbook as the root. A failure to resolve any link,
        /// including a null _rootLocation, ends the whole loop, leaving whatever has been built so
        /// far. The selection keeps only the first qualifying range, while the paint range unites
        /// all of them.
        /// </summary>
        private void FullNodePreprocessing(out Range combineRangeSelect, out Range combineRangePaint, List<FormulaNode> nodes)
        {
            combineRangeSelect = null;
            combineRangePaint = null;
            //Recursive adding child nodes to parent list.
            var tmpList = Traverse(nodes.SelectMany(x => x.Children)).ToList();
            nodes.AddRange(tmpList);
            foreach (var node in nodes)
            {
                if (node != null && node.Location != null)
                {
                    Range range, rootRange;
                    try
                    {
                        range = _exApp.Range[node.Location.ExcelPathStyleLink];
                        rootRange = _exApp.Range[_rootLocation.ExcelPathStyleLink];
                    }
                    catch
                    {
                        return;
                    }
                    // Only a range on the same worksheet object as the root, in the same parent
                    // workbook, gets past the next two conditions.
                    var flag = (range.Worksheet != rootRange.Worksheet);
                    if (!flag)
                    {
                        if (!(flag || range.Worksheet.Parent != rootRange.Worksheet.Parent))
                        {
                            // nodes.Count is taken after the descendants were appended, so it is 1
                            // only for a single node with no children.
                            if (range.Worksheet.Name == _rootLocation.WorksheetName || nodes.Count <= 1)
                            {
                                combineRangeSelect = combineRangeSelect == null ? range : combineRangeSelect;
                            }
                            if (_rootLocation == null || !_rootLocation.Equals(node.Location))
                            {
                                if (range.Worksheet.Name == _rootLocation.WorksheetName || nodes.Count <= 1)
                                {
                                    combineRangePaint = combineRangePaint == null ? range : _exApp.Union(combineRangePaint, range);
                                }
                            }
                            else if (_rootLocation != null || _rootLocation.Equals(node.Location))
                            {
                                var anotherWorkbook = (range.Worksheet.Parent as Workbook);
                                if (anotherWorkbook != null && anotherWorkbook != CalculationManager.ExApp.ActiveWorkbook)
                                {
                                    anotherWorkbook.Activate();
                                }
                                if (range.Worksheet != CalculationManager.ExApp.ActiveSheet)
                                {
                                    range.Worksheet.Activate();
                                }
                                PaintRootNode();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Iterative depth-first walk with an explicit stack, evaluated lazily. Each node is
        /// yielded before its children, and later siblings come out first: for source [A, B] the
        /// order is B, B's subtree, then A. Null Children lists are skipped.
        /// </summary>
        IEnumerable<FormulaNode> Traverse(IEnumerable<FormulaNode> source)
        {
            var stack = new Stack<FormulaNode>(source);

            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;

                if (node.Children != null)
                {
                    foreach (var n in node.Children)
                        stack.Push(n);
                }
            }
        }
        /// <summary>
        /// Does nothing unless highlighting is switched on in settings and a root location exists;
        /// the sheet is made visible before painting, and errors from a bad link are not caught
        /// here.
        /// </summary>
        private void PaintRootNode()
        {
            if (SettingsManager.HighlitingCellsSet && _rootLocation != null)
            {
                var rangeToPoint = _exApp.Range[_rootLocation.ExcelPathStyleLink];
                _visibilityManager.MainVisibleCheck(rangeToPoint.Worksheet);
                _fcFormManager.PaintRoot(rangeToPoint);
            }
        }
        /// <summary>
        /// The snapshot must be taken before the model is replaced, because the old TreeNodes
        /// belong to the old model. Expanded states and selection are restored only when
        /// IsStructureEqual holds; otherwise only the top node's expanded state is applied.
        /// </summary>
        public void UpdateTree(FormulaNode newNode)
        {
            #region Update tree 2
            var model = new InfluenceFormulaModel();
            model.Root.Children.Add(newNode);

            //Save old tree state
            _nodeState = new NodeState();
            if (_tree.Nodes.Count > 0)
            {
                var childNode = _tree.Nodes[0];
                if (childNode != null)
                {
                    _nodeState.children.Add(SaveTreeState(childNode));
                    // The top node's own expanded flag is kept in the outer snapshot at position
                    // 0.
                    if (childNode.IsExpanded) _nodeState.expandIndex.Add(0);
                }
            }

            // Requires the current model to be an InfluenceFormulaModel with at least one root
            // child, and must be read before the model is swapped.
            var oldTree = ((InfluenceFormulaModel)_tree.Model).Root.Children[0];

            //Assign new tree model, expand 
            _tree.Model = model;
            if (_tree.Nodes.Count > 0)
            {
                var childNode = _tree.Nodes[0];
                if (childNode != null)
                {
                    // With no earlier snapshot, for example when the tree was empty, the top node
                    // is expanded by default.
                    if (_nodeState.Count > 0) childNode.IsExpanded = _nodeState.expandIndex.Contains(0);
                    else childNode.IsExpanded = true;
                    if (IsStructureEqual(newNode, oldTree))
                    {
                        try
                        {
                            LoadTreeState(childNode, _nodeState.children[0]);
                        }
                        catch (Exception)
                        {
                            // A snapshot that does not fit the new tree throws while loading; the
                            // selection is then left as the new model set it.
                            return;
                        }
                        // Reapplies the index saved by SendSelectedNode and hands the selected
                        // node to PendingFocusNode after focusing the tree.
                        _tree.SelectedIndex = _selectedIndex;
                        var selectedNode = _tree.SelectedNode;
                        _tree.Focus();
                        _tree.PendingFocusNode = selectedNode;
                    }
                }
            }
            #endregion

        }
        /// <summary>
        /// Save Current tree state (IsExpanded feature)
        /// </summary>
        /// <param name="treeNode"></param>
        /// <returns></returns>
        private NodeState SaveTreeState(TreeNode treeNode)
        {
            // expandIndex records the position in Nodes, while children gets an entry only for
            // each non-null node.
            var nodeState = new NodeState();
            if (treeNode.Nodes != null && treeNode.Nodes.Count > 0)
            {
                for (int i = 0; i < treeNode.Nodes.Count; i++)
                {
                    var node = treeNode.Nodes[i];
                    if (node != null)
                    {
                        nodeState.children.Add(SaveTreeState(node));
                        if (node.IsExpanded) nodeState.expandIndex.Add(i);
                    }
                }
            }
            return nodeState;
        }
        /// <summary>
        /// Checking that they are equal
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="nodeState"></param>
        /// <returns></returns>
        private bool EqualTreeState(TreeNode treeNode, NodeState nodeState)
        {
            // Compares only shape: null-ness and child counts at every level, not expanded flags.
            // After the first two checks, nodeState is non-null whenever Nodes is.
            if ((treeNode.Nodes == null) != (nodeState == null))
            {
                return false;
            }

            if (treeNode.Nodes == null)
            {
                return true;
            }
            if (treeNode.Nodes.Count != nodeState?.Count)
            {
                return false;
            }

            bool equals = true;
            for (int i = 0; i < treeNode.Nodes.Count; i++)
                equals = equals && EqualTreeState(treeNode.Nodes[i], nodeState.children[i]);
            return equals;
        }

        /// <summary>
        /// Load state of the tree to new Tree (IsExpanded feature)
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="nodeState"></param>
        private void LoadTreeState(TreeNode treeNode, NodeState nodeState)
        {
            // Only ever sets nodes to expanded and never collapses any. A snapshot with fewer
            // children than the tree throws on the index, which UpdateTree catches.
            if (treeNode.Nodes != null && treeNode.Nodes.Count > 0)
            {
                for (int i = 0; i < treeNode.Nodes.Count; i++)
                {
                    var node = treeNode.Nodes[i];
                    if (node != null)
                    {
                        if (nodeState.expandIndex.Contains(i)) node.IsExpanded = true;
                        LoadTreeState(node, nodeState.children[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Compares only child counts at every level, not node contents, so a tree whose formulas
        /// changed but kept its shape counts as equal and keeps its expanded nodes.
        /// </summary>
        private static bool IsStructureEqual(FormulaNode newTree, FormulaNode oldTree)
        {
            if (newTree.Children.Count != oldTree.Children.Count)
            {
                return false;
            }
            for (int i = 0; i < newTree.Children.Count; i++)
            {
                if (!IsStructureEqual(newTree.Children[i], oldTree.Children[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The root is painted first, then RestoreAndPaint resets the painting and repaints the
        /// selected cells.
        /// </summary>
        public void Window_Activated()
        {
            PaintRootNode();
            RestoreAndPaint();
        }

        public void SetFocus()
        {
            // Requires at least one top-level node; an empty tree throws here.
            _tree.Nodes[0].IsSelected = true;
            _tree.SelectedIndex = 0;
        }

        public void SetEnabled(bool state)
        {
            this.IsEnabled = state;
        }

        /// <summary>
        /// This method be executed when window is close
        /// </summary>
        public void Window_Closing()
        {
            // Each cleanup step swallows its own COM errors, so a failure in the first step does
            // not skip restoring visibility.
            try
            {
                _fcFormManager.DeleteManager();
            }
            catch (System.Runtime.InteropServices.COMException) { }

            try
            {
                _visibilityManager.RestoreDefaultVisibility();
            }
            catch (System.Runtime.InteropServices.COMException) { }
        }

        /// <summary>
        /// Widths are applied by position: extra values are ignored, columns without a value keep
        /// their width, and a view that is not a GridView is left unchanged.
        /// </summary>
        public void LoadSizeColumns(double[] sizeColumns)
        {
            if (_tree.View is not System.Windows.Controls.GridView gv)
                return;

            for (int i = 0; i < gv.Columns.Count; i++)
            {
                if (i >= sizeColumns.Length)
                    break;

                gv.Columns[i].Width = sizeColumns[i];
            }
        }

        /// <summary>
        /// Returns an empty array for a view that is not a GridView; LoadSizeColumns treats that
        /// array as changing nothing.
        /// </summary>
        public double[] SaveSizeColumns()
        {
            if (_tree.View is not System.Windows.Controls.GridView gv)
                return Array.Empty<double>();

            return gv.Columns.Select(x => x.Width).ToArray();
        }
    }
}
