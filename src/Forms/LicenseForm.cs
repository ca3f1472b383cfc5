/*
 * Shows the license state and offers two ways to activate: typing a key or paying through a
 * separate payment dialog. On load, and again after a payment dialog closes, the form asks
 * LicenseManager for the license limits and writes them into the status labels. A list of three
 * strings (start date, end date, days left) is shared between refreshes, and its third entry
 * decides whether the license counts as active. ActivateLicenseKeyAsync is the single activation
 * path: the key button calls it with a success message, and the payment dialog calls it silently.
 */
using BrateLin.Managers;
using BrateLin.Services;
using BrateLin.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrateLin.Forms
{
    public partial class LicenseForm : BaseForm
    {
        private const int DefaultPaymentAmount = 100;
        private ProgressBar loadingProgressBar;
        private Label loadingLabel;
        private FlowLayoutPanel loadingFlowPanel;
        private readonly PaymentService _paymentService = new PaymentService();
        /// <summary>
        /// Index 0 is the start date, 1 the end date and 2 the remaining days. Each refresh
        /// replaces the whole list.
        /// </summary>
        private List<string> licenseDatesInfo = new List<string>();

        public LicenseForm()
        {
            InitializeComponent();
            ScreenLocation(0, 0, 0, 0);
            Load += LicenseForm_Load;
        }

        private async void LicenseForm_Load(object sender, EventArgs e)
        {
            // Locks the form to its current size so it cannot be resized.
            MinimumSize = MaximumSize = Size;
            link_lbl.Text = $"Получить ключ: бот в телеграме @ExampleKeyBot.";
            // Makes only characters 31 to 44 clickable. In this text, index 31 is the '@', and the
            // 14 characters from there cover the bot handle.
            link_lbl.LinkArea = new LinkArea(31, 14);
            await LoadLicenseInfoAsync();
        }

        /// <summary>
        /// The overlay content is built on the first call and reused afterwards; later calls only
        /// resize it. Both widths leave 24 pixels on each side to match the flow panel's side
        /// padding. With a 400-pixel overlay the label wraps at 352 and the bar is min(360, 352) =
        /// 352 wide.
        /// </summary>
        private void ShowLoadingIndicator()
        {
            if (loadingProgressBar == null)
            {
                loadingFlowPanel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.TopDown,
                    WrapContents = false,
                    AutoSize = false,
                    Padding = new Padding(24, 100, 24, 24)
                };

                loadingLabel = new Label
                {
                    Text = "Загрузка данных лицензии...",
                    AutoSize = true,
                    MaximumSize = new Size(loadingOverlayPanel.ClientSize.Width - 48, 0),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Margin = new Padding(0, 0, 0, 12)
                };

                loadingProgressBar = new ProgressBar
                {
                    Style = ProgressBarStyle.Marquee,
                    MarqueeAnimationSpeed = 30,
                    Width = Math.Min(360, loadingOverlayPanel.ClientSize.Width - 48),
                    Height = 22
                };

                loadingFlowPanel.Controls.Add(loadingLabel);
                loadingFlowPanel.Controls.Add(loadingProgressBar);
                loadingOverlayPanel.Controls.Add(loadingFlowPanel);
            }
            else
            {
                if (loadingLabel != null)
                {
                    loadingLabel.MaximumSize = new Size(loadingOverlayPanel.ClientSize.Width - 48, 0);
                }

                if (loadingProgressBar != null)
                {
                    loadingProgressBar.Width = Math.Min(360, loadingOverlayPanel.ClientSize.Width - 48);
                }
            }

            loadingOverlayPanel.Visible = true;
            // The overlay is added to Controls after the layout panel, so it has to be brought to
            // the front to cover it.
            loadingOverlayPanel.BringToFront();

            if (loadingProgressBar != null)
            {
                loadingProgressBar.Visible = true;
            }

            if (loadingLabel != null)
            {
                loadingLabel.Visible = true;
            }

            // Paints the overlay immediately, before the awaited license call returns.
            Refresh();
        }

        private void HideLoadingIndicator()
        {
            loadingOverlayPanel.Visible = false;
            if (loadingProgressBar != null)
            {
                loadingProgressBar.Visible = false;
            }

            if (loadingLabel != null)
            {
                loadingLabel.Visible = false;
            }
        }

        private async Task LoadLicenseInfoAsync()
        {
            // The overlay is shown only when the connection check fails, and the same flag decides
            // whether to hide it again.
            bool hasInternet = await LicenseManager.HasInternetConnection();
            if (!hasInternet)
            {
                Invoke(new Action(ShowLoadingIndicator));
            }

            try
            {
                await RefreshLicenseInfoAsync();
            }
            finally
            {
                if (!hasInternet)
                {
                    Invoke(new Action(HideLoadingIndicator));
                }
            }
        }

        private async void ActivateButton_Click(object sender, EventArgs e)
        {
            // Text shorter than 20 characters is rejected before any license call is made.
            if (KeyTextBox.Text.Length < 20)
            {
                MessageBoxManager.ShowMessageBox(this, "Неверный ключ лицензии.", "Лицензия", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            await ActivateLicenseKeyAsync(KeyTextBox.Text, true);
        }

        private async void PayButton_Click(object sender, EventArgs e)
        {
            // The callback lets the payment dialog activate the key it receives without showing
            // the success box.
            using (var paymentForm = new PaymentForm(_paymentService, key => ActivateLicenseKeyAsync(key, false), DefaultPaymentAmount, "BrateLin license", null, null))
            {
                paymentForm.ShowDialog(this);
                // ShowDialog blocks until the payment dialog closes, and the license info is
                // reloaded whatever the outcome.
                await LoadLicenseInfoAsync();
            }
        }

        /// <summary>
        /// Runs three steps in order: validate the key, confirm the license, then update the
        /// limits. It returns false with a message box at the first failing step. On success it
        /// refreshes the labels and puts the key into the text box.
        /// </summary>
        internal async Task<bool> ActivateLicenseKeyAsync(string key, bool showSuccessMessage)
        {
            var cancellationToken = new CancellationToken();

            APIResult keyCheck = await LicenseManager.IsKeyValid(key);
            if (keyCheck.IsError)
            {
                MessageBoxManager.ShowMessageBox(this, keyCheck.errorMsg, keyCheck.errorHead, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            bool activated = await LicenseManager.IsLicenseValid();
            if (!activated)
            {
                MessageBoxManager.ShowMessageBox(this, "Ошибка активации.", "BrateLin Лицензия", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            await LicenseManager.UpdateLicenseLimits();
            await RefreshLicenseInfoAsync(cancellationToken);
            KeyTextBox.Text = key;

            // Skips the message when the form was disposed while the calls were awaited.
            if (showSuccessMessage && !IsDisposed)
            {
                MessageBoxManager.ShowMessageBox(this, "Лицензия успешно активирована.", "BrateLin Лицензия", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return true;
        }

        private async Task RefreshLicenseInfoAsync(CancellationToken token = default)
        {
            // Returns without changes once the form is disposed.
            if (IsDisposed)
                return;

            licenseDatesInfo = await LicenseManager.GetLicenseLimits(token);
            // An empty list or zero remaining days takes the inactive branch. For example, with
            // "12" in the third entry the form shows all three dates, and with "0" it shows the
            // dashes and disables the labels.
            if (licenseDatesInfo.Count != 0 && (int.Parse(licenseDatesInfo[2]) > 0))
            {
                Invoke(new Action(() =>
                {
                    actualState_lbl.Text = "Статус лицензии: Активна";
                    dateStart_lbl.Enabled = true;
                    dateStart_lbl.Text = "Дата активации: " + licenseDatesInfo[0];
                    dateEnd_lbl.Enabled = true;
                    dateEnd_lbl.Text = "Дата окончания: " + licenseDatesInfo[1];
                    days_lbl.Enabled = true;
                    days_lbl.Text = "Осталось дней: " + licenseDatesInfo[2];
                }));
            }
            else
            {
                Invoke(new Action(() =>
                {
                    actualState_lbl.Text = "Статус лицензии: Неактивна";
                    dateStart_lbl.Enabled = false;
                    dateStart_lbl.Text = "Дата активации: -";
                    dateEnd_lbl.Enabled = false;
                    dateEnd_lbl.Text = "Дата окончания: -";
                    days_lbl.Enabled = false;
                    days_lbl.Text = "Осталось дней: 0";
                }));
            }
        }

        /// <summary>
        /// The form receives Escape before the focused control because KeyPreview is enabled in the
        /// designer.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        private void link_lbl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://t.me/ExampleKeyBot");
        }

        private void LicenseForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Sets the BaseForm flag as soon as closing begins.
            IsFormClosing = true;
        }
    }
}
