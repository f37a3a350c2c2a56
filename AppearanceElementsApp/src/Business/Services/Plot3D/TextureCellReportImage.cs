using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PdfExport;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.Aesthetix;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// Builds the report's "Cell" image: the measured height map with the detected bright cells
/// drawn over it, flattened to one document-ready JPEG.
/// </summary>
public static class TextureCellReportImage
{
    /// <summary>Caption naming the image in the analysis request.</summary>
    public const string Title = "Cell";

    /// <summary>Upper bound on the composed image's longer side, in pixels.</summary>
    private const int MaxImageSide = 1000;

    // Finer than the encoder's default of 75, for the bright cell outlines.
    private const int JpegQuality = 90;

    /// <summary>
    /// The cell image as a report entry, or null when the measurement has no overlay or no
    /// complete full-resolution grid to measure.
    /// </summary>
    public static PdfGeneratedImage Create(AesthetixCompositeResult result)
    {
        _3DPlotData plot = result.Texture3DPlotData;
        // Also rejects a height array whose length is not exactly columns × rows, because the
        // bitmap built from it needs that many samples.
        if (plot is null || !IsFullGrid(plot)) return null;

        BitmapSource overlay = result.CellOverlay as BitmapSource;
        // The overlay is drawn on the dispatcher thread, so it must be frozen. An overlay that
        // cannot be frozen yields no image at all.
        if (overlay is null || !TryFreeze(overlay)) return null;

        return new PdfGeneratedImage(Title, ComposeJpeg(CreateHeightMap(plot), overlay));
    }

    /// <summary>Normalised grayscale height map with its rows flipped on the Y axis, so that
    /// row 0 is the top edge of the measured area.</summary>
    public static BitmapSource CreateHeightMap(_3DPlotData plotData)
    {
        // Gray32Float keeps every sample; the normalisation is SharedImageManipulation's.
        BitmapSource heightMap = SharedImageManipulation.Normalise_Image_Pixels(BitmapSource.Create(
            plotData.Columns, plotData.Rows, 92, 92,
            PixelFormats.Gray32Float, null,
            SharedImageManipulation.Inverse_Data_Y_Axis(plotData.HeightData, plotData.Rows),
            plotData.Columns * 4));
        heightMap.Freeze();   // cross-thread: built here, encoded on the UI dispatcher
        return heightMap;
    }

    /// <summary>The height map with the cell image over it, at one shared size, as JPEG bytes.
    /// Drawing and encoding run on the application's dispatcher thread.</summary>
    public static byte[] ComposeJpeg(BitmapSource heightMap, BitmapSource cells)
    {
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        // Off the UI thread, the method calls itself again through the dispatcher and blocks until
        // it is done. With no running application, it draws on the calling thread.
        if (dispatcher is not null && !dispatcher.CheckAccess())
            return dispatcher.Invoke(() => ComposeJpeg(heightMap, cells));

        // The scale only shrinks, never enlarges. A 2000 × 500 map gives a scale of 0.5 and a 1000
        // × 250 image, while a 640 × 480 map keeps its size.
        double scale = Math.Min(1.0, MaxImageSide / (double)Math.Max(heightMap.PixelWidth, heightMap.PixelHeight));
        // Max(1, …) keeps a very thin map from rounding to zero. For example, 5000 × 1 scales by
        // 0.2, and its height would otherwise round to 0.
        int width = Math.Max(1, (int)Math.Round(heightMap.PixelWidth * scale));
        int height = Math.Max(1, (int)Math.Round(heightMap.PixelHeight * scale));
        var bounds = new Rect(0, 0, width, height);

        var visual = new DrawingVisual();
        using (DrawingContext context = visual.RenderOpen())
        {
            context.DrawImage(heightMap, bounds);
            // Both images are stretched to the same bounds, so the cells cover the map whatever
            // their own pixel size. The cells are drawn second so they sit on top.
            context.DrawImage(cells, bounds);
        }

        // At 96 DPI one pixel is one device-independent unit, so bounds given in pixels fill the
        // target exactly.
        var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        target.Render(visual);

        var encoder = new JpegBitmapEncoder { QualityLevel = JpegQuality };
        // JPEG has no alpha channel, so the premultiplied target is converted to Bgr24 before
        // encoding.
        encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(target, PixelFormats.Bgr24, null, 0)));

        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    private static bool IsFullGrid(_3DPlotData plotData)
    {
        return plotData is not null
               && plotData.Columns > 0 && plotData.Rows > 0
               && plotData.HeightData is not null
               && plotData.HeightData.Length == plotData.Columns * plotData.Rows;
    }

    private static bool TryFreeze(Freezable image)
    {
        if (image.IsFrozen) return true;
        if (!image.CanFreeze) return false;
        image.Freeze();
        return true;
    }
}
