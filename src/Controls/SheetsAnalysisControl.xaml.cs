/*
 * Shows per-sheet statistics in a grid, or a message when there are none. SetSheets replaces the
 * bound model's sheet list with display rows built from SheetsStats entries. UpdateVisibility then
 * switches between the grid and the empty message based on whether any rows exist. The constructor
 * runs the same switch, so the message shows before any data arrives.
 */
using BrateLin.Entities;
using BrateLin.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrateLin.Controls
{
    public partial class SheetsAnalysisControl : UserControl
    {
        private readonly System.Windows.Forms.Form _form;
        public SheetAnalisysModel Model { get; set; }

        public SheetsAnalysisControl(System.Windows.Forms.Form form)
        {
            _form = form;
            InitializeComponent();

            Model = new SheetAnalisysModel();
            DataContext = Model;

            UpdateVisibility();
        }

        public void SetSheets(List<SheetsStats> sheets)
        {
            // Clearing first means each call replaces the previous rows instead of adding to them.
            Model.Sheets.Clear();

            // A null or empty list leaves no rows, so the empty message is shown.
            if (sheets != null && sheets.Any())
            {
                foreach (var sheet in sheets)
                {
                    // Copies the readable size strings as given. The visibility state is turned
                    // into text by indexing SheetStateVisibleConverter.FormatNames with the
                    // sheet's state.
                    Model.Sheets.Add(new Sheet
                    {
                        Name = sheet.Name,
                        SheetSize = sheet.ReadableSize,
                        ChartsSize = sheet.ChartsSizeReadable,
                        PicturesSize = sheet.PicturesSizeReadable,
                        RowCountUntilTheEnd = sheet.RowCountUntilTheEndReadable,
                        VisibleState = SheetStateVisibleConverter.FormatNames[sheet.SheetStateVisible]
                    });
                }
            }

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Exactly one of the grid and the empty message is visible at a time; the collapsed
            // one takes no layout space.
            bool hasData = Model.Sheets.Any();
            SheetsGrid.Visibility = hasData ? Visibility.Visible : Visibility.Collapsed;
            EmptyMessage.Visibility = hasData ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
