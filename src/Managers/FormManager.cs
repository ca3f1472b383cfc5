/*
 * Keeps a process-wide list of open formula windows, each paired with the name of the workbook it
 * belongs to, in the order added. Lookups filter by that name and window type and take the most
 * recently added match. The Close methods loop over a copy of the list, so entries removed during
 * Close do not break the loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrateLin.Entities;
using BrateLin.Forms;

namespace BrateLin.Managers
{
    /// <summary>
    /// Открытые окна формул (влияющие, зависимые) и книга-владелец каждого
    /// </summary>
    public static class FormManager
    {
        /// <summary>
        /// Not synchronized, and the same form can be added more than once.
        /// </summary>
        private static readonly List<KeyValuePair<Form, string>> _forms = new List<KeyValuePair<Form, string>>();

        /// <summary>
        /// Последнее открытое окно влияющих в любой книге (от него отсчитывается место нового окна)
        /// </summary>
        public static InfluenceFormulaForm AllWorkbooksLastForm => _forms.Select(f => f.Key).OfType<InfluenceFormulaForm>().LastOrDefault();

        public static InfluenceFormulaForm GetLastFormForWorkbook(string workbookName) =>
            _forms.Where(f => f.Value == workbookName).Select(f => f.Key).OfType<InfluenceFormulaForm>().LastOrDefault();

        public static void AddForm(Form form, string primalParent)
        {
            _forms.Add(new KeyValuePair<Form, string>(form, primalParent));
        }

        /// <summary>
        /// primalParent is not used: every entry for the form is removed, whichever workbook it was
        /// filed under.
        /// </summary>
        public static void Remove(Form form, string primalParent)
        {
            _forms.RemoveAll(f => f.Key == form);
        }

        /// <summary>
        /// Only the first entry for the form is rebound to newParent, and oldParent is not checked.
        /// </summary>
        public static void RewriteFormPrimalParent(Form form, string oldParent, string newParent)
        {
            int index = _forms.FindIndex(f => f.Key == form);
            if (index >= 0)
                _forms[index] = new KeyValuePair<Form, string>(form, newParent);
        }

        /// <summary>
        /// workbookName is not used; matching is by primalParent and by equality of the root cell
        /// location.
        /// </summary>
        public static InfluenceFormulaForm GetOpenedInfluenceForm(string workbookName, Location rootCellLocation, string primalParent) =>
            _forms.Where(f => f.Value == primalParent).Select(f => f.Key).OfType<InfluenceFormulaForm>()
                .LastOrDefault(f => Equals(f.RootCellLocation, rootCellLocation));

        /// <summary>
        /// Here workbookName is the owner name that is matched.
        /// </summary>
        public static DependenceFormulaForm GetOpenedDependForm(string workbookName, Location rootLocation) =>
            _forms.Where(f => f.Value == workbookName).Select(f => f.Key).OfType<DependenceFormulaForm>()
                .LastOrDefault(f => Equals(f.RootLocation, rootLocation));

        /// <summary>
        /// Закрывает окна формул, открытые в книге
        /// </summary>
        public static void CloseAllFormsByCurrentWorkbook(string workbookName)
        {
            foreach (var form in _forms.Where(f => f.Value == workbookName).Select(f => f.Key).ToList())
                form.Close();
        }

        public static void CloseAllForms()
        {
            foreach (var form in _forms.Select(f => f.Key).ToList())
                form.Close();
        }
    }
}
