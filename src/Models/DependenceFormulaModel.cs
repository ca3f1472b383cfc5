/*
 * Presents a tree of CellNode objects through ITreeModel, and a null parent stands for the Root
 * built in the constructor.
 */
using BrateLin.Forms.Tree;
using System.Collections;
using System.Collections.ObjectModel;

namespace BrateLin.Models
{
    using BrateLin.Entities;

    internal class DependenceFormulaModel : ITreeModel
    {
        public CellNode Root { get; set; }

        public DependenceFormulaModel()
        {
            Root = new CellNode();
        }

        public IEnumerable GetChildren(object parent)
        {
            if (parent == null) { parent = Root; }

            var node = parent as CellNode;

            // A parent that is not a CellNode, or whose Children is null, yields a new empty
            // collection instead of null.
            return node?.Children ?? new ObservableCollection<CellNode>();
        }

        public bool HasChildren(object parent)
        {
            // Children count only when they are an ObservableCollection<CellNode>; any other
            // parent reports no children.
            if (parent is CellNode node && node.Children is ObservableCollection<CellNode> items)
        {
            return items.Count > 0;
        }

            return false;
        }
    }
}
