/*
 * Averages a bitmap's colour over a sparse grid of pixels, skipping any pixel inside one of the
 * enlarged exclusion circles. The image is converted to Bgr32 and copied into a byte buffer, and
 * each kept sample is added to per-channel sums. The result is the mean as red, green, blue values
 * in 0 to 255. It is null for an empty image or when every sample is excluded.
 */
namespace AppearanceElementsApp.Backend.Image_Manipulation;

using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class SurfaceColourSampler {
  public readonly record struct ExclusionCircle(
    double CenterX,
    double CenterY,
    double Radius);

  /// <summary>
  /// With this scale, a circle of radius 10 excludes pixels up to 11.5 away from its centre.
  /// </summary>
  public const double DefaultExclusionScale = 1.15;
  /// <summary>
  /// A step of 2 samples every other row and column, so about a quarter of the pixels.
  /// </summary>
  public const int DefaultStep = 2;

  public static List<double> SampleMeanRgb(
    BitmapSource image,
    IReadOnlyCollection<ExclusionCircle> exclusions,
    double exclusionScale = DefaultExclusionScale,
    int step = DefaultStep) {

    if (image == null || image.PixelWidth <= 0 || image.PixelHeight <= 0)
      return null;

    // A step below 1 would stop the loops from advancing, so it is raised to 1.
    step = Math.Max(1, step);

    var converted = image.Format == PixelFormats.Bgr32
      ? image
      : new FormatConvertedBitmap(image, PixelFormats.Bgr32, null, 0);

    var width = converted.PixelWidth;
    var height = converted.PixelHeight;
    // Bgr32 uses four bytes per pixel, so each row is exactly width times 4 bytes.
    var stride = width * 4;

    var pixels = new byte[stride * height];
    converted.CopyPixels(pixels, stride, 0);

    // Radii are squared once, so the per-pixel test needs no square root. A negative radius counts
    // as 0.
    var expandedExclusions = exclusions
      .Select(c => (
        c.CenterX,
        c.CenterY,
        RadiusSquared: Math.Pow(Math.Max(0, c.Radius) * exclusionScale, 2)))
      .ToArray();

    double totalRed = 0;
    double totalGreen = 0;
    double totalBlue = 0;
    long count = 0;

    for (var y = 0; y < height; y += step) {
      var rowOffset = y * stride;

      for (var x = 0; x < width; x += step) {
        if (IsExcluded(x, y, expandedExclusions))
          continue;

        var pixelOffset = rowOffset + (x * 4);

        // Bgr32 stores blue, green, red, then an unused byte.
        totalBlue += pixels[pixelOffset];
        totalGreen += pixels[pixelOffset + 1];
        totalRed += pixels[pixelOffset + 2];
        count++;
      }
    }

    if (count == 0)
      return null;
    else
      return new List<double>(3) {
        totalRed / count,
        totalGreen / count,
        totalBlue / count
      };
  }

  private static bool IsExcluded(
    int x,
    int y,
    (double CenterX, double CenterY, double RadiusSquared)[] exclusions) {

    foreach (var (centerX, centerY, radiusSquared) in exclusions) {
      var deltaX = x - centerX;
      var deltaY = y - centerY;

      // Take a centre at (10, 10) and radius 4 with scale 1.15: the squared limit is 21.16. Pixel
      // (13, 13) gives 18 and is excluded, while (14, 13) gives 25 and is kept.
      if ((deltaX * deltaX) + (deltaY * deltaY) <= radiusSquared)
        return true;
    }

    return false;
  }
}
