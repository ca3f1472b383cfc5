/*
 * Shows an always-on-top waiting window with a progress bar and a Stop button that cancels the
 * given CancellationTokenSource. Worker threads report progress through the static
 * ProgressReporter, which queues each update onto the form's UI thread with BeginInvoke without
 * blocking the worker. Updates are dropped while no live form with a created handle is registered
 * in Form.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BrateLin.Forms
{
    /// <summary>
    /// "Загрузка, пожалуйста, ожидайте": ход долгой операции и её остановка
    /// </summary>
    public class ProgressForm : BaseForm
    {
        private readonly ProgressBar _progressBar = new ProgressBar { Width = 360, Height = 22 };
        private readonly Label _label = new Label { AutoSize = true, Text = "Загрузка, пожалуйста, ожидайте..." };

        public ProgressForm(CancellationTokenSource cts)
        {
            Text = "BrateLin";
            ControlBox = false;
            TopMost = true;
            HideInTaskBar();
            ScreenLocation(0, 0, 0, 0);

            var stopButton = new Button { Text = "Остановить", AutoSize = true };
            stopButton.Click += (s, e) =>
            {
                cts.Cancel();
                _label.Text = "Остановка...";
            };
            var panel = DialogLayout();
            panel.Controls.Add(_label);
            panel.Controls.Add(_progressBar);
            panel.Controls.Add(stopButton);
        }

        public void UpdateProgress(int done, int total, int found)
        {
            _progressBar.Maximum = total > 0 ? total : 1;
            // Maximum is kept at 1 or more and Value is clamped to 0..Maximum, because ProgressBar
            // throws on an out-of-range Value; for example, done 12 and total 10 give a full bar
            // while the label says 12 of 10.
            _progressBar.Value = done < 0 ? 0 : done > _progressBar.Maximum ? _progressBar.Maximum : done;
            _label.Text = $"Обработано: {done} из {total}. Найдено: {found}";
        }
    }

    /// <summary>
    /// Передаёт ход операции с рабочего потока на форму ожидания, если она показана
    /// </summary>
    public static class ProgressReporter
    {
        internal static ProgressForm Form { get; set; }

        public static void Update(int done, int total, int found, bool flag = false)
        {
            var form = Form;
            if (form == null || form.IsDisposed || !form.IsHandleCreated)
                return;
            form.BeginInvoke((MethodInvoker)(() => form.UpdateProgress(done, total, found)));
        }
    }
}
