using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ImageOverlays
{
    /// <summary>
    /// An overlay toggle and its colour swatch. The swatch starts with the overlay's
    /// palette colour, and a colour chosen for it is stored back in the palette.
    /// </summary>
    public class OverlayToggleRow : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(OverlayToggleRow), new PropertyMetadata(default(object)));

        /// <summary>
        /// Defaults to Scratch. The change callback only fires when the value differs from that,
        /// which is why the constructor reads the starting colour itself.
        /// </summary>
        public static readonly DependencyProperty OverlayProperty = DependencyProperty.Register(
            nameof(Overlay), typeof(AesthetixOverlay), typeof(OverlayToggleRow),
            new PropertyMetadata(AesthetixOverlay.Scratch, OnOverlayChanged));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(OverlayToggleRow),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowToggleProperty = DependencyProperty.Register(
            nameof(ShowToggle), typeof(bool), typeof(OverlayToggleRow), new PropertyMetadata(true));

        /// <summary>
        /// Null by default. Only a non-null colour reaches the palette, so setting null leaves the
        /// palette as it was.
        /// </summary>
        public static readonly DependencyProperty SelectedColourProperty = DependencyProperty.Register(
            nameof(SelectedColour), typeof(Color?), typeof(OverlayToggleRow),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColourChanged));

        static OverlayToggleRow() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(OverlayToggleRow), new FrameworkPropertyMetadata(typeof(OverlayToggleRow)));

        public OverlayToggleRow() =>
            SelectedColour = AesthetixOverlayPalette.GetColour(Overlay);

        /// <summary>The toggle's label — text or a resource content control.</summary>
        public object? Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>The overlay the toggle and its swatch belong to.</summary>
        public AesthetixOverlay Overlay
        {
            get => (AesthetixOverlay)GetValue(OverlayProperty);
            set => SetValue(OverlayProperty, value);
        }

        /// <summary>Whether the overlay is shown. Two-way, so the host's own state is the one read back.</summary>
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>False for a mode, which toggles nothing.</summary>
        public bool ShowToggle
        {
            get => (bool)GetValue(ShowToggleProperty);
            set => SetValue(ShowToggleProperty, value);
        }

        /// <summary>The swatch's colour. Two-way, so a chosen colour is read back by the host.</summary>
        public Color? SelectedColour
        {
            get => (Color?)GetValue(SelectedColourProperty);
            set => SetValue(SelectedColourProperty, value);
        }

        private static void OnOverlayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OverlayToggleRow row && e.NewValue is AesthetixOverlay overlay)
            {
                // Assigning here also runs OnSelectedColourChanged, which writes the palette
                // colour back under the new overlay.
                row.SelectedColour = AesthetixOverlayPalette.GetColour(overlay);
            }
        }

        private static void OnSelectedColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OverlayToggleRow row && e.NewValue is Color colour)
            {
                // Stored under whichever overlay the row holds at that moment.
                AesthetixOverlayPalette.SetColour(row.Overlay, colour);
            }
        }
    }
}
