/*
 * Provides two message windows on one dialog layout. The parameterless constructor makes an
 * auto-sized single-column dialog holding only the label; the error constructor chains to it,
 * moves the label into a scrolling panel and adds contact and comment fields, a screenshot option
 * and send and close buttons. SendReportAsync sends up to three steps through ApiClient, each only
 * after the previous one succeeded, all tied to the key the server returned, and shows the outcome
 * in the label.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrateLin.Support;

namespace BrateLin.Forms
{
    /// <summary>
    /// Окно сообщения: немодальное сообщение макроса или окно ошибки с отправкой отчёта разработчикам
    /// </summary>
    public class MessageBoxForm : BaseForm
    {
        /// <summary>
        /// Width is capped at 520 so text wraps; height 0 means no limit, so long text is bounded
        /// only by the scrolling panel in the error window.
        /// </summary>
        private readonly Label _label = new Label { AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(0, 0, 0, 8) };
        private readonly Exception _exception;
        private readonly TextBox _contactTextBox;
        private readonly TextBox _commentTextBox;
        private readonly CheckBox _screenshotCheckBox;
        private readonly Button _sendButton;

        /// <summary>
        /// Ключ отчёта, который вернул сервер
        /// </summary>
        public string ErrorKey { get; private set; }

        public string LabelText
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        /// <summary>
        /// Немодальное сообщение (текст - LabelText)
        /// </summary>
        public MessageBoxForm()
        {
            Text = "BrateLin";
            HideInTaskBar();
            DialogLayout().Controls.Add(_label);
        }

        /// <summary>
        /// Окно ошибки с возможностью отправить отчёт
        /// </summary>
        public MessageBoxForm(Exception exception, string text, string caption, string contact, string comment) : this()
        {
            _exception = exception;
            Text = caption;
            LabelText = text;
            ScreenLocation(0, 0, 0, 0);

            // Controls[0] is the panel DialogLayout added in the chained constructor, which has
            // already run.
            var panel = (FlowLayoutPanel)Controls[0];
            panel.Controls.Remove(_label); // длинное сообщение (стек вызовов) прокручивается, поля под ним видны
            // The label now sits in a plain Panel, which places children by Location rather than
            // flowing them.
            _label.Location = Point.Empty;
            // The fixed 540 width leaves room beside the 520 label for a scroll bar; height grows
            // to 300, then scrolls.
            panel.Controls.Add(new Panel { AutoScroll = true, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(540, 0), MaximumSize = new Size(540, 300), Controls = { _label } });
            _contactTextBox = new TextBox { Width = 520, Text = contact };
            _commentTextBox = new TextBox { Width = 520, Height = 60, Multiline = true, Text = comment };
            _screenshotCheckBox = new CheckBox { Text = "Приложить снимок экрана", AutoSize = true };
            _sendButton = new Button { Text = "Отправить отчёт", AutoSize = true };
            var closeButton = new Button { Text = "Закрыть", AutoSize = true, DialogResult = DialogResult.Cancel };
            panel.Controls.Add(new Label { Text = "Контакт для связи:", AutoSize = true });
            panel.Controls.Add(_contactTextBox);
            panel.Controls.Add(new Label { Text = "Что вы делали, когда произошла ошибка:", AutoSize = true });
            panel.Controls.Add(_commentTextBox);
            panel.Controls.Add(_screenshotCheckBox);
            panel.Controls.Add(_sendButton);
            panel.Controls.Add(closeButton);
            // Escape presses the close button.
            CancelButton = closeButton;
            _sendButton.Click += async (s, e) => await SendReportAsync();
        }

        /// <summary>
        /// Отправляет отчёт об ошибке, комментарий пользователя и снимок экрана
        /// </summary>
        public async Task<bool> SendReportAsync()
        {
            // Disabled while sending so a second click cannot start another report; re-enabled
            // only after a failure, allowing a retry.
            _sendButton.Enabled = false;
            ErrorKey = await ApiClient.Error_CreateError(_exception);
            // A null or empty key counts as failure and skips the remaining steps.
            bool sent = !string.IsNullOrEmpty(ErrorKey);
            // The user message goes out when either field has non-blank text, e.g. only a contact.
            if (sent && !string.IsNullOrWhiteSpace(_commentTextBox.Text + _contactTextBox.Text))
                sent = await ApiClient.Error_CreateUserMsg2(_contactTextBox.Text, _commentTextBox.Text, ErrorKey);
            if (sent && _screenshotCheckBox.Checked)
                sent = await ApiClient.Error_CreatePic(ErrorKey);

            // A failure at any step shows the same text; a retry starts again by creating a new
            // error record.
            LabelText = sent ? $"Отчёт отправлен, номер обращения: {ErrorKey}" : "Не удалось отправить отчёт. Попробуйте позже.";
            _sendButton.Enabled = !sent;
            return sent;
        }
    }
}
