/*
 * Static WPF helpers. UpdateUi yields briefly and then queues a layout pass on the main window.
 * The ToClipboard and ToFile extensions take either a FrameworkElement, which is first drawn into
 * a 96-DPI bitmap through a VisualBrush, or an ImageSource that is already a bitmap. Saving asks
 * the user for a path and picks the encoder from the typed extension; WebP goes through an
 * in-memory PNG into ImageSharp. Failures are logged, and except in the ImageSource clipboard
 * copy, shown through an IDialogService resolved from Ioc.
 */
using Microsoft.Win32;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using SixLabors.ImageSharp;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;
using Rect = System.Windows.Rect;

namespace AppearanceElementsApp.Core.Base.Helpers;

/// <summary>
/// Provides helper functions for working with UI elements.
/// </summary>
public static class UiHelper
{
    /// <summary>
    /// Waits one millisecond - thereby forcing the GUI to update itself.
    /// </summary>
    /// <returns>A <see cref="Task"/> object.</returns>
    public static async Task UpdateUi()
    {
        // Skips all work once the dispatcher is shutting down or has shut down, because queued
        // work would no longer be processed.
        if (Application.Current.Dispatcher.HasShutdownStarted || Application.Current.Dispatcher.HasShutdownFinished)
            return;

        // The short delay yields back to the caller's context before the render-priority layout
        // request is queued.
        await Task.Delay(1);
        try
        {
            // BeginInvoke queues the call without waiting, so the returned task can complete
            // before UpdateLayout actually runs. The catch only covers errors raised while
            // queuing, not errors from the layout pass.
            Application.Current.Dispatcher.BeginInvoke(() => { Application.Current.MainWindow?.UpdateLayout(); }, DispatcherPriority.Render);
        }
        catch (Exception e)
        {
            RLog.Error(e, "Unable to refresh UI.");
        }
    }

