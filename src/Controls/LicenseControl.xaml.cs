/*
 * Shows the license state in a WPF control and runs key activation. The constructor fills the
 * state, start date, end date and days-left labels from licenseDatesInfo, and enables them only
 * when that list has entries. The activate button checks the typed key through LicenseManager and
 * stops with a message box on an error or a wrong key. Otherwise it asks LicenseManager whether
 * the license is valid and shows a success or a warning message.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BrateLin.Managers;

namespace BrateLin.Controls
{
    /// <summary>
    /// Логика взаимодействия для LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl : UserControl
    {
        /// <summary>
        /// When filled, index 0 is read as the activation date, 1 as the end date and 2 as the days
        /// left, so a non-empty list needs at least three items or the constructor throws.
        /// </summary>
        List<string> licenseDatesInfo = new();
        public LicenseControl()
        {
            InitializeComponent();
            if (licenseDatesInfo.Count != 0)
            {
                actualState_lbl.Content = "Текущее состояние лицензии: Активна";
                dateStart_lbl.IsEnabled = true;
                dateStart_lbl.Content = "Дата активации: "
                    + licenseDatesInfo[0];
                dateEnd_lbl.IsEnabled = true;
                dateEnd_lbl.Content = "Дата окончания: "
                    + licenseDatesInfo[1];
                days_lbl.IsEnabled = true;
                days_lbl.Content = "Осталось дней: " +
                    licenseDatesInfo[2];
            }
            else
            {
                // With an empty list the labels are disabled and show dashes and zero days, so the
                // list is never indexed.
                actualState_lbl.Content = "Текущее состояние лицензии: Неактивна";
                dateStart_lbl.IsEnabled = false;
                dateStart_lbl.Content = "Дата активации: -";
                dateEnd_lbl.IsEnabled = false;
                dateEnd_lbl.Content = "Дата окончания: -";
                days_lbl.IsEnabled = false;
                days_lbl.Content = "Осталось дней: 0";
            }
        }       

        private async void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            var responce = await LicenseManager.IsKeyValid(KeyTextBox.Text);
            // The response has three outcomes: IsError shows the response's own text and caption,
            // IsSuccess goes on, and neither counts as a wrong key.
            if (responce.IsError)
            {
                MessageBoxManager.ShowMessageBoxWPF(this, responce.errorMsg, responce.errorHead, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            else if (responce.IsSuccess)
            {
                LicenseManager.GetNetworkDateTime();
            }
            else
            {
                MessageBoxManager.ShowMessageBoxWPF(this, "Неверный ключ лицензии", "BrateLin Лицензия", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            // Reached only after a successful key check, and this second check alone picks the
            // success or warning message.
            if (await LicenseManager.IsLicenseValid())
            {
                MessageBoxManager.ShowMessageBoxWPF(this, "Лицензия была успешно активирована", "BrateLin Лицензия", System.Windows.Forms.MessageBoxButtons.OK);
            }
            else
            {
                MessageBoxManager.ShowMessageBoxWPF(this, "Ошибка активации", "BrateLin Лицензия", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }
    }
}
