/*
 * Pastes the clipboard into the active Excel selection with paste-special, using options read from
 * SettingsManager. One lazily created instance is shared through Instance. ApplyInsertion reads
 * the selection from CalculationManager.ExApp, requires CSV text on the clipboard, and passes
 * GetOperation's arithmetic mode to PasteSpecial.
 */
using System;

using Excel = Microsoft.Office.Interop.Excel;

using BrateLin.Managers;

using System.Windows;
using System.Windows.Controls;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.Insertion
{
    public sealed class InsertionManager
    {
        private static readonly object lockObject = new object();
        private static InsertionManager instance;

        public static InsertionManager Instance 
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the instance
                // exists, and the inner test stops two threads that both passed the outer test
                // from each creating one.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new InsertionManager();
                        }
                    }
                }
                return instance;
            }
        }

        internal Excel.XlPasteSpecialOperation GetOperation()
        {
            // For example, "division" gives the divide operation; any other string, including
            // null, falls to the default.
            switch (SettingsManager.PasteOperation)
            {
                case ("addition"):
                    return Excel.XlPasteSpecialOperation.xlPasteSpecialOperationAdd;
                case ("subtraction"):
                    return Excel.XlPasteSpecialOperation.xlPasteSpecialOperationSubtract;
                case ("multiplication"):
                    return Excel.XlPasteSpecialOperation.xlPasteSpecialOperationMultiply;
                case ("division"):
                    return Excel.XlPasteSpecialOperation.xlPasteSpecialOperationDivide;
                default:
                    return Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone;
            }
        }

        public void ApplyInsertion()
        {
            Excel.Range selection = CalculationManager.ExApp.Selection as Excel.Range;
            // The as-cast yields null when the selection is not a cell range, so nothing is
            // pasted.
            if (selection == null) return;

            // Both text and CSV formats must be present; otherwise the method returns without
            // pasting.
            if (Clipboard.ContainsText() && Clipboard.ContainsData(DataFormats.CommaSeparatedValue))
            {
                selection.PasteSpecial(
                    SettingsManager.InsertionFormatSet,
                    GetOperation(),
                    SettingsManager.SkipEmptyCells,
                    SettingsManager.Transposition
                );
            }
            else
            {
                return;
            }
        }
    }
}
