using System.Windows.Forms;

namespace BrateLin.Forms
{
    /// <summary>
    /// Короткое окно поиска: его показ и закрытие возвращают фокус окну Excel после прерванного поиска
    /// </summary>
    public class SearchpPopupForm : BaseForm
    {
        public SearchpPopupForm(Microsoft.Office.Interop.Excel.Application exApp, bool isSearching, string searchKey)
        {
            Name = searchKey;
            Text = "Поиск";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            AutoSize = true;
            HideInTaskBar();
            Controls.Add(new Label { AutoSize = true, Padding = new Padding(16), Text = isSearching ? "Идёт поиск..." : "Поиск остановлен" });
        }
    }
}
