/*
 * Code-behind for a WPF image view where the user places pick points on a displayed bitmap. It
 * either fills a fixed list of predefined points in turn or records free clicks into a bounded
 * history. Each point is held both in screen space (position on the rendered Image control) and in
 * image space (bitmap pixels), converted by scaling with the ActualWidth/PixelWidth and
 * ActualHeight/PixelHeight ratios. Mouse moves update a cursor marker and copy the bitmap region
 * under the cursor into a zoom preview. Size changes rescale stored screen coordinates so markers
 * stay over the same pixels. All shared state lives in the view model taken from DataContext.
 */
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.Resources.Shared;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;

/// <summary>
///     Interaction logic for CrossCutAdhesionModulePage.xaml
/// </summary>
public partial class CrossCutAdhesionModulePage : UserControl
{
    public CrossCutAdhesionModulePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Resets the first ZoomBorderControl found among the visual children of the button's parent
    /// Grid, and does nothing when none is found.
    /// </summary>
    private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
    {
        var zoomBorders = ((Button)sender)?.FindParentOfType<Grid>()?.FindVisualChildren<ZoomBorderControl>()?.ToList();
        if (zoomBorders != null && zoomBorders.Count > 0) zoomBorders.First().Reset();
    }

    private void CrossCutAdhesionModule_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is CrossCutAdhesionModuleViewModel viewModel)
        {
            // In free-click mode, points left from earlier use are discarded on load and no screen
            // positions are recomputed.
            if (!viewModel.UsePredefined && viewModel.PickPoints != null && viewModel.PickPoints.Count > 0)
            {
                viewModel.PickPoints.Clear();
                return;
            }

            if (viewModel.PickPoints != null)
                foreach (var mousePoint in viewModel.PickPoints)
                {
                    if (viewModel.EnableDebug) mousePoint.DebugEnabled = true;
                    // Screen positions are rebuilt from image-space coordinates because the
                    // control may render at a different size than when the point was stored. This
                    // is skipped without a source, since the conversion casts Source to
                    // BitmapSource.
                    if (ImgMainDisplay.Source != null &&
                        mousePoint.ScreenSpaceCoord != GetScreenSpaceFromImageSpace(mousePoint.ImageSpaceCoord, ImgMainDisplay))
                    {
                        mousePoint.ScreenSpaceCoord = GetScreenSpaceFromImageSpace(mousePoint.ImageSpaceCoord, ImgMainDisplay);
                    }
                }
        }

    }

    private void ImgMainDisplay_OnMouseMove(object sender, MouseEventArgs e)
    {
        if (DataContext is CrossCutAdhesionModuleViewModel vm)
        {
            // In free mode the cursor marker takes the view model's default shape. In predefined
            // mode it copies the look of the point that the next click will place.
            if (!vm.UsePredefined)
            {
                vm.MouseLocationShape.ShapeType = vm.PointShapeType;
                vm.MouseLocationShape.DebugEnabled = vm.EnableDebug;
            }
            else
            {
                // With an out-of-range index the handler returns before the cursor position and
                // the zoom preview are updated. A null PickPoints list skips this block and still
                // updates both.
                if (vm.PickPoints != null && (vm.PickPoints.Count == 0 || vm.CurrentPointIndex < 0 || vm.CurrentPointIndex >= vm.PickPoints.Count))
                {
                    return;
                }

                if (vm.PickPoints != null)
                {
                    vm.MouseLocationShape.ShapeType = vm.PickPoints[vm.CurrentPointIndex].ShapeType;

                    vm.MouseLocationShape.MousePointerOffset = vm.PickPoints[vm.CurrentPointIndex].MousePointerOffset;
                    vm.MouseLocationShape.DebugEnabled = vm.PickPoints[vm.CurrentPointIndex].DebugEnabled;
                    vm.MouseLocationShape.Rotation = vm.PickPoints[vm.CurrentPointIndex].Rotation;
                    vm.MouseLocationShape.ShapeBrushColor = vm.PickPoints[vm.CurrentPointIndex].ShapeBrushColor;
                }
            }

            var screenPosition = e.GetPosition(ImgMainDisplay);
            vm.MouseLocationShape.ScreenSpaceCoord = screenPosition;
            // Example: the cursor at X=200 on a 400-wide control showing a 1600-pixel-wide bitmap
            // maps to 200/400*1600 = 800.
            vm.MouseLocationShape.ImageSpaceCoord = new Point
            {
                X = (screenPosition.X / ((Image)sender).ActualWidth) * ((BitmapSource)((Image)sender).Source).PixelWidth,
                Y = (screenPosition.Y / ((Image)sender).ActualHeight) * ((BitmapSource)((Image)sender).Source).PixelHeight
            };
            vm.MouseLocationShape.IsPlaced = true;

            if (vm.DisplayedImage != null)
            {
                var position = vm.MouseLocationShape.ImageSpaceCoord;
                // Centers the preview window on the cursor: a 100-pixel-wide preview with the
                // cursor at X=800 gives offset 800-50 = 750.
                var sourceOffsetX = (int)(position.X - (vm.ZoomPreviewImage).PixelWidth / 2f);
                position = vm.MouseLocationShape.ImageSpaceCoord;
                var sourceOffsetY = (int)(position.Y - (vm.ZoomPreviewImage).PixelHeight / 2f);


                // Clamping keeps the copied rectangle inside DisplayedImage. A cursor at X=20
                // gives -30, clamped to 0. On a 2000-wide image, offset 1950 is clamped to
                // 2000-100 = 1900.
                if (sourceOffsetX < 0) sourceOffsetX = 0;
                if (sourceOffsetY < 0) sourceOffsetY = 0;

                if (sourceOffsetX >= (vm.DisplayedImage).PixelWidth - (vm.ZoomPreviewImage).PixelWidth)
                    sourceOffsetX = (vm.DisplayedImage).PixelWidth - (vm.ZoomPreviewImage).PixelWidth;
                if (sourceOffsetY >= (vm.DisplayedImage).PixelHeight - (vm.ZoomPreviewImage).PixelHeight)
                    sourceOffsetY = (vm.DisplayedImage).PixelHeight - (vm.ZoomPreviewImage).PixelHeight;

                // Writes straight into the preview's back buffer, passing a buffer size of the
                // preview height times its stride.
                vm.DisplayedImage.CopyPixels(new Int32Rect(sourceOffsetX, sourceOffsetY, vm.ZoomPreviewImage.PixelWidth, vm.ZoomPreviewImage.PixelHeight),
                    vm.ZoomPreviewImage.BackBuffer, vm.ZoomPreviewImage.PixelHeight * vm.ZoomPreviewImage.BackBufferStride, vm.ZoomPreviewImage.BackBufferStride);

                // Marking the whole preview dirty makes WPF re-render the pixels just written.
                vm.ZoomPreviewImage.Lock();
                vm.ZoomPreviewImage.AddDirtyRect(new Int32Rect(0, 0, vm.ZoomPreviewImage.PixelWidth, vm.ZoomPreviewImage.PixelHeight));
                vm.ZoomPreviewImage.Unlock();
            }

        }
    }

    private void ImgMainDisplayMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Ctrl+left-click is not handled here, so only a plain left click places a point.
            if (DataContext is CrossCutAdhesionModuleViewModel vm && e.LeftButton == MouseButtonState.Pressed && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                var image = (Image)sender;
                // The position is relative to the image control, which is the same space as
                // ScreenSpaceCoord.
                var clickPoint = Mouse.GetPosition(sender as Image);

                if (vm.UsePredefined)
                {
                    // An out-of-range index yields null, so no point is placed, but the index
                    // below still advances.
                    var selectedPoint = vm.PickPoints != null && vm.CurrentPointIndex >= 0 && vm.CurrentPointIndex < vm.PickPoints.Count
                        ? vm.PickPoints[vm.CurrentPointIndex]
                        : null;

                    if (selectedPoint != null)
                    {
                        selectedPoint.ScreenSpaceCoord = new Point(clickPoint.X, clickPoint.Y);
                        selectedPoint.ImageSpaceCoord = new Point
                        {
                            X = (clickPoint.X / image.ActualWidth) * ((BitmapSource)image.Source).PixelWidth,
                            Y = (clickPoint.Y / image.ActualHeight) * ((BitmapSource)image.Source).PixelHeight,
                        };
                        selectedPoint.DebugEnabled = vm.EnableDebug;
                        selectedPoint.IsPlaced = true;
                    }

                    // The index advances on every click and wraps: with 3 points, clicks fill 0,
                    // 1, 2 and then 0 again. If PickPoints is null it keeps increasing without
                    // wrapping.
                    vm.CurrentPointIndex++;
                    if (vm.PickPoints != null && vm.CurrentPointIndex >= vm.PickPoints.Count)
                        vm.CurrentPointIndex = 0;
                }

                else
                {
                    var newPoint = new MouseInputPoint
                    {
                        ScreenSpaceCoord = new Point(clickPoint.X, clickPoint.Y),
                        ImageSpaceCoord = new Point
                        {
                            X = (clickPoint.X / image.ActualWidth) * ((BitmapSource)image.Source).PixelWidth,
                            Y = (clickPoint.Y / image.ActualHeight) * ((BitmapSource)image.Source).PixelHeight,
                        },
                        ShapeType = vm.PointShapeType,
                        DebugEnabled = vm.EnableDebug,
                        IsPlaced = true
                    };
                    // The newest point goes to index 0. At MaxHistoryCount the oldest (last) point
                    // is dropped first: with a max of 5 and 5 points, one is removed and one
                    // inserted, so the count stays 5.
                    if (vm.PickPoints != null && vm.PickPoints.Count >= vm.MaxHistoryCount)
                    {
                        vm.PickPoints.Remove(vm.PickPoints.Last());
                        vm.PickPoints.Insert(0, newPoint);
                    }
                    else
                    {
                        vm.PickPoints?.Insert(0, newPoint);
                    }
                }


            }
        }
        catch (Exception ex)
        {
            // The log file is sent in the background without awaiting, so the handler returns at
            // once.
            RLog.Error(ex, "Unable to process click on cross-cut image.");
            AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
        }
    }
    /// <summary>
    /// Same behavior as Btn_Reset_Image_View_Click.
    /// </summary>
    private void BtnResetImageClick(object sender, RoutedEventArgs e)
    {
        var zoomBorders = ((Button)sender)?.FindParentOfType<Grid>()?.FindVisualChildren<ZoomBorderControl>()?.ToList();
        if (zoomBorders != null && zoomBorders.Count > 0) zoomBorders.First().Reset();
    }

    private void PointCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is CrossCutAdhesionModuleViewModel vm)
        {
            var prevSize = e.PreviousSize;
            var newSize = e.NewSize;

            // Despite the names, the height ratio scales Y and the width ratio scales X. For
            // example, a width change from 400 to 600 gives 1.5, moving a point at X=100 to X=150.
            var xChangeRate = newSize.Height / prevSize.Height;
            var yChangeRate = newSize.Width / prevSize.Width;

            // On the first layout the previous size is 0, so the ratio is positive infinity and
            // rescaling is skipped.
            if (!double.IsPositiveInfinity(yChangeRate) && !double.IsPositiveInfinity(xChangeRate) && vm.PickPoints != null)
            {
                foreach (var pickPoint in vm.PickPoints)
                {
                    pickPoint.ScreenSpaceCoord = new Point
                    {
                        X = pickPoint.ScreenSpaceCoord.X * yChangeRate,
                        Y = pickPoint.ScreenSpaceCoord.Y * xChangeRate,
                    };
                }
            }
        }
    }

    /// <summary>
    /// This is the inverse of the screen-to-image mapping: image X=800 in a 1600-pixel bitmap on a
    /// 400-wide control gives 800/1600*400 = 200.
    /// </summary>
    private static Point GetScreenSpaceFromImageSpace(Point imageSpacePoint, Image image)
    {
        return new Point()
        {
            X = (imageSpacePoint.X / ((BitmapSource)image.Source).PixelWidth) * image.ActualWidth,
            Y = (imageSpacePoint.Y / ((BitmapSource)image.Source).PixelHeight) * image.ActualHeight
        };
    }

    private void AutoRoiSquareCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is CrossCutAdhesionModuleViewModel viewModel)
        {
            // Publishes the canvas's rendered size to the view model on every resize.
            viewModel.AutoRoiSquareCanvasSize = new Size(e.NewSize.Width, e.NewSize.Height);
        }
    }
}
