/*
 * Lets the user edit the axes macro's colours. The constructor copies the stored flag and the
 * column and row colours from SettingsManager into a SettingsAxesMacroModel bound as DataContext,
 * converting the colours to WPF colours. ApplyButton_Click converts the edited colours back and
 * stores them. ResetButton_Click writes fixed defaults straight to SettingsManager and leaves the
 * bound model unchanged.
 */
using BrateLin.Managers;
using BrateLin.Models;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; // WPF Color

namespace BrateLin.Controls.MacrosSettingsControls
{
    public partial class AxesMacroSettings : UserControl
    {
        // Конвертация System.Drawing.Color → System.Windows.Media.Color
        private static global::System.Windows.Media.Color ToSWMColor(System.Drawing.Color color)
        {
            // Alpha and each colour channel map one to one, so converting here and back through
            // ToSDColor returns the same colour.
            return global::System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        // Конвертация System.Windows.Media.Color → System.Drawing.Color
        private static System.Drawing.Color ToSDColor(global::System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static System.Drawing.ColorConverter _colorConverter = new System.Drawing.ColorConverter();

        private readonly System.Windows.Forms.Form _form = null;
        public SettingsAxesMacroModel SettingsAxesMacroModel { get; set; }

        public AxesMacroSettings(System.Windows.Forms.Form form)
        {
            InitializeComponent();
            _form = form;

            // Используем ToSWMColor для конвертации
            SettingsAxesMacroModel = new SettingsAxesMacroModel
            {
                AxesBothColors = SettingsManager.AxesBothColorSet,
                AxesColumnColor = ToSWMColor(SettingsManager.AxesColumnColorSet), // Конвертация
                AxesRowColor = ToSWMColor(SettingsManager.AxesRowColorSet)         // Конвертация
            };

            DataContext = SettingsAxesMacroModel;
            // Runs after DataContext is assigned, so the bound model already holds the colours
            // loaded above.
            colorPickerAxesColumn.SyncFromSelectedColor();
            colorPickerAxesRow.SyncFromSelectedColor();
        }

        public void ResetButton_Click()
        {
            // Конвертация для сброса
            SettingsManager.AxesBothColorSet = false;
            // ConvertFromString returns object, hence the cast. These defaults go only to
            // SettingsManager, so the pickers keep showing the edited colours.
            SettingsManager.AxesColumnColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#B1FFC4");
            SettingsManager.AxesRowColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#FFDEF5");
        }

        public void ApplyButton_Click()
        {
            // Конвертация перед сохранением
            SettingsManager.AxesBothColorSet = SettingsAxesMacroModel.AxesBothColors;
            SettingsManager.AxesColumnColorSet = ToSDColor(SettingsAxesMacroModel.AxesColumnColor); // Конвертация
            SettingsManager.AxesRowColorSet = ToSDColor(SettingsAxesMacroModel.AxesRowColor);       // Конвертация
        }

        private void SelectedColor_Changed(object sender, RoutedPropertyChangedEventArgs<global::System.Windows.Media.Color> e)
        {
            var pickerControl = sender as CustomColorPicker;
            // Copies the event's new colour onto the picker that raised it.
            pickerControl.SelectedColor = e.NewValue;
        }
    }
}
