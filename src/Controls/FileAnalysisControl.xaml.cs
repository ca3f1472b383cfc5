/*
 * Shows a workbook analysis report in a bound panel, or a placeholder message when no report has
 * been loaded. The constructor binds a model filled with empty strings and zero counts, which
 * starts the control in its empty state. SetData copies the report's counts and readable section
 * sizes into that same model instance. It then re-evaluates which of the two panels is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using BrateLin.Entities;
using BrateLin.Models;

namespace BrateLin.Controls
{
    public partial class FileAnalysisControl
    {
        /// <summary>
        /// Host form, stored for the control's lifetime.
        /// </summary>
        private readonly Form _form;
        public FileAnalysisModel FileAnalysisModel { get; set; }

        public FileAnalysisControl(Form form)
        {
            _form = form;
            InitializeComponent();
            
            // Placeholder values; the empty FileName is what UpdateVisibility treats as no data.
            FileAnalysisModel = new FileAnalysisModel
            {
                FileName = string.Empty,
                FileSize = string.Empty,
                CustomStyles = 0,
                UsedStyles = 0,
                NamedRanges = 0,
                HiddenNamedRanges = 0,
                ExternalNamedRanges = 0,
                StylesSize = string.Empty,
                PicturesSize = string.Empty,
                ChartsSize = string.Empty,
                ThemesSize = string.Empty
            };
            
            // The model instance is kept and mutated in place by SetData, so the binding stays
            // attached to it.
            DataContext = FileAnalysisModel;
            
            UpdateVisibility();
        }

        public void SetData(FileAnalysisReport report)
        {
            FileAnalysisModel.FileName = report.fileName;
            FileAnalysisModel.FileSize = report.fileSize;
            FileAnalysisModel.CustomStyles = report.stylesNodeCount;
            FileAnalysisModel.UsedStyles = report.usedStyles;
            FileAnalysisModel.NamedRanges = report.definedNamedRange;
            FileAnalysisModel.HiddenNamedRanges = report.hiddenNamedRanges;
            FileAnalysisModel.ExternalNamedRanges = report.externalLinksCount;
            
            // Each listed section size is read by its FileSizeEnum key. Sizes for all remaining
            // parts come from OtherSizeReadable.
            FileAnalysisModel.StylesSize = report.fileSizeStats.sizeDict[FileSizeEnum.StylesSize].ReadableSize;
            FileAnalysisModel.PicturesSize = report.fileSizeStats.sizeDict[FileSizeEnum.PictureSize].ReadableSize;
            FileAnalysisModel.ChartsSize = report.fileSizeStats.sizeDict[FileSizeEnum.ChartsSize].ReadableSize;
            FileAnalysisModel.ThemesSize = report.fileSizeStats.sizeDict[FileSizeEnum.ThemesSize].ReadableSize;
            FileAnalysisModel.WorkbookMetadataSize = report.fileSizeStats.sizeDict[FileSizeEnum.WorkbookMetadataSize].ReadableSize;
            FileAnalysisModel.CalcChainSize = report.fileSizeStats.sizeDict[FileSizeEnum.CalcChainSize].ReadableSize;
            FileAnalysisModel.SharedStringsSize = report.fileSizeStats.sizeDict[FileSizeEnum.SharedStringsSize].ReadableSize;
            FileAnalysisModel.CellMetadataSize = report.fileSizeStats.sizeDict[FileSizeEnum.CellMetadataSize].ReadableSize;
            FileAnalysisModel.VBASize = report.fileSizeStats.sizeDict[FileSizeEnum.VBASize].ReadableSize;
            FileAnalysisModel.OtherSize = report.fileSizeStats.OtherSizeReadable;
            
            // Called after every field is set, so the info panel appears together with the new
            // values.
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Only FileName decides the state; a report with an empty file name keeps the
            // placeholder message visible.
            bool hasData = FileAnalysisModel.FileName != string.Empty;
            FileInfo.Visibility = hasData ? Visibility.Visible : Visibility.Collapsed;
            EmptyMessage.Visibility = hasData ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
