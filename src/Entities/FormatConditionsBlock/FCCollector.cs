/*
 * Removes expression-type conditional formats from Excel ranges through COM interop, recognising
 * its own conditions by a Formula1 of "=" plus an integer and by StopIfTrue being set. Both public
 * entry points first check whether the range's worksheet is the active sheet. If it is not, they
 * activate that worksheet, do the removal, then reactivate the sheet that was active before.
 * CancelFC removes at most one condition that matches the selected range and colour.
 * EmergencyRemovalOfAllPainting removes every match, optionally only those with a given fill
 * colour.
 */
using BrateLin.Managers;
using System;
using System.Diagnostics;
using System.Drawing;

namespace BrateLin.Entities.FormatConditionsBlock;

/// <summary>
/// Класс для управления коллекцией условного форматирования
/// </summary>
public static class FCCollector
{
    /// <summary>
    /// Убираем условное форматирование
    /// </summary>
    public static void CancelFC(FCData fcData, int formulaValue)
    {
        // A missing selection means there is nothing to cancel, so the method returns silently.
        if (fcData.SelectedRange == null) { return; }

        try
        {
            // Off-sheet ranges go through the variant that switches the active sheet before the
            // removal.
            if (!CheckingForWorksheetActivity(fcData.SelectedRange))
            {
                CancelFCWithFocus(fcData, formulaValue);
                return;
            }

            CancelFCInner(fcData, formulaValue);
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException ||
                                   ex is InvalidCastException ||
                                   ex is NullReferenceException || 
                                   ex is InvalidOperationException)
        {

        }
    }

    /// <summary>
    /// Экстренное удаление всего условного форматирования
    /// </summary>
    public static void EmergencyRemovalOfAllPainting(Microsoft.Office.Interop.Excel.Range entireRange, int formulaValue, Color color = new Color())
    {
        if (entireRange == null) { return; }

        if (!CheckingForWorksheetActivity(entireRange))
        {
            EmergencyRemovalWithFocus(entireRange, formulaValue, color);
            return;
        }
        EmergencyRemovalInner(entireRange, formulaValue, color);
    }

    /// <summary>
    /// Only xlExpression conditions are ever inspected or deleted; all other condition types are
    /// left alone.
    /// </summary>
    private static readonly Microsoft.Office.Interop.Excel.XlFormatConditionType _FCType = Microsoft.Office.Interop.Excel.XlFormatConditionType.xlExpression;

    private static void EmergencyRemovalWithFocus(Microsoft.Office.Interop.Excel.Range entireRange, int formulaValue, Color color = new Color())
    {
        // The current sheet is captured before switching so it can be reactivated once the removal
        // is done.
        var activeSheet = CalculationManager.ExApp.ActiveSheet;
        FocusWorkingArea(entireRange);
        EmergencyRemovalInner(entireRange, formulaValue, color);
        activeSheet.Activate();
    }

    private static void EmergencyRemovalInner(Microsoft.Office.Interop.Excel.Range entireRange, int formulaValue, Color color = new Color())
    {
        if (entireRange == null) { return; }

        try
        {
            var coll = entireRange.FormatConditions;
            // The loop runs backwards because Delete shifts later indices down: with three
            // conditions, deleting number 2 moves number 3 into slot 2, which a forward loop would
            // skip.
            for (int i = coll.Count; i >= 1; i--)
            {
                if (coll[i].Type == (int)_FCType)
                {
                    Microsoft.Office.Interop.Excel.FormatCondition formatCondition = coll[i];
                    if (SimplifiedCheckOurFC(formatCondition, formulaValue))
                    {
                        // A default Color means no colour filter, so every formula match is
                        // deleted.
                        if (color == new Color()) { formatCondition.Delete(); continue; }

                        // ToOle gives the integer colour form that Interior.Color reports, so the
                        // two values can be compared directly.
                        if (formatCondition.Interior.Color == System.Drawing.ColorTranslator.ToOle(color))
                        {
                            formatCondition.Delete();
                        }
                    } //end of if
                }
            }
        }
        catch (Exception ex)
        {
            // The error is written to the console and swallowed, and any conditions deleted before
            // it stay deleted.
            Console.WriteLine(ex.ToString());
        }
    } //end of function


    /// <summary>
    /// Проверяем, является ли лист диапазона активным
    /// </summary>
    public static bool CheckingForWorksheetActivity(Microsoft.Office.Interop.Excel.Range range)
    {
        try
        {
            // If the COM call fails, the method returns true, so the caller works on the current
            // sheet without switching.
            return range.Worksheet == CalculationManager.ExApp.ActiveSheet;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            return true;
        }
    }

