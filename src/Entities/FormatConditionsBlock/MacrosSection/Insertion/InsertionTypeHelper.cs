/*
 * Holds a fixed lookup from each Excel paste type to a Russian-language description of what that
 * kind of paste inserts.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Insertion
{
    public static class InsertionTypeHelper
    {
        /// <summary>
        /// The collection initializer adds entries one by one with Add, so a repeated key here
        /// would throw an ArgumentException when the class is first used. The readonly modifier
        /// fixes only the reference, so entries can still be added or replaced at run time.
        /// </summary>
        public static readonly Dictionary<Excel.XlPasteType, string> FormatNames = new Dictionary<Excel.XlPasteType, string>
        {
            { Excel.XlPasteType.xlPasteAll, "Все будет вставлено" },
            { Excel.XlPasteType.xlPasteValues, "Значения вставляются" },
            { Excel.XlPasteType.xlPasteFormulas, "Формулы вставляются" },
            { Excel.XlPasteType.xlPasteFormulasAndNumberFormats, "Формулы и числовые форматы" },
            { Excel.XlPasteType.xlPasteFormats, "Скопированный исходный формат вставлен" },
            { Excel.XlPasteType.xlPasteAllExceptBorders, "Все, кроме границ, будет вставлено" },
            { Excel.XlPasteType.xlPasteAllMergingConditionalFormats, "Все будет вставлено, и условные форматы будут объединены" },
            { Excel.XlPasteType.xlPasteAllUsingSourceTheme, "Все будет вставлено с помощью темы источника" },
            { Excel.XlPasteType.xlPasteColumnWidths, "Вставляется ширина скопированного столбца" },
            { Excel.XlPasteType.xlPasteComments, "Примечания вставляются" },
            { Excel.XlPasteType.xlPasteValidation, "Проверки вставляются" },
            { Excel.XlPasteType.xlPasteValuesAndNumberFormats, "Значения и числовые форматы" }
        };
    }
}
