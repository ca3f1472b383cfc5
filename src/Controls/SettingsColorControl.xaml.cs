/*
 * Lets the user edit three flags and three cell colors kept in SettingsManager. The constructor
 * copies the current settings into a SettingsColorModel and makes it the DataContext.
 * ApplyButton_Click writes the model back to SettingsManager. ResetButton_Click writes fixed
 * defaults straight to SettingsManager. SettingsManager stores System.Drawing colors while the
 * bindings use WPF colors, so the two static helpers convert between them.
 */
using BrateLin.Managers;
using BrateLin.Models;
using System.Windows.Controls;

using Color = System.Windows.Media.Color;
using ColorConverter = System.Drawing.ColorConverter;
using Form = System.Windows.Forms.Form;
using RoutedPropertyChangedEventArgs = System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color>;

namespace BrateLin.Controls
{
    /// <summary>
    /// Interaction logic for SettingsColorControl.xaml
    /// </summary>
    public partial class SettingsColorControl : UserControl
    {
       /// <summary>
       /// Shared by every instance and used only to parse the hex defaults in ResetButton_Click.
       /// </summary>
       static ColorConverter _colorConverter = new ColorConverter();

        private readonly Form _form;
        public SettingsColorModel SettingsColorModel { get; set; }

        /// <summary>
        /// Copies the four byte channels one for one, so A=255, R=10, G=20, B=30 comes out with the
        /// same bytes; ToSDColor is the exact inverse, so a round trip loses nothing.
        /// </summary>
        static Color ToSWMColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        static System.Drawing.Color ToSDColor(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public SettingsColorControl(Form form)
        {
            InitializeComponent();
            this._form = form;
            // The model is a snapshot, so edits in the UI stay in it until ApplyButton_Click
            // copies them out.
            SettingsColorModel = new SettingsColorModel
            {
                CloseAllCurrentWorkbook = SettingsManager.CloseAllCurrentWorkbookSet,
                LocalFormulaLanguage = SettingsManager.LocalFormulaLanguageSet,
                HighlightCells = SettingsManager.HighlitingCellsSet,
                RootCellColor = ToSWMColor(SettingsManager.RootCellColorSet),
                DependCellColor = ToSWMColor(SettingsManager.DependCellColorSet),
                InfluenceCellColor = ToSWMColor(SettingsManager.InfluenceCellColorSet),
            };
            DataContext = SettingsColorModel;
            // Runs after DataContext is assigned, so each picker syncs from the color its binding
            // took from the model.
            colorPickerRootCell.SyncFromSelectedColor();
            colorPickerDependCell.SyncFromSelectedColor();
            colorPickerInfluenceCell.SyncFromSelectedColor();
        }
        public void ResetButton_Click()
        {
            // Only SettingsManager changes here, not the model, so a later ApplyButton_Click
            // overwrites these defaults with the model's values.
            SettingsManager.CloseAllCurrentWorkbookSet = false;
            SettingsManager.LocalFormulaLanguageSet = true;
            SettingsManager.HighlitingCellsSet = true;
            SettingsManager.RootCellColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#FFBABE");
            SettingsManager.InfluenceCellColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#8AF7EA");
            SettingsManager.DependCellColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#FFFDC7");
        }
        public void ApplyButton_Click()
        {
            SettingsManager.CloseAllCurrentWorkbookSet = SettingsColorModel.CloseAllCurrentWorkbook;
            SettingsManager.LocalFormulaLanguageSet = SettingsColorModel.LocalFormulaLanguage;
            SettingsManager.HighlitingCellsSet = SettingsColorModel.HighlightCells;
            SettingsManager.RootCellColorSet = ToSDColor(SettingsColorModel.RootCellColor);
            SettingsManager.InfluenceCellColorSet = ToSDColor(SettingsColorModel.InfluenceCellColor);
            SettingsManager.DependCellColorSet = ToSDColor(SettingsColorModel.DependCellColor);
        }
        /// <summary>
        /// Throws InvalidCastException for any sender that is not a CustomColorPicker.
        /// </summary>
        void SelectedColor_Changed(object sender, RoutedPropertyChangedEventArgs e)
		{
            //set new color
            ((CustomColorPicker)sender).SelectedColor = e.NewValue;
        }
    }
}
