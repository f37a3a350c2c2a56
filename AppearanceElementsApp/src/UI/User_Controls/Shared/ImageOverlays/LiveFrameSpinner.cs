using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ImageOverlays
{
    /// <summary>A ring drawn between frames, for as long as the last one has not arrived.</summary>
    public class LiveFrameSpinner : Control
    {
        /// <summary>
        /// Off by default, so no ring is drawn until the host sets this.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = DependencyProperty.Register(
            nameof(IsWaiting), typeof(bool), typeof(LiveFrameSpinner), new PropertyMetadata(false));

        static LiveFrameSpinner() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LiveFrameSpinner), new FrameworkPropertyMetadata(typeof(LiveFrameSpinner)));

        /// <summary>Whether a frame was requested and has not yet arrived.</summary>
        public bool IsWaiting
        {
            get => (bool)GetValue(IsWaitingProperty);
            set => SetValue(IsWaitingProperty, value);
        }
    }
}
