using BrateLin.Forms;

namespace BrateLin.Services
{
    public static class HighlightServices
    {
        /// <summary>
        /// Последнее показанное сообщение
        /// </summary>
        public static string LastMessage { get; private set; }

        /// <summary>
        /// Показывает короткое сообщение пользователю поверх окна Excel
        /// </summary>
        public static void ShowInfoForm(string message)
        {
            LastMessage = message;
            var form = new MessageBoxForm { LabelText = message };
            form.Deactivate += (s, e) => form.Close();
            form.RunModelessForm();
        }
    }
}
