using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ImageOverlays
{
    /// <summary>
    /// One card of the image overlay menu, headed with the overlay or mode it toggles.
    /// </summary>
    public class OverlayTogglePanel : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(string), typeof(OverlayTogglePanel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The default style is keyed on this type, so the card's look comes from that style and
        /// its Content from the host.
        /// </summary>
        static OverlayTogglePanel() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(OverlayTogglePanel), new FrameworkPropertyMetadata(typeof(OverlayTogglePanel)));

        /// <summary>The overlay or mode the card toggles.</summary>
        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
    }
}
