/*
 * Holds the rows of the weight analysis. The ObservableCollection reports added and removed rows,
 * but Sheet has no change notification, so set its values before adding the row.
 */
using System.Collections.ObjectModel;

namespace BrateLin.Models
{
    /// <summary>
    /// Листы книги в анализе веса
    /// </summary>
    public class SheetAnalisysModel
    {
        public ObservableCollection<Sheet> Sheets { get; } = new ObservableCollection<Sheet>();
    }

    /// <summary>
    /// Строка таблицы листов
    /// </summary>
    public class Sheet
    {
        public string Name { get; set; }
        public string SheetSize { get; set; }
        public string ChartsSize { get; set; }
        public string PicturesSize { get; set; }
        public string RowCountUntilTheEnd { get; set; }
        public string VisibleState { get; set; }
    }
}
