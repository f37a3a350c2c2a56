using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Loads and caches calibration reference images from disk.
/// </summary>
public static class CalibrationImageProvider {
    private static readonly Dictionary<string, ImageSource?> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a calibration image by its file name (without extension).
    /// </summary>
    /// <param name="imageName">
    /// The image name without file extension.
    /// </param>
    /// <returns>
    /// The loaded <see cref="ImageSource"/>, or <c>null</c> if not found.
    /// </returns>
    public static ImageSource? GetImage(string imageName) {
        // Keys ignore case, and null results are cached too, so a missing file is checked only
        // once per process.
        if (_cache.TryGetValue(imageName, out var cached)) {
            return cached;
        }

        ImageSource? result = null;
        try {
            string filePath = Path.Combine(
                AppContext.BaseDirectory, "UI", "Resources", "Images", "Calibrations", $"{imageName}.png");

            if (File.Exists(filePath)) {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(filePath);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                // Frozen so the cached image can be shared across threads.
                bitmap.Freeze();
                result = bitmap;
            }
        } catch (Exception ex) {
            RLog.Warning($"Failed to load calibration image '{imageName}': {ex.Message}");
        }

        // Also stores null after a failed load, so the failure is not retried.
        _cache[imageName] = result;
        return result;
    }
}