    /// <summary>
    /// Copies the image of a FrameworkElement to the clipboard.
    /// </summary>
    /// <param name="element">Element to copy to the clipboard.</param>
    public static void ToClipboard(this FrameworkElement? element)
    {
        if (element is null)
            return;

        try
        {
            // Actual sizes are device-independent units, and at 96 DPI one unit is one pixel, so a
            // 120.6 x 40.4 element gives a 121 x 40 bitmap. An element that has not been laid out
            // has zero size, which RenderTargetBitmap rejects, and that failure ends in the catch.
            var width = element.ActualWidth;
            var height = element.ActualHeight;

            var renderBitmap = new RenderTargetBitmap(
                (int)Math.Round(width), (int)Math.Round(height), 96, 96, PixelFormats.Default);

            // The element is painted through a VisualBrush into a rectangle at the origin, so it
            // lands at the bitmap's top-left whatever its offset within its parent.
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                var vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), new System.Windows.Size(width, height)));
            }

            renderBitmap.Render(dv);
            Clipboard.SetImage(renderBitmap);
        }
        catch (Exception e)
        {
            // Errors are logged and then shown to the user with the exception message.
            RLog.Error(e, "Copying the element image to the clipboard failed.");
            Ioc.Resolve<IDialogService>()
               .ShowMessageBox("LOC_Error", "LOC_Save_Error", e.Message, MessageIcons.Error);
        }
    }

    /// <summary>
    /// Copies the image of an Image control its source to the clipboard.
    /// </summary>
    /// <param name="imageSource">Image to copy to the clipboard.</param>
    public static void ToClipboard(this ImageSource? imageSource)
    {
        // Only BitmapSource-based sources are copied; others, such as a DrawingImage, are silently
        // ignored. With no try here, clipboard failures propagate to the caller.
        if ((imageSource as BitmapSource) is not { } image)
            return;

        Clipboard.SetImage(image);
    }

    /// <summary>
    /// Asks for a target path, then encodes on a separate thread through AsyncHelper.RunInThread,
    /// optionally showing a progress window. It returns quietly if the source is not a BitmapSource
    /// or the dialog is cancelled.
    /// </summary>
    public static async Task ToFile(this ImageSource? imageSource, bool showProgress = true)
    {
        if ((imageSource as BitmapSource) is not { } image)
            return;

        // Declared outside the try so that both catch and finally can close the progress window.
        IProcessProgressHandler? processProgressWindowHandler = null;
        try
        {
            var localizationService = Ioc.Resolve<ILocalizationService>();
            var saveFileDialog = new SaveFileDialog
            {
                Title = localizationService.GetStringFromKey("LOC_Save_Image_To_File_Dialog_Title"),
                Filter =
                "PNG Image [lossless] (*.png)|*.png|" +
                "WebP Image [lossless] (*.webp)|*.webp|" +
                "JPEG Image [lossy] (*.jpg)|*.jpg|" +
                "Bitmap Image [lossless] (*.bmp)|*.bmp",
                DefaultExt = "png"
            };

            // ShowDialog returns false or null on cancel, so the method leaves before any progress
            // window is opened.
            if (saveFileDialog.ShowDialog() is not true)
                return;

            // The format follows the typed extension, lowercased so ".PNG" matches, not the
            // selected filter. An extension that is not listed, such as ".gif", is encoded as PNG
            // but keeps its name.
            var fileExtension = Path.GetExtension(saveFileDialog.FileName).ToLower();
            if (showProgress)
            {
                // WebP shows two steps and the other formats one. The later SetProgress calls pass
                // 0 and 1, matching positions in these arrays.
                processProgressWindowHandler = fileExtension == ".webp" ?
                    Ioc.Resolve<IDialogService>()
                       .ShowProgressWindow("LOC_Saving_Image_To_File", new[] { "LOC_Saving_Image_Preparing", "LOC_Saving_Image_Encoding_Webp" }) :
                    Ioc.Resolve<IDialogService>()
                       .ShowProgressWindow("LOC_Saving_Image_To_File", new[] { "LOC_Saving_Image_Writing_To_File" });
            }

            await AsyncHelper.RunInThread(() =>
            {
                if (fileExtension == ".webp")
                {
                    // WebP bounces through a lossless PNG snapshot; ImageSharp does not expose a WPF
                    // BitmapSource writer, so this avoids quality loss before the WebP encode.
                    var intermediatePngEncoder = new PngBitmapEncoder();
                    intermediatePngEncoder.Frames.Add(BitmapFrame.Create(image));
                    using (var memoryStream = new MemoryStream())
                    {
                        intermediatePngEncoder.Save(memoryStream);
                        // Marks the first WebP step, the PNG snapshot, as done.
                        processProgressWindowHandler?.SetProgress(1.0, 0);
                        // Saving leaves the stream positioned at its end, so it is rewound before
                        // ImageSharp reads it.
                        memoryStream.Position = 0;
                        using var sharpImage = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(memoryStream);
                        using var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                        sharpImage.Save(fileStream, new SixLabors.ImageSharp.Formats.Webp.WebpEncoder
                        {
                            Method = SixLabors.ImageSharp.Formats.Webp.WebpEncodingMethod.BestQuality,
                            FileFormat = SixLabors.ImageSharp.Formats.Webp.WebpFileFormatType.Lossless
                        });
                        processProgressWindowHandler?.SetProgress(1.0, 1);
                        // This return only leaves the lambda, which skips the shared encoder path
                        // below.
                        return;
                    }
                }

                // Only ".jpg" and ".bmp" are matched, so ".jpeg" falls through to PNG.
                BitmapEncoder encoder = fileExtension switch
                {
                    ".jpg" => new JpegBitmapEncoder(),
                    ".bmp" => new BmpBitmapEncoder(),
                    _ => new PngBitmapEncoder()
                };
                encoder.Frames.Add(BitmapFrame.Create(image));
                using var stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                encoder.Save(stream);
                // Completes the single "writing" step.
                processProgressWindowHandler?.SetProgress(1.0, 0);
            });
        }
        catch (Exception e)
        {
            RLog.Error(e, "Saving the image failed.");
            // The progress window is closed before the error box appears. finally closes it again
            // on every path, including cancel, where the handler is still null.
            processProgressWindowHandler?.Close();
            Ioc.Resolve<IDialogService>()
               .ShowMessageBox("LOC_Error", "LOC_Save_Error", e.Message, MessageIcons.Error);
        }
        finally
        {
            processProgressWindowHandler?.Close();
        }
    }

    /// <summary>
    /// Save the image representation of a FramworkElement to a file.
    /// </summary>
    /// <param name="element">Element to render and save to an image.</param>
    public static void ToFile(this FrameworkElement? element)
    {
        // Unlike the ImageSource overload, this runs entirely on the calling thread with no
        // progress window. The element is rendered before the dialog opens, so the saved image
        // shows its state at the time of the call.
        if (element == null)
            return;

        try
        {
            // Get the localization service.
            var localizationService = Ioc.Resolve<ILocalizationService>();

            var width = element.ActualWidth;
            var height = element.ActualHeight;

            // Pbgra32 keeps an alpha channel, so transparent parts of the element stay transparent
            // in PNG and WebP output.
            var renderBitmap = new RenderTargetBitmap(
                (int)Math.Round(width), (int)Math.Round(height), 96, 96, PixelFormats.Pbgra32);

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                var vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), new System.Windows.Size(width, height)));
            }

            renderBitmap.Render(dv);

            var saveFileDialog = new SaveFileDialog
            {
                Title = localizationService.GetStringFromKey("LOC_Save_Image_To_File_Dialog_Title"),
                Filter =
                    "PNG Image [lossless] (*.png)|*.png|" +
                    "WebP Image [lossless] (*.webp)|*.webp|" +
                    "JPEG Image [lossy] (*.jpg)|*.jpg|" +
                    "Bitmap Image [lossless] (*.bmp)|*.bmp",
                DefaultExt = "png"
            };

            // On cancel the rendered bitmap is simply dropped and nothing is written.
            if (saveFileDialog.ShowDialog() == true)
            {
                var fileExtension = Path.GetExtension(saveFileDialog.FileName).ToLower();
                switch (fileExtension)
                {
                    // Same PNG-to-ImageSharp route as the async overload: the PNG is built in
                    // memory, loaded as Rgba32 and written as lossless WebP.
                    case ".webp":
                        // Render to PNG bytes in memory, then load and re-save as WebP via ImageSharp.
                        var pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                        using (var memoryStream = new MemoryStream())
                        {
                            pngEncoder.Save(memoryStream);
                            // Rewinds the stream, which PngBitmapEncoder.Save left at its end, so
                            // ImageSharp reads from the first byte.
                            memoryStream.Position = 0;
                            using var sharpImage = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(memoryStream);
                            using var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                            sharpImage.Save(fileStream, new SixLabors.ImageSharp.Formats.Webp.WebpEncoder
                            {
                                Method = SixLabors.ImageSharp.Formats.Webp.WebpEncodingMethod.BestQuality,
                                FileFormat = SixLabors.ImageSharp.Formats.Webp.WebpFileFormatType.Lossless
                            });
                        }

                        break;
                    default:
                    {
                        // Any extension other than ".jpg" or ".bmp", including ".jpeg", is written
                        // as PNG.
                        BitmapEncoder encoder = fileExtension switch
                        {
                            ".jpg" => new JpegBitmapEncoder(),
                            ".bmp" => new BmpBitmapEncoder(),
                            _ => new PngBitmapEncoder()
                        };
                        encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                        using var stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                        encoder.Save(stream);
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors from rendering, the dialog, encoding or file access all end up here and are
            // reported the same way.
            RLog.Error(e, "Saving the image failed.");
            Ioc.Resolve<IDialogService>()
               .ShowMessageBox("LOC_Error", "LOC_Save_Error", e.Message, MessageIcons.Error);
        }
    }
}
