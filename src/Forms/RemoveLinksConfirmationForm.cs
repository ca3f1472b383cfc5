/*
 * Lists the workbooks a book links to and, on confirmation, closes itself and runs the macro that
 * removes external links; Cancel only closes it. Callers fill ListLinks, and every change to that
 * collection rebuilds the list box from Links, which takes each node's ShortName and drops
 * repeats.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using BrateLin.Entities;

namespace BrateLin.Forms
{
    /// <summary>
    /// Подтверждение удаления внешних связей: список книг, на которые ссылается книга
    /// </summary>
    public class RemoveLinksConfirmationForm : BaseForm
    {
        private readonly ListBox _linksListBox = new ListBox { Width = 420, Height = 160 };

        public ObservableCollection<FormulaNode> ListLinks { get; } = new ObservableCollection<FormulaNode>();

        /// <summary>
        /// Книги из списка, без повторов
        /// </summary>
        public string[] Links => ListLinks.Select(l => l.ShortName).Distinct().ToArray();

        public RemoveLinksConfirmationForm()
        {
            Text = "Удаление внешних связей";
            HideInTaskBar();

            var confirmButton = new Button { Text = "Удалить связи", AutoSize = true };
            var cancelButton = new Button { Text = "Отмена", AutoSize = true, DialogResult = DialogResult.Cancel };
            confirmButton.Click += (s, e) => Confirm();
            cancelButton.Click += (s, e) => Close();
            CancelButton = cancelButton;

            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(confirmButton);
            buttons.Controls.Add(cancelButton);
            var panel = DialogLayout();
            panel.Controls.Add(new Label { Text = "Книга ссылается на файлы:", AutoSize = true });
            panel.Controls.Add(_linksListBox);
            panel.Controls.Add(buttons);

            ListLinks.CollectionChanged += (s, e) =>
            {
                // The whole list is rebuilt on each change, so several nodes from the same book
                // show as one row.
                _linksListBox.Items.Clear();
                _linksListBox.Items.AddRange(Links);
            };
        }

        /// <summary>
        /// Удаляет связи и закрывает окно
        /// </summary>
        public void Confirm()
        {
            // The window is closed before the macro runs, so it is already gone while links are
            // being removed.
            Close();
            MacrosLib.RemoveExternalLinksMacro();
        }
    }
}
