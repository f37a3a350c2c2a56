using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Backend.Image_Manipulation;

/// <summary>
/// Image helpers shared by the device communications, the result services and the report images:
/// decoding, cropping, scaling and turning images into height data.
/// </summary>
/// <remarks>
/// An Aesthetix image message is a 16-byte header of four little-endian 32-bit integers (width, height,
/// channels: 1, 3 or 4, and a reserved value) followed by the pixel rows, one byte per channel (B, G, R[, A]).
/// </remarks>
public static class SharedImageManipulation
{
    #region Constants

    /// <summary>
    /// Four 32-bit integers: width, height, channels and a reserved value.
    /// </summary>
    private const int _aesthetixHeaderLength = 16;
    private const double _dpi = 96;

    #endregion

    #region Decoding

    /// <summary>Decodes an encoded image (PNG, JPEG, BMP, ...) into a frozen bitmap.</summary>
    public static BitmapSource LoadImage(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return null;
        }

        using var stream = new MemoryStream(bytes);
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the MemoryStream can be disposed on
        // return. Freezing lets the bitmap be used from other threads.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Builds a bitmap from an Aesthetix image message; a one-channel image takes the palette when one is given.
    /// </summary>
    /// <returns>The bitmap, or null when the message holds no complete image.</returns>
    public static BitmapSource Create_Image_From_Aesthetix_Byte_Array(this byte[] input, BitmapPalette palette = null)
    {
        if (input == null || input.Length < _aesthetixHeaderLength)
        {
            return null;
        }

        var (width, height, channels) = ReadAesthetixHeader(input);
        var format = GetAesthetixFormat(channels, palette);
        // Rows carry no padding. For example, 640 x 480 with 3 channels gives a stride of 1920 and
        // needs 16 + 921600 bytes.
        int stride = width * channels;
        if (width <= 0 || height <= 0 || input.Length < _aesthetixHeaderLength + stride * height)
        {
            return null;
        }

        // Only Indexed8 takes the palette. ToArray copies the pixels, so the bitmap does not
        // depend on the input array.
        return BitmapSource.Create(width, height, _dpi, _dpi, format, format == PixelFormats.Indexed8 ? palette : null,
            input.AsSpan(_aesthetixHeaderLength, stride * height).ToArray(), stride);
    }

    /// <summary>
    /// Returns a writable bitmap with the size and format that an Aesthetix live-view header describes:
    /// the given bitmap when it already fits, otherwise a new one.
    /// </summary>
    public static WriteableBitmap UpdateWritableBitmapPropertiesFromAesthetixByteArray(Span<byte> header, BitmapPalette palette, WriteableBitmap bitmap)
    {
        // The header span must hold at least 16 bytes, because the range slice throws otherwise.
        var (width, height, channels) = ReadAesthetixHeader(header);
        var format = GetAesthetixFormat(channels, palette);

        // A new bitmap is made only when the size or format changes.
        if (bitmap != null && bitmap.PixelWidth == width && bitmap.PixelHeight == height && bitmap.Format == format)
        {
            return bitmap;
        }

        // WriteableBitmap needs a positive size, so a zero or negative header size gives 1 x 1.
        return new WriteableBitmap(Math.Max(1, width), Math.Max(1, height), _dpi, _dpi, format, format == PixelFormats.Indexed8 ? palette : null);
    }

