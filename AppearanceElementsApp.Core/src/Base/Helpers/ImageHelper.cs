/*
 * Flattens a list of images into one frozen bitmap. Each BitmapSource is drawn over the same
 * rectangle, sized to the largest width and height. Drawing follows list order, so later images
 * paint over earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Core.Base.Helpers;

public static class ImageHelper
{
    public static ImageSource MergeToImageSource(this IReadOnlyList<ImageSource> images)
    {
        ArgumentNullException.ThrowIfNull(images);
        if (images.Count == 0) throw new ArgumentException("At least one image is required.", nameof(images));

        // Filter out non-BitmapSource and ensure we have at least one valid image
        var bitmapImages = images.OfType<BitmapSource>().ToList();
        // Non-bitmap sources such as drawings are dropped without error; only a list left with no
        // bitmaps at all is rejected.
        if (bitmapImages.Count == 0) throw new ArgumentException("At least one bitmap image is required.", nameof(images));

        // Find the maximum dimensions
        var maxWidth = bitmapImages.Max(image => image.PixelWidth);
        var maxHeight = bitmapImages.Max(image => image.PixelHeight);

        // Create a merged image
        var drawingVisual = new DrawingVisual();
        using (var drawingContext = drawingVisual.RenderOpen())
        {
            // Every image is stretched to fill the whole rect. For example, a 16x16 and a 32x24
            // image both end up covering 32x24.
            var rect = new Rect(0, 0, maxWidth, maxHeight);
            foreach (var image in bitmapImages)
            {
                drawingContext.DrawImage(image, rect);
            }
        }

        // At 96 DPI one device-independent unit is one pixel, so the rect above maps exactly onto
        // this bitmap.
        var renderTargetBitmap = new RenderTargetBitmap(
            maxWidth,
            maxHeight,
            96,
            96,
            PixelFormats.Pbgra32);

        renderTargetBitmap.Render(drawingVisual);


        // Freezing makes the bitmap read-only and usable from threads other than the one that
        // rendered it.
        renderTargetBitmap.Freeze();
        return renderTargetBitmap;
    }
}
