/*
 * A WPF colour picker that keeps an editable colour in three byte channels plus a NoFill flag. R,
 * G, B, HexCode, NoFill and the preset buttons all change that editable colour, and each change
 * rebuilds PreviewBrush through UpdatePreviewFromRGB. The committed value is the SelectedColor
 * dependency property, and only Apply writes the editable colour into it and raises
 * SelectedColorChanged. Opening, cancelling or closing the popup copies SelectedColor back into
 * the channels through SyncFromSelectedColor, which throws away edits that were not applied.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrateLin.Controls
{
    public partial class CustomColorPicker : UserControl,System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The channels start at 255, so the constructor's first preview is opaque white before any
        /// SelectedColor value arrives.
        /// </summary>
        private byte _r = 255;
        private byte _g = 255;
        private byte _b = 255;

        public CustomColorPicker()
        {
            InitializeComponent();
            UpdatePreviewFromRGB();
        }

        // Notify property change helper
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register(nameof(SelectedBrush), typeof(Brush), typeof(CustomColorPicker),
                new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty PreviewBrushProperty =
            DependencyProperty.Register(nameof(PreviewBrush), typeof(Brush), typeof(CustomColorPicker),
                new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(CustomColorPicker),
                new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public Brush PreviewBrush
        {
            get { return (Brush)GetValue(PreviewBrushProperty); }
            set { SetValue(PreviewBrushProperty, value); }
        }
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

        /// <summary>
        /// Runs when SelectedColor changes, from outside or from Apply. The channel setters rebuild
        /// the preview, and then both brushes get the exact colour. SyncFromSelectedColor then sets
        /// NoFill from the alpha and rebuilds the preview once more. For example, an alpha of 128
        /// gives NoFill false, so the preview ends up opaque while SelectedBrush keeps alpha 128.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CustomColorPicker picker && e.NewValue is Color color)
            {
                picker.R = color.R;
                picker.G = color.G;
                picker.B = color.B;
                var brush = new SolidColorBrush(color);
                picker.PreviewBrush = brush;
                picker.SelectedBrush = brush;
                picker.SyncFromSelectedColor();
            }
        }

        public string HexCode
        {
            get
            {
                // Gives two uppercase hex digits per channel, so R=255, G=128, B=0 gives
                // "#FF8000". Alpha and NoFill never appear in it.
                return $"#{R:X2}{G:X2}{B:X2}";
            }
            set
            {
                // Takes an optional leading "#" and then exactly six hex digits. Any other length
                // is ignored. A parse error is swallowed after the earlier channels are already
                // set, so "12ZZ56" leaves R at 0x12 and keeps the old G and B.
                try
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (value.StartsWith("#"))
                            value = value.Substring(1);
                        if (value.Length == 6)
                        {
                            R = byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber);
                            G = byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber);
                            B = byte.Parse(value.Substring(4, 2), NumberStyles.HexNumber);

                            UpdatePreviewFromRGB();
                        }
                    }
                }
                catch { }
            }
        }

            // Public properties for binding
        public byte R
        {
            get { return _r; }
            set
            {
                // The equality check means that assigning the same value raises no notification
                // and does not rebuild the preview.
                if (_r != value)
                {
                    _r = value;
                    OnPropertyChanged(nameof(R));
                    UpdatePreviewFromRGB();
                }
            }
        }

        public byte G
        {
            get { return _g; }
            set
            {
                if (_g != value)
                {
                    _g = value;
                    OnPropertyChanged(nameof(G));
                    UpdatePreviewFromRGB();
                }
            }
        }

        public byte B
        {
            get { return _b; }
            set
            {
                if (_b != value)
                {
                    _b = value;
                    OnPropertyChanged(nameof(B));
                    UpdatePreviewFromRGB();
                }
            }
        }

        private bool _noFill;
        /// <summary>
        /// When true, the preview and the applied colour get alpha 0, but the R, G and B values are
        /// kept for when the flag is cleared.
        /// </summary>
        public bool NoFill
        {
            get { return _noFill; }
            set
            {
                if (_noFill != value)
                {
                    _noFill = value;
                    OnPropertyChanged(nameof(NoFill));
                    UpdatePreviewFromRGB();
                }
            }
        }

        // Update the preview color from R, G, B values
        private void UpdatePreviewFromRGB()
        {
            // Alpha here can only be 0 or 255. HexCode is notified because any channel change
            // alters its text.
            var color = Color.FromArgb(NoFill ? (byte)0 : (byte)255, R, G, B);
            PreviewBrush = new SolidColorBrush(color);
            OnPropertyChanged(nameof(HexCode));
        }

        // Sync the R, G, and B properties from the SelectedColor (WPF Color object)
        public void SyncFromSelectedColor()
        {
            var color = SelectedColor;
            R = color.R;
            G = color.G;
            B = color.B;
            // Only a fully transparent colour (alpha exactly 0) counts as no fill.
            NoFill = color.A == 0;
            UpdatePreviewFromRGB();
        }

        // Handler to reset values when opening the popup
        private void ColorDisplay_Click(object sender, MouseButtonEventArgs e)
        {
            // Force update the properties from the bound SelectedColor dependency property.
            SyncFromSelectedColor();
            // The channels are resynced before the popup opens, so the editor shows the committed
            // colour and not leftover edits.
            ColorPopup.IsOpen = true;
        }

        // Cancel button: close popup without modifying selection
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ColorPopup.IsOpen = false;
            // Reset preview back to the selected color
            PreviewBrush = new SolidColorBrush(SelectedColor);
            // Also resync R, G, B to the selected color.
            SyncFromSelectedColor();
        }

        // Apply button: update the SelectedColor and raise event
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The old colour is read before the assignment, because the SelectedColor callback
            // runs inside the setter and overwrites the brushes and channels. SelectedColorChanged
            // is raised even when the new colour equals the old one.
            var newColor = Color.FromArgb(NoFill ? (byte)0 : (byte)255, R, G, B);
            var oldColor = SelectedColor;
            SelectedColor = newColor;
            SelectedBrush = new SolidColorBrush(newColor);
            ColorPopup.IsOpen = false;
            SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor));
        }

        private void PredefinedColor_Click(object sender, RoutedEventArgs e)
        {
            // A preset's colour comes from the clicked button's Background, and only a
            // SolidColorBrush is used. The preset's alpha is ignored and NoFill stays as it is.
            if (sender is Button btn && btn.Background is SolidColorBrush scb)
            {
                R = scb.Color.R;
                G = scb.Color.G;
                B = scb.Color.B;
                UpdatePreviewFromRGB();
            }
        }

        // When the popup is closed (by clicking outside), reset to the bound SelectedColor.
        private void ColorPopup_Closed(object sender, EventArgs e)
        {
            // Drops any edits that were not applied by restoring the preview and the channels from
            // the committed SelectedColor.
            PreviewBrush = new SolidColorBrush(SelectedColor);
            SyncFromSelectedColor();
        }
    }
}