    /// <summary>Copies a GDI+ bitmap (for example a camera frame) into a WPF bitmap.</summary>
    public static BitmapSource BitmapToBitmapSource(System.Drawing.Bitmap bitmap)
    {
        var rectangle = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
        // Format32bppArgb lies in memory as B, G, R, A, which is the byte order Bgra32 expects.
        var data = bitmap.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        try
        {
            // BitmapSource.Create copies the buffer, so unlocking afterwards leaves the result
            // intact.
            return BitmapSource.Create(bitmap.Width, bitmap.Height, _dpi, _dpi, PixelFormats.Bgra32, null,
                data.Scan0, data.Stride * bitmap.Height, data.Stride);
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    #endregion

    #region Cropping

    /// <summary>Cuts the given margins (left, right, top, bottom) off an image.</summary>
    public static BitmapSource Crop_Image_Data(this ImageSource source, int left, int right, int top, int bottom)
    {
        var bitmap = (BitmapSource)source;
        // Margins larger than the image still leave at least one pixel.
        int width = Math.Max(1, bitmap.PixelWidth - left - right);
        int height = Math.Max(1, bitmap.PixelHeight - top - bottom);
        // Min keeps the rectangle inside the image. For example, width 100 with left 80 and right
        // 40 gives width 1 at x = min(80, 99) = 80.
        return new CroppedBitmap(bitmap, new Int32Rect(Math.Min(left, bitmap.PixelWidth - width), Math.Min(top, bitmap.PixelHeight - height), width, height));
    }

    /// <summary>Cuts the centre of an image out at the given size (at most the image's own size).</summary>
    public static BitmapSource Crop_Image_To_Centre(BitmapSource source, int width, int height)
    {
        // Sizes are clamped to the image. The offsets round down, so cutting 50 out of 101 starts
        // at x = 25.
        width = Math.Clamp(width, 1, source.PixelWidth);
        height = Math.Clamp(height, 1, source.PixelHeight);
        return new CroppedBitmap(source, new Int32Rect((source.PixelWidth - width) / 2, (source.PixelHeight - height) / 2, width, height));
    }

    #endregion

    #region Pixel values

    /// <summary>
    /// The pixel values of an image, row by row: grey levels of a grey image, the mean of the channels of a colour one.
    /// </summary>
    public static float[] Get_Pixel_Data_As_Float(ImageSource source)
    {
        var bitmap = (BitmapSource)source;
        int width = bitmap.PixelWidth;
        int height = bitmap.PixelHeight;

        if (bitmap.Format == PixelFormats.Gray32Float)
        {
            var floats = new float[width * height];
            bitmap.CopyPixels(floats, width * 4, 0);
            return floats;
        }

        if (bitmap.Format == PixelFormats.Gray16)
        {
            var words = new ushort[width * height];
            bitmap.CopyPixels(words, width * 2, 0);
            return words.Select(w => (float)w).ToArray();
        }

        if (bitmap.Format == PixelFormats.Gray8)
        {
            var bytes = new byte[width * height];
            bitmap.CopyPixels(bytes, width, 0);
            return bytes.Select(b => (float)b).ToArray();
        }

        // Every other format is converted to Bgr32, whose fourth byte is unused, and B, G, R are
        // averaged. For example, (30, 60, 90) gives 60.
        var colour = new FormatConvertedBitmap(bitmap, PixelFormats.Bgr32, null, 0);
        var pixels = new byte[width * height * 4];
        colour.CopyPixels(pixels, width * 4, 0);
        var result = new float[width * height];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = (pixels[i * 4] + pixels[i * 4 + 1] + pixels[i * 4 + 2]) / 3f;
        }

        return result;
    }

    /// <summary>The raw pixel bytes of an image, row by row with no padding, in the image's own pixel format.</summary>
    public static byte[] Get_Pixel_Data_As_Byte(this BitmapSource source)
    {
        // Rounds bits up to whole bytes. For example, 10 pixels at 1 bit each need 2 bytes.
        int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
        var bytes = new byte[stride * source.PixelHeight];
        source.CopyPixels(bytes, stride, 0);
        return bytes;
    }

    /// <summary>Turns row-by-row data upside down, for plots whose y axis points up.</summary>
    public static float[] Inverse_Data_Y_Axis(this float[] data, int rows)
    {
        // Null data or no rows returns the same array unchanged.
        if (data == null || rows <= 0)
        {
            return data;
        }

        // Elements beyond rows * columns stay 0 in the result.
        int columns = data.Length / rows;
        var result = new float[data.Length];
        for (int row = 0; row < rows; row++)
        {
            Array.Copy(data, row * columns, result, (rows - 1 - row) * columns, columns);
        }

        return result;
    }

    /// <summary>Stretches an image's values over the whole grey range (darkest to black, brightest to white).</summary>
    public static BitmapSource Normalise_Image_Pixels(ImageSource source)
    {
        var bitmap = (BitmapSource)source;
        float[] values = Get_Pixel_Data_As_Float(bitmap);
        // An empty image skips Min and Max, which throw on an empty sequence.
        float min = values.Length == 0 ? 0 : values.Min();
        float max = values.Length == 0 ? 0 : values.Max();
        float range = max - min;

        var grey = new byte[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            // A flat image becomes all black. For example, with min 10 and max 20, a value of 15
            // gives 127.5, which rounds to 128.
            grey[i] = range > 0 ? (byte)Math.Round((values[i] - min) / range * 255) : (byte)0;
        }

        return BitmapSource.Create(bitmap.PixelWidth, bitmap.PixelHeight, _dpi, _dpi, PixelFormats.Gray8, null, grey, bitmap.PixelWidth);
    }

    /// <summary>Multiplies every channel of an image by a factor, clipping at white (a brighter or darker copy).</summary>
    public static BitmapSource Multiply_Image_Pixel_Value_By_Double(ImageSource source, double factor)
    {
        var bitmap = (BitmapSource)source;
        // Gray8 keeps one byte per pixel, and every other format is converted to Bgra32.
        var format = bitmap.Format == PixelFormats.Gray8 ? PixelFormats.Gray8 : PixelFormats.Bgra32;
        var converted = bitmap.Format == format ? bitmap : new FormatConvertedBitmap(bitmap, format, null, 0);
        int bytesPerPixel = format.BitsPerPixel / 8;
        int stride = converted.PixelWidth * bytesPerPixel;
        var pixels = new byte[stride * converted.PixelHeight];
        converted.CopyPixels(pixels, stride, 0);

        for (int i = 0; i < pixels.Length; i++)
        {
            // Alpha stays as it is
            if (bytesPerPixel == 4 && i % 4 == 3)
            {
                continue;
            }

            // For example, 200 * 1.5 = 300 clips to 255, and a negative factor clips to 0.
            pixels[i] = (byte)Math.Clamp(Math.Round(pixels[i] * factor), 0, 255);
        }

        return BitmapSource.Create(converted.PixelWidth, converted.PixelHeight, _dpi, _dpi, format, null, pixels, stride);
    }

    #endregion

    #region Helpers

    private static (int Width, int Height, int Channels) ReadAesthetixHeader(ReadOnlySpan<byte> input)
    {
        var header = MemoryMarshal.Cast<byte, int>(input[.._aesthetixHeaderLength]);
        // Cast reads in machine byte order. A channel count other than 1, 3 or 4 is treated as 1,
        // and the reserved value is ignored.
        return (header[0], header[1], header[2] is 1 or 3 or 4 ? header[2] : 1);
    }

    /// <summary>
    /// One channel gives a grey image, or an indexed one when a palette is given.
    /// </summary>
    private static PixelFormat GetAesthetixFormat(int channels, BitmapPalette palette) => channels switch
    {
        3 => PixelFormats.Bgr24,
        4 => PixelFormats.Bgra32,
        _ => palette != null ? PixelFormats.Indexed8 : PixelFormats.Gray8
    };

    #endregion
}
