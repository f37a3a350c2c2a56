/*
 * Zooms and pans a single child through a scale-then-translate render transform, which the Child
 * setter installs and every handler looks up. The wheel changes the scale in steps of 0.2 within 1
 * to 20 while keeping the point under the pointer fixed. A left-button press records the pan
 * start, mouse moves pan while the child holds mouse capture, release ends the pan, and a right
 * click resets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.Resources.Shared;

/// <summary>
/// A border that zooms its child with the mouse wheel (about the pointer) and pans it by dragging with the
/// left button; <see cref="Reset"/> or a right click returns to the original view.
/// </summary>
public class ZoomBorderControl : Border
{
    #region Fields

    private const double _zoomStep = 0.2;
    private const double _minimumZoom = 1;
    private const double _maximumZoom = 20;

    private UIElement _child;
    private Point _panOrigin;
    private Point _panStart;

    #endregion

    public ZoomBorderControl()
    {
        // The transparent background lets empty areas of the border receive mouse events, which a
        // null background would not. Clipping keeps the zoomed child inside the border.
        ClipToBounds = true;
        Background = Brushes.Transparent;
        MouseWheel += OnMouseWheel;
        MouseLeftButtonDown += OnMouseLeftButtonDown;
        MouseLeftButtonUp += OnMouseLeftButtonUp;
        MouseMove += OnMouseMove;
        MouseRightButtonDown += (_, _) => Reset();
    }

    public override UIElement Child
    {
        get => base.Child;
        set
        {
            // Setting the same child again keeps its zoom and pan. Origin (0,0) makes scaling act
            // about the child's top-left corner, which the wheel arithmetic assumes.
            if (value != null && value != _child)
            {
                value.RenderTransformOrigin = new Point(0, 0);
                // Scale comes before translate, so a child point p appears at p·scale + translate
                // in the border.
                value.RenderTransform = new TransformGroup { Children = { new ScaleTransform(), new TranslateTransform() } };
            }

            _child = value;
            base.Child = value;
        }
    }

    /// <summary>Returns the child to its original size and position.</summary>
    public void Reset()
    {
        if (_child?.RenderTransform is not TransformGroup)
        {
            return;
        }

        ScaleTransform scale = GetScale();
        scale.ScaleX = scale.ScaleY = 1;
        TranslateTransform translate = GetTranslate();
        translate.X = translate.Y = 0;
    }

    #region Mouse

    private void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (_child?.RenderTransform is not TransformGroup)
        {
            return;
        }

        ScaleTransform scale = GetScale();
        TranslateTransform translate = GetTranslate();
        double zoom = e.Delta > 0 ? _zoomStep : -_zoomStep;
        // A step that would leave the range 1 to 20 is ignored, not clamped. Only ScaleX is
        // checked because ScaleY always changes with it here.
        if (scale.ScaleX + zoom < _minimumZoom || scale.ScaleX + zoom > _maximumZoom)
        {
            return;
        }

        // Keep the point under the pointer where it is
        Point relative = e.GetPosition(_child);
        double absoluteX = relative.X * scale.ScaleX + translate.X;
        double absoluteY = relative.Y * scale.ScaleY + translate.Y;
        scale.ScaleX += zoom;
        scale.ScaleY += zoom;
        // Example: the pointer at child x 100 with scale 1 and translate 0 sits at 100. At scale
        // 1.2 the translate becomes 100 − 120 = −20, which keeps that point at 100.
        translate.X = absoluteX - relative.X * scale.ScaleX;
        translate.Y = absoluteY - relative.Y * scale.ScaleY;
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (_child?.RenderTransform is not TransformGroup)
        {
            return;
        }

        TranslateTransform translate = GetTranslate();
        _panStart = e.GetPosition(this);
        // The drag is measured in the border's coordinates, which the transform does not move,
        // against the translation at the moment of the press.
        _panOrigin = new Point(translate.X, translate.Y);
        Cursor = Cursors.Hand;
        _child.CaptureMouse();
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_child == null)
        {
            return;
        }

        _child.ReleaseMouseCapture();
        Cursor = Cursors.Arrow;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_child?.IsMouseCaptured != true)
        {
            return;
        }

        TranslateTransform translate = GetTranslate();
        // The new translation is the saved translation plus the pointer's offset since the press.
        // Panning is not bounded.
        Vector moved = _panStart - e.GetPosition(this);
        translate.X = _panOrigin.X - moved.X;
        translate.Y = _panOrigin.Y - moved.Y;
    }

    #endregion

    /// <summary>
    /// Both helpers expect the group set up by Child. First throws if the group lacks that
    /// transform type.
    /// </summary>
    private ScaleTransform GetScale() => ((TransformGroup)_child.RenderTransform).Children.OfType<ScaleTransform>().First();

    private TranslateTransform GetTranslate() => ((TransformGroup)_child.RenderTransform).Children.OfType<TranslateTransform>().First();
}
