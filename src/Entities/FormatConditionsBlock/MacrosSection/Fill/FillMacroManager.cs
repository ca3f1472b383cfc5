/*
 * Keeps the single list of ranges filled by the fill macro. AddFilling builds an FCData from the
 * range and the colour in SettingsManager, has GlobalFCManager set and then lift the format, and
 * stores the data so removal can pass the same object and value to CancelFC. Removal covers either
 * every entry or those on a given sheet or book.
 */
using System.Collections.Generic;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Fill
{
    /// <summary>
    /// Пометки ячеек, заполненных макросом "Заливка": правило форматирования с цветом FillColorSet
    /// </summary>
    public sealed class FillMacroManager
    {
        /// <summary>
        /// Passed unchanged to every SetFC, LiftFC and CancelFC call made here.
        /// </summary>
        private const int FormulaValue = -777;
        private readonly List<FCData> _fillings = new List<FCData>();

        public static FillMacroManager Instance { get; } = new FillMacroManager();

        private FillMacroManager()
        {
        }

        /// <summary>
        /// Помечает заполненные ячейки
        /// </summary>
        public void AddFilling(Range range)
        {
            var data = new FCData { SelectedRange = range, SelectedColor = SettingsManager.FillColorSet };
            GlobalFCManager.Instance.SetFC(data, FormulaValue);
            GlobalFCManager.Instance.LiftFC(data, FormulaValue);
            _fillings.Add(data);
        }

        /// <summary>
        /// Снимает все пометки заливки (формулы остаются)
        /// </summary>
        public void DeleteAllFillings()
        {
            foreach (var data in _fillings)
                GlobalFCManager.Instance.CancelFC(data, FormulaValue);
            _fillings.Clear();
        }

        /// <summary>
        /// Снимает пометки с удаляемого листа или закрываемой книги
        /// </summary>
        public void DeleteFillingsFromSpecificLocal(Worksheet worksheet, Workbook workbook)
        {
            // After RemoveAt the next entry moves into index i, so i steps back to avoid skipping
            // it.
            for (int i = 0; i < _fillings.Count; i++)
            {
                // A non-null worksheet takes precedence; the workbook is compared only when no
                // sheet is given.
                if (worksheet is not null ? GlobalFCManager.Instance.CompareRangeAndSheet(_fillings[i].SelectedRange, worksheet) : GlobalFCManager.Instance.CompareRangeAndBook(_fillings[i].SelectedRange, workbook))
                {
                    GlobalFCManager.Instance.CancelFC(_fillings[i], FormulaValue);
                    _fillings.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
