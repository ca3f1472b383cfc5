using BrateLin.Forms;

namespace BrateLin.Services
{
    public static class HighlightServices
    {
        /// <summary>
        /// Показывает короткое сообщение пользователю поверх окна Excel
        /// </summary>
        public static void ShowInfoForm(string message)
        {
            var form = new MessageBoxForm { LabelText = message };
            // The form closes itself as soon as it loses focus.
            form.Deactivate += (s, e) => form.Close();
            form.RunModelessForm();
        }
    }
}
