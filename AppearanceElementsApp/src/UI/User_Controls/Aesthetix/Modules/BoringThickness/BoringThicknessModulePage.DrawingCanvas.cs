using System.Windows;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness;

public partial class BoringThicknessModulePage
{
    #region Drawing canvas

    /// <summary>
    /// Gives the view model the size of the canvas the circles are drawn on (the live image as laid out), which it
    /// scales between canvas and image pixels with.
    /// </summary>
    private void DrawingCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is not BoringThicknessModuleViewModel viewModel)
        {
            return;
        }

        viewModel.DrawingCanvasWidth = e.NewSize.Width;
        viewModel.DrawingCanvasHeight = e.NewSize.Height;
        UpdateDrawingCanvasZoom(viewModel);
    }

    /// <summary>Follows the zoom of the live image, so that the drawn lines keep their thickness on the screen.</summary>
    private void ZoomBorderZoomChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is BoringThicknessModuleViewModel viewModel)
        {
            UpdateDrawingCanvasZoom(viewModel);
        }
    }

    private void UpdateDrawingCanvasZoom(BoringThicknessModuleViewModel viewModel)
    {
        // Uses the first ScaleTransform in the image child's TransformGroup. The zoom falls back
        // to 1 when the child has no such group, when the group has no scale, or when ScaleX is
        // zero or negative. DrawingCanvasZoom therefore always stays positive.
        var scale = (Zb_Aspec_Image.Child?.RenderTransform as TransformGroup)?.Children.OfType<ScaleTransform>().FirstOrDefault();
        viewModel.DrawingCanvasZoom = scale?.ScaleX is > 0 ? scale.ScaleX : 1;
    }

    #endregion
}