    /// <summary>
    /// Сфокусируемся на текущем листе
    /// запускаем блок кода
    /// потом переходим на выбранное значение где был фокус
    /// </summary>
    private static void CancelFCWithFocus(FCData fcData, int formulaValue)
    {
        var _excelApp = CalculationManager.ExApp;
        // The original ScreenUpdating value is restored in finally even when an exception is
        // rethrown. Sheet reactivation, however, happens only on success.
        bool screenUpdating = _excelApp.ScreenUpdating;
        var activeSheet = CalculationManager.ExApp.ActiveSheet;

        try
        {
            _excelApp.ScreenUpdating = false;
            FocusWorkingArea(fcData.SelectedRange);
            CancelFCInner(fcData, formulaValue);
            activeSheet.Activate();
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex, "Необработанная ошибка в CancelFCWithFocus");
            throw;
        }
        finally
        {
            _excelApp.ScreenUpdating = screenUpdating;
        }
    }

    /// <summary>
    /// Метод фокуса рабочей области
    /// </summary>
    /// <param name="range">Фокусируемый диапазон</param>
    private static void FocusWorkingArea(Microsoft.Office.Interop.Excel.Range range)
    {
        try
        {
            if (range != null)
            {
                // A COM failure here is ignored, and the removal then runs against whatever sheet
                // is active.
                range.Worksheet.Activate();
            }
        }
        catch (System.Runtime.InteropServices.COMException)
        {

        }
    }

    /// <summary>
    /// Метод отмены условного формотирования
    /// </summary>
    private static void CancelFCInner(FCData fCData, int formulaValue)
    {
        if (fCData.SelectedRange != null)
        {
            try
            {
                var formatConditions = fCData.SelectedRange.FormatConditions;
                dynamic count = formatConditions.Count;
                // First pass: if a matching condition covers a different area than the selection,
                // the caller's FCData.SelectedRange is replaced by that condition's whole
                // AppliesTo range. For example, a selection of B2 becomes A1:C3.
                for (int i = 1; i <= count; i++)
                {
                    if (formatConditions[i].Type == (int)_FCType)
                    {
                        dynamic fc = formatConditions[i];
                        if (CheckOurFC(fc, fCData, formulaValue) && fc.AppliesTo.Address != fCData.SelectedRange.Address)
                        {
                            fCData.SelectedRange = fc.AppliesTo;
                            break;
                        }
                    }
                }

                // The count is re-read because SelectedRange may now be a different range.
                // Deleting then stops at the first match, so one call removes at most one
                // condition.
                count = fCData.SelectedRange.FormatConditions.Count;
                for (int i = 1; i <= count; i++)
                {
                    dynamic fc = fCData.SelectedRange.FormatConditions[i];

                    if ((fc.Type == (int)_FCType) && CheckOurFC(fc, fCData, formulaValue))
                    {
                        fc.Delete();
                        break;
                    }
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Метод проверки на сделанное в ходе работы плагина условное форматирование
    /// </summary>
    private static bool CheckOurFC(Microsoft.Office.Interop.Excel.FormatCondition formatCondition, FCData fCData, int FormulaValue)
    {
        // Both addresses are wrapped in commas so a whole list item is matched: ",$A$1,$A$10,"
        // contains ",$A$10,", but ",$A$10," does not contain ",$A$1,". The colour must also match
        // and the formula must be exact, so a value of 5 requires "=5".
        if ((("," + formatCondition.AppliesTo.Address + ",").Contains("," + fCData.SelectedRange.Address + ",") && (formatCondition.Interior.Color == System.Drawing.ColorTranslator.ToOle(fCData.SelectedColor))) &&
            (formatCondition.Type == (int)_FCType) && (formatCondition.Formula1 == ("=" + FormulaValue.ToString())) && formatCondition.StopIfTrue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Метод упрощенной проверки условного форматирования
    /// </summary>
    private static bool SimplifiedCheckOurFC(Microsoft.Office.Interop.Excel.FormatCondition formatCondition, int FormulaValue)
    {
        // This check is the same as CheckOurFC but without the address and colour tests. It is
        // used when clearing a whole range.
        if ((formatCondition.Type == (int)_FCType) && (formatCondition.Formula1 == ("=" + FormulaValue.ToString())) && formatCondition.StopIfTrue)
        {
            return true;
        }
        return false;
    }
}
