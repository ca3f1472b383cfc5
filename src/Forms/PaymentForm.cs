/*
 * Runs one licence purchase in a dialog. On Load it asks PaymentService for an invoice, shows the
 * invoice number, amount and payment link, then starts a timer that polls the payment status. Each
 * tick calls CheckPaymentAsync, which waits until an invoice exists and skips while an earlier
 * check is still running. When the server reports payment, the returned key goes to the onPaid
 * callback, and the form closes with DialogResult.OK only if activation succeeds. API errors only
 * change the status text, and the timer stops when the form closes or is disposed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrateLin.Services;

namespace BrateLin.Forms
{
    /// <summary>
    /// Оплата лицензии: создаёт счёт, показывает адрес оплаты и ждёт оплаты; оплаченный ключ передаёт дальше
    /// </summary>
    internal sealed class PaymentForm : BaseForm
    {
        private readonly PaymentService _paymentService;
        private readonly Func<string, Task<bool>> _onPaid;
        private readonly int _amount;
        private readonly string _description;
        private readonly string _mac;
        private readonly Timer _statusTimer = new Timer();
        private readonly Label _statusLabel = new Label { AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(0, 0, 0, 8) };
        private readonly LinkLabel _paymentLink = new LinkLabel { AutoSize = true, MaximumSize = new Size(420, 0), Visible = false };
        /// <summary>
        /// True while a status request is being awaited. Async Tick handlers return at their first
        /// await, so the timer can fire again meanwhile, and this flag stops a second request.
        /// </summary>
        private bool _checking;

        public long InvId { get; private set; }
        public string PaymentUrl { get; private set; }
        public bool Paid { get; private set; }
        public string StatusText => _statusLabel.Text;

        public PaymentForm(PaymentService paymentService, Func<string, Task<bool>> onPaid, int amount, string description, string mac, TimeSpan? pollInterval)
        {
            _paymentService = paymentService;
            _onPaid = onPaid;
            _amount = amount;
            _description = description;
            // With no MAC given, the machine's own address is used, and the same value goes to
            // both invoice creation and every status check.
            _mac = mac ?? LicenseManager.GetMacAddress();

            Text = "Оплата лицензии";
            ScreenLocation(0, 0, 0, 0);

            var cancelButton = new Button { Text = "Закрыть", AutoSize = true, DialogResult = DialogResult.Cancel };
            var panel = DialogLayout();
            panel.Controls.Add(_statusLabel);
            panel.Controls.Add(_paymentLink);
            panel.Controls.Add(cancelButton);
            CancelButton = cancelButton;

            _statusLabel.Text = "Создание счёта на оплату...";
            _paymentLink.LinkClicked += (s, e) => Process.Start(PaymentUrl);
            // The poll period defaults to 5 seconds; for example, TimeSpan.FromSeconds(2) gives an
            // Interval of 2000 ms, and the cast drops fractional milliseconds.
            _statusTimer.Interval = (int)(pollInterval ?? TimeSpan.FromSeconds(5)).TotalMilliseconds;
            _statusTimer.Tick += async (s, e) => await CheckPaymentAsync();
            Load += async (s, e) => await StartPaymentAsync();
            FormClosed += (s, e) => _statusTimer.Stop();
        }

        /// <summary>
        /// Создаёт счёт и начинает ждать оплаты
        /// </summary>
        internal async Task StartPaymentAsync()
        {
            try
            {
                var invoice = await _paymentService.InitPaymentAsync(_mac, _amount, _description);
                InvId = invoice.InvId;
                PaymentUrl = invoice.PaymentUrl;
                _statusLabel.Text = $"Счёт №{InvId} на {_amount} ₽ ожидает оплаты. Оплатите его по адресу:";
                _paymentLink.Text = PaymentUrl;
                _paymentLink.Visible = true;
                // Polling starts only after an invoice was created; if creation fails, the timer
                // never runs and the form just shows the error.
                _statusTimer.Start();
            }
            catch (PaymentApiException ex)
            {
                _statusLabel.Text = "Не удалось создать счёт: " + ex.Message;
            }
        }

        /// <summary>
        /// Спрашивает сервер, оплачен ли счёт; оплаченный ключ отдаёт на активацию
        /// </summary>
        internal async Task<bool> CheckPaymentAsync()
        {
            // InvId stays 0 until an invoice exists, and once Paid is set every later call returns
            // true at once, so onPaid is never called twice.
            if (InvId <= 0 || Paid || _checking)
                return Paid;

            _checking = true;
            try
            {
                var status = await _paymentService.CheckStatusAsync(InvId, _mac);
                if (!status.Paid)
                    return false;

                // Paid is set and the timer stopped before the callback is awaited, so ticks
                // during activation return early.
                Paid = true;
                _statusTimer.Stop();
                _statusLabel.Text = "Оплата получена. Активация ключа...";
                bool activated = await _onPaid(status.Key);
                _statusLabel.Text = activated ? "Лицензия активирована." : "Оплата получена, но ключ не активирован: " + status.Key;
                // IsDisposed covers a form that was closed while activation was being awaited.
                if (activated && !IsDisposed)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                // True means the payment was received, even when activation failed.
                return true;
            }
            catch (PaymentApiException ex)
            {
                _statusLabel.Text = "Ошибка проверки оплаты: " + ex.Message;
                return false;
            }
            finally
            {
                _checking = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _statusTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
