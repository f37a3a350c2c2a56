/*
 * Copies a Canvas's rendered size into two dependency properties each time the canvas is resized,
 * so bindings can read the actual layout size. It subscribes to SizeChanged while the behavior is
 * attached and unsubscribes on detach. Both properties stay at 0.0 until the first resize event
 * arrives.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.Business.Behaviors
{
    public class BindCanvasSizeBehavior : Behavior<Canvas>
    {
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register(nameof(Width), typeof(double), typeof(BindCanvasSizeBehavior), new PropertyMetadata(0.0));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register(nameof(Height), typeof(double), typeof(BindCanvasSizeBehavior), new PropertyMetadata(0.0));

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += OnSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removing the handler stops the canvas from calling back into a detached behavior.
            AssociatedObject.SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ActualWidth and ActualHeight hold the size after layout, which can differ from the
            // Width and Height the canvas asks for.
            Width = AssociatedObject.ActualWidth;
            Height = AssociatedObject.ActualHeight;
        }
    }
}
