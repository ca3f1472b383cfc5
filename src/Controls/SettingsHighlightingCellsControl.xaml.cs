/*
 * Lets the user edit the colors used to mark kinds of cells, plus one flag for analysing unique
 * formulas, all kept in SettingsManager. The constructor reads the current settings into a
 * SettingsHighlightingCellsModel, converting each System.Drawing color to a WPF color, and makes
 * that model the DataContext so the color pickers bind to it. ApplyButton_Click converts the
 * model's colors back and stores them. ResetButton_Click stores hard-coded defaults in
 * SettingsManager and leaves the model alone. Both buttons therefore act on SettingsManager, and
 * only the constructor reads it.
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
    /// Interaction logic for SettingsHighlightingCellsControl.xaml
    /// </summary>
    public partial class SettingsHighlightingCellsControl : UserControl
    {
       /// <summary>
       /// Static, so one converter serves all instances; it parses the hex strings in
       /// ResetButton_Click.
       /// </summary>
       static ColorConverter _colorConverter = new ColorConverter();

        private readonly Form _form;
        public SettingsHighlightingCellsModel SettingsHighlightingCellsModel { get; set; }

        /// <summary>
        /// Builds the WPF color from the same A, R, G and B bytes. Channels keep their byte range,
        /// so no value is clamped or lost.
        /// </summary>
        static Color ToSWMColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        /// <summary>
        /// Inverse of ToSWMColor. A WPF color with A=128, R=1, G=2, B=3 becomes a System.Drawing
        /// color with those same four bytes.
        /// </summary>
        static System.Drawing.Color ToSDColor(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public SettingsHighlightingCellsControl(Form form)
        {
            InitializeComponent();
            this._form = form;
            // Every color read from SettingsManager goes through ToSWMColor because the model
            // holds WPF colors. Changing the model after this point leaves SettingsManager
            // untouched until ApplyButton_Click.
            SettingsHighlightingCellsModel = new SettingsHighlightingCellsModel
            {
                UniqueFormulaColor = ToSWMColor(SettingsManager.UniqueFormulaColorSet),
                AnalyzeUniqueFormula = SettingsManager.AnalyzeUniqueFormulaSet,
                FormulaRefAnotherWorksheetColor = ToSWMColor(SettingsManager.FormulaRefAnotherWorksheetColorSet),
                FormulaRefAnotherWorkbookColor = ToSWMColor(SettingsManager.FormulaRefAnotherWorkbookColorSet),
                FormulaWithoutRefColor = ToSWMColor(SettingsManager.FormulaWithoutRefColorSet),
                FormulaCopiedAcrossColor = ToSWMColor(SettingsManager.FormulaCopiedAcrossColorSet),
                FormulaCopiedDownColor = ToSWMColor(SettingsManager.FormulaCopiedDownColorSet),
                FormulaCopiedAcrossDownColor = ToSWMColor(SettingsManager.FormulaCopiedAcrossDownColorSet),
                CellDataValidationColor = ToSWMColor(SettingsManager.CellDataValidationColorSet),
                TextLabelColor = ToSWMColor(SettingsManager.TextLabelColorSet),
                NumberCellColor = ToSWMColor(SettingsManager.NumberCellColorSet),
                EmptyCellColor = ToSWMColor(SettingsManager.EmptyCellColorSet),
                
            };
            // Must be set before the picker syncs below, because those pickers read their
            // SelectedColor, which the binding fills from this model.
            DataContext = SettingsHighlightingCellsModel;
            
            // There is one sync call per color property in the model, eleven in all, so a new
            // color setting needs both a binding and a line here.
            colorPickerUniqueFormulaColor.SyncFromSelectedColor();
            colorPickerFormulaRefAnotherWorksheetColor.SyncFromSelectedColor();
            colorPickerFormulaRefAnotherWorkbookColor.SyncFromSelectedColor();
            colorPickerFormulaWithoutRefColor.SyncFromSelectedColor();
            colorPickerFormulaCopiedAcrossColor.SyncFromSelectedColor();
            colorPickerFormulaCopiedDownColor.SyncFromSelectedColor();
            colorPickerFormulaCopiedAcrossDownColor.SyncFromSelectedColor();
            colorPickerCellDataValidationColor.SyncFromSelectedColor();
            colorPickerTextLabelColor.SyncFromSelectedColor();
            colorPickerNumberCellColor.SyncFromSelectedColor();
            colorPickerEmptyCellColor.SyncFromSelectedColor();

        }
        /// <summary>
        /// Only SettingsManager is written. The model and the pickers still hold their earlier
        /// colors, so calling ApplyButton_Click afterwards would replace every default with them.
        /// </summary>
        public void ResetButton_Click()
        {
            // Six-digit strings parse as fully opaque colors. The cast assumes ConvertFromString
            // returns a System.Drawing.Color.
            SettingsManager.UniqueFormulaColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#DBFFB7");
            SettingsManager.AnalyzeUniqueFormulaSet = true;
            SettingsManager.FormulaRefAnotherWorksheetColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#FFDBAE");
            SettingsManager.FormulaRefAnotherWorkbookColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#FFFDC7");
            SettingsManager.FormulaWithoutRefColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#DED6D2");
            SettingsManager.FormulaCopiedAcrossColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#97C2FF");
            SettingsManager.FormulaCopiedDownColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#E7CAFF");
            SettingsManager.FormulaCopiedAcrossDownColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#B2BCFF");
            SettingsManager.CellDataValidationColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#A5E9F6");
            // This string has eight digits, so its first byte pair is the alpha channel, unlike
            // the six-digit strings around it. EmptyCellColorSet below uses the same string.
            SettingsManager.TextLabelColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#00FFFFFE");
            SettingsManager.NumberCellColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#CBCCD4");
            SettingsManager.EmptyCellColorSet = (System.Drawing.Color)_colorConverter.ConvertFromString("#00FFFFFE");
        }

        /// <summary>
        /// Writes the twelve model values to SettingsManager in a fixed order. Eleven of them are
        /// colors converted with ToSDColor, and the flag is copied as is.
        /// </summary>
        public void ApplyButton_Click()
        {
            SettingsManager.UniqueFormulaColorSet = ToSDColor(SettingsHighlightingCellsModel.UniqueFormulaColor);
            SettingsManager.AnalyzeUniqueFormulaSet = SettingsHighlightingCellsModel.AnalyzeUniqueFormula;
            SettingsManager.FormulaRefAnotherWorksheetColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaRefAnotherWorksheetColor);
            SettingsManager.FormulaRefAnotherWorkbookColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaRefAnotherWorkbookColor);
            SettingsManager.FormulaWithoutRefColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaWithoutRefColor);
            SettingsManager.FormulaCopiedAcrossColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaCopiedAcrossColor);
            SettingsManager.FormulaCopiedDownColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaCopiedDownColor);
            SettingsManager.FormulaCopiedAcrossDownColorSet = ToSDColor(SettingsHighlightingCellsModel.FormulaCopiedAcrossDownColor);
            SettingsManager.CellDataValidationColorSet = ToSDColor(SettingsHighlightingCellsModel.CellDataValidationColor);
            SettingsManager.TextLabelColorSet = ToSDColor(SettingsHighlightingCellsModel.TextLabelColor);
            SettingsManager.NumberCellColorSet = ToSDColor(SettingsHighlightingCellsModel.NumberCellColor);
            SettingsManager.EmptyCellColorSet = ToSDColor(SettingsHighlightingCellsModel.EmptyCellColor);
        }
        /// <summary>
        /// Casts the sender, so it throws InvalidCastException if anything other than a
        /// CustomColorPicker raises it. Otherwise it assigns e.NewValue to the SelectedColor of the
        /// picker that raised the event.
        /// </summary>
        void SelectedColor_Changed(object sender, RoutedPropertyChangedEventArgs e)
		{
            //set new color
            ((CustomColorPicker)sender).SelectedColor = e.NewValue;
        }
    }
}
