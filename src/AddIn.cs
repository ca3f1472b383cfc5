using BrateLin.Managers;
using BrateLin.Support;
using ExcelDna.Integration;

namespace BrateLin
{
    /// <summary>
    /// Запуск надстройки: Excel-DNA вызывает AutoOpen при загрузке
    /// </summary>
    public class AddIn : IExcelAddIn
    {
        public void AutoOpen()
        {
            CalculationManager.ExApp = MacrosLib.ExApp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            // Default settings are created before loading, so LoadSettings has a settings source
            // even on first run.
            SettingsManager.CreateDefaultSettingsIfNotExist();
            SettingsManager.LoadSettings(); // загружает настройки и назначает горячие клавиши
            ErrorHandler.Initialize();
        }

        public void AutoClose()
        {
        }
    }
}
