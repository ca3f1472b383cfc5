// Stand-in for the enums of Microsoft.Office.Interop.Excel: the members BrateLin uses, with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlMousePointer { xlDefault = -4143, xlWait = 2 }
    /// <summary>
    /// Only xlA1 is declared; Excel's enum also has xlR1C1.
    /// </summary>
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlCellType { xlCellTypeConstants = 2, xlCellTypeBlanks = 4, xlCellTypeAllValidation = -4174 }
    public enum XlSpecialCellsValue { xlNumbers = 1, xlTextValues = 2 }
    public enum XlFormatConditionType { xlExpression = 2 }
    public enum XlFormatConditionOperator { xlEqual = 3 }
    public enum XlPasteType
    {
        xlPasteAll = -4104, xlPasteValues = -4163, xlPasteFormulas = -4123, xlPasteFormats = -4122, xlPasteComments = -4144,
        xlPasteValidation = 6, xlPasteAllExceptBorders = 7, xlPasteColumnWidths = 8, xlPasteFormulasAndNumberFormats = 11,
        xlPasteValuesAndNumberFormats = 12, xlPasteAllUsingSourceTheme = 13, xlPasteAllMergingConditionalFormats = 14
    }
    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone = -4142, xlPasteSpecialOperationAdd = 2, xlPasteSpecialOperationSubtract = 3,
        xlPasteSpecialOperationMultiply = 4, xlPasteSpecialOperationDivide = 5
    }
    public enum XlLink { xlExcelLinks = 1 }
    public enum XlLinkType { xlLinkTypeExcelLinks = 1 }
}
