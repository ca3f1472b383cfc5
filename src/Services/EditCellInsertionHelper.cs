using Microsoft.Office.Interop.Excel;

namespace BrateLin.Services
{
    /// <summary>
    /// Ячейки, которые изменил макрос, и Excel, возвращённый пользователю для правки
    /// </summary>
    public sealed class EditCellInsertionHelper
    {
        /// <summary>
        /// cells is null when RequestAction is called without addresses.
        /// </summary>
        public EditCellInsertionHelper(Application application, string cells)
        {
            Application = application;
            Cells = cells;
        }

        public Application Application { get; }

        /// <summary>
        /// Адреса, затронутые макросом (новый диапазон и исходная ячейка)
        /// </summary>
        public string Cells { get; }
    }

    public static class EditCellInsertionHelperService
    {
        /// <summary>
        /// После макроса возвращает Excel в обычный режим правки ячеек
        /// </summary>
        public static EditCellInsertionHelper RequestAction(Application application, string cells = null)
        {
            // Restores screen redraw and user input that a macro may have switched off.
            application.ScreenUpdating = true;
            application.Interactive = true;
            return new EditCellInsertionHelper(application, cells);
        }
    }
}
