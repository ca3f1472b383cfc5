using BrateLin.Forms.Tree;
using System.Collections;
using System.Collections.ObjectModel;

namespace BrateLin.Models
{
    using BrateLin.Entities;

    internal class InfluenceFormulaModel : ITreeModel
    {
        public FormulaNode Root { get; set; }

        public InfluenceFormulaModel()
        {
            Root = new FormulaNode();
        }

        /// <summary>
        /// A null parent stands for the top level and is replaced by Root; a non-FormulaNode yields
        /// an empty list rather than null.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            if (parent == null) { parent = Root; }

            var node = parent as FormulaNode;

            return node?.Children ?? new ObservableCollection<FormulaNode>();
        }

        public bool HasChildren(object parent)
        {
            // True only for a FormulaNode whose Children is a non-empty ObservableCollection;
            // anything else gives false.
            if (parent is FormulaNode node && node.Children is ObservableCollection<FormulaNode> items)
            {
                return items.Count > 0;
            }

            return false;
        }
    }
}
