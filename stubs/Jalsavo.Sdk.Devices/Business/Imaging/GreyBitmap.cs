// Part of the stand-in for the maker's device SDK: encodes the simulated devices' grey images as 8-bit BMP files,
// which every image decoder reads.
namespace Jalsavo.Sdk.Devices.Business.Imaging;

/// <summary>Encodes 8-bit grey pixels as a BMP file.</summary>
internal static class GreyBitmap
{
    #region Methods

    /// <summary>Encodes <paramref name="pixels"/> (row by row, top row first) as an 8-bit BMP with a grey palette.</summary>
    public static byte[] Encode(byte[] pixels, int width, int height)
    {
        if (width <= 0 || height <= 0 || pixels.Length < width * height)
        {
            throw new ArgumentException("The pixels do not fill the given size.", nameof(pixels));
        }

        const int headerSize = 14 + 40 + 256 * 4;
        var stride = (width + 3) & ~3;
        var file = new byte[headerSize + stride * height];
        using var writer = new BinaryWriter(new MemoryStream(file));

        writer.Write((byte)'B');
        writer.Write((byte)'M');
        writer.Write(file.Length);
        writer.Write(0);
        writer.Write(headerSize);
        writer.Write(40);
        writer.Write(width);
        writer.Write(height);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write(0);
        writer.Write(stride * height);
        writer.Write(2835);
        writer.Write(2835);
        writer.Write(256);
        writer.Write(0);
        for (var level = 0; level < 256; level++)
        {
            writer.Write((byte)level);
            writer.Write((byte)level);
            writer.Write((byte)level);
            writer.Write((byte)0);
        }

        // BMP rows run bottom-up.
        for (var row = 0; row < height; row++)
        {
            Array.Copy(pixels, (height - 1 - row) * width, file, headerSize + row * stride, width);
        }

        return file;
    }

    /// <summary>Scales values linearly onto 0–255 (smallest → 0, largest → 255).</summary>
    public static byte[] ToGrey(IReadOnlyList<double> values)
    {
        var min = values.Count == 0 ? 0 : values.Min();
        var max = values.Count == 0 ? 0 : values.Max();
        var range = max - min;
        var grey = new byte[values.Count];
        for (var i = 0; i < grey.Length; i++)
        {
            grey[i] = range <= 0 ? (byte)128 : (byte)Math.Round(255 * (values[i] - min) / range);
        }

        return grey;
    }

    #endregion
}
