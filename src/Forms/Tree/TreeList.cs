/*
 * Shows an ITreeModel as a flat WPF ListView. Each row is a TreeNode, and expanding or collapsing
 * a node inserts or removes its visible descendants in the rows right after it. Setting Model
 * builds the top-level nodes from GetChildren(null) and resets the rows. A node's children are
 * created the first time Nodes is read and then cached, so later model changes below that node are
 * not seen. Left and Right keys collapse or expand the selected node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrateLin.Forms.Tree
{
    /// <summary>
    /// Модель дерева: дети узла (null - корень) и есть ли они
    /// </summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);
        bool HasChildren(object parent);
    }

    /// <summary>
    /// Строка дерева: элемент модели (Tag), уровень вложенности и раскрытие
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList _tree;
        private List<TreeNode> _nodes;
        private bool _isExpanded;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            _tree = tree;
            Parent = parent;
            Tag = tag;
            // Level counts from 0 at the top; for example, a grandchild of a top node gets Level 2
            // and an Indent of 32 units.
            Level = parent == null ? 0 : parent.Level + 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; }
        public TreeNode Parent { get; }
        public int Level { get; }
        public Thickness Indent => new Thickness(Level * 16, 0, 0, 0);
        public bool HasChildren => _tree.Model.HasChildren(Tag);

        /// <summary>
        /// Дочерние узлы (создаются при первом обращении)
        /// </summary>
        public IList<TreeNode> Nodes => _nodes ??= _tree.Model.GetChildren(Tag).Cast<object>().Select(c => new TreeNode(_tree, this, c)).ToList();

        public IEnumerable<TreeNode> Children => Nodes;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Setting the same value again does nothing, so rows are never inserted twice.
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                _tree.OnExpandedChanged(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        public bool IsSelected
        {
            get => _tree.SelectedItems.Contains(this);
            set
            {
                // Setting true makes this node the one SelectedItem, which replaces any
                // multi-selection; setting false removes only this node.
                if (value)
                    _tree.SelectedItem = this;
                else
                    _tree.SelectedItems.Remove(this);
            }
        }

        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            // A collapsed node yields nothing; an expanded one yields its children depth-first,
            // recursing into expanded ones, which is the order its rows take.
            if (!_isExpanded)
                yield break;
            foreach (var node in Nodes)
            {
                yield return node;
                foreach (var descendant in node.VisibleDescendants())
                    yield return descendant;
            }
        }
    }

    /// <summary>
    /// Список, показывающий модель как раскрываемое дерево: строки - видимые узлы
    /// </summary>
    public class TreeList : ListView
    {
        private readonly ObservableCollection<TreeNode> _rows = new ObservableCollection<TreeNode>();
        private ITreeModel _model;
        private ReadOnlyCollection<TreeNode> _nodes = new ReadOnlyCollection<TreeNode>(new List<TreeNode>());

        public TreeList()
        {
            ItemsSource = _rows;
            SelectionMode = SelectionMode.Extended;
        }

        public ITreeModel Model
        {
            get => _model;
            set
            {
                _model = value;
                _rows.Clear();
                // All earlier nodes, with their expansion state, are discarded and the model's
                // roots are built anew.
                _nodes = new ReadOnlyCollection<TreeNode>(_model.GetChildren(null).Cast<object>().Select(c => new TreeNode(this, null, c)).ToList());
                foreach (var node in _nodes)
                    _rows.Add(node);
            }
        }

        /// <summary>
        /// Узлы верхнего уровня
        /// </summary>
        public ReadOnlyCollection<TreeNode> Nodes => _nodes;

        public TreeNode SelectedNode => SelectedItem as TreeNode;

        public IEnumerable<TreeNode> SelectedNodes => SelectedItems.Cast<TreeNode>();

        /// <summary>
        /// Узел, который получит фокус, когда его строка будет создана
        /// </summary>
        public TreeNode PendingFocusNode { get; set; }

        internal void OnExpandedChanged(TreeNode node)
        {
            int index = _rows.IndexOf(node);
            // A node whose row is not shown, under a collapsed ancestor, changes no rows; its
            // descendants appear later when that ancestor expands, because VisibleDescendants
            // follows the stored flag.
            if (index < 0)
                return;
            if (node.IsExpanded)
            {
                // ++index puts each descendant directly after the previous one; for example, a
                // node at row 3 with two visible children gets them at rows 4 and 5.
                foreach (var descendant in node.VisibleDescendants())
                    _rows.Insert(++index, descendant);
            }
            else
            {
                // The rows after the node that are deeper than it are exactly its shown
                // descendants, because they sit together right after it.
                while (index + 1 < _rows.Count && _rows[index + 1].Level > node.Level)
                    _rows.RemoveAt(index + 1);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SelectedNode != null && (e.Key == Key.Right || e.Key == Key.Left))
            {
                // The key is marked handled so that the ListView does not also act on it.
                SelectedNode.IsExpanded = e.Key == Key.Right;
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // The container exists only after the generator has created the row, so focusing is
            // tried on each items change until it succeeds, then cleared.
            if (PendingFocusNode != null && ItemContainerGenerator.ContainerFromItem(PendingFocusNode) is ListViewItem item)
            {
                item.Focus();
                PendingFocusNode = null;
            }
        }
    }
}
