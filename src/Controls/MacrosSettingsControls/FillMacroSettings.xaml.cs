/*
 * Edits the fill macro's single colour. The constructor loads SettingsManager.FillColorSet into a
 * SettingsFillMacroModel, converting it to a WPF colour, and binds that model as DataContext.
 * ApplyButton_Click converts the model's colour back and stores it. ResetButton_Click stores
 * LightYellow directly and leaves the model as it is.
 */
using BrateLin.Managers;
using BrateLin.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrateLin.Controls.MacrosSettingsControls
{
    public partial class FillMacroSettings : UserControl
    {
        private readonly System.Windows.Forms.Form _form = null;
        public SettingsFillMacroModel SettingsFillMacroModel { get; set; }

        // Конвертация System.Drawing.Color → System.Windows.Media.Color
        private static global::System.Windows.Media.Color ToSWMColor(System.Drawing.Color color)
        {
            // Alpha is carried along with the channels, so a colour survives the round trip
            // through ToSDColor unchanged.
            return global::System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        // Конвертация System.Windows.Media.Color → System.Drawing.Color
        private static System.Drawing.Color ToSDColor(global::System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public FillMacroSettings(System.Windows.Forms.Form form)
        {
            InitializeComponent();
            _form = form;

            SettingsFillMacroModel = new SettingsFillMacroModel
            {
                FillColor = ToSWMColor(SettingsManager.FillColorSet) // Конвертация
            };

            DataContext = SettingsFillMacroModel;
            // Called after DataContext is set, so the model already holds the stored colour.
            colorPickerFillColor.SyncFromSelectedColor();
        }
         
        /// <summary>
        /// Сбросить кнопка
        /// </summary>
        public void ResetButton_Click()
        {
            SettingsManager.FillColorSet = System.Drawing.Color.LightYellow;
        }
         
        /// <summary>
        /// Применить кнопка
        /// </summary>
        public void ApplyButton_Click()
        {
            // Reads the bound model, so colours picked in the control reach SettingsManager only
            // when this runs.
            SettingsManager.FillColorSet = ToSDColor(SettingsFillMacroModel.FillColor);
        }

        private void SelectedColor_Changed(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            var pickerControl = sender as CustomColorPicker;
            // Copies the event's new colour onto the picker that raised it.
            pickerControl.SelectedColor = e.NewValue;
        }
    }
}
