/*
 * Holds a cell's names, formula text and location, as FormulaNode.CopyBase builds it.
 */
namespace BrateLin.Entities
{
    public class RootCell
    {
        public string ShortName { get; set; } = string.Empty;
        public string FullName { get; set; }
        public string InnerFormula { get; set; }

        public Location Location { get; set; }
    }
}
