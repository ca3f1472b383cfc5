using System;

namespace BrateLin.Support
{
    /// <summary>
    /// Какие состояния Excel ExcelState переключает на время операции и восстанавливает после неё
    /// </summary>
    [Flags]
    public enum ExcelStateFlags
    {
        None = 0,
        /// <summary>
        /// Each value is its own bit so flags combine; All must list every flag.
        /// </summary>
        ScreenUpdating = 1,
        DisplayAlerts = 2,
        EnableEvents = 4,
        ManualCalculation = 8,
        WaitCursor = 16,
        All = ScreenUpdating | DisplayAlerts | EnableEvents | ManualCalculation | WaitCursor
    }
}
