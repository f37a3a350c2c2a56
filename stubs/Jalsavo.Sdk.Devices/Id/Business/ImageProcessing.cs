// Stand-in for Jalsavo.Sdk.Devices.Id.Business.ImageProcessing of the maker's device SDK: turns the raw frames of
// IdDevice.GetImage (16 bits per pixel, little-endian, row by row, holding the camera's 12-bit grey values) into the
// grey values MetricCalculations reads and into a 16-bit grey picture the size of the camera's frame.
using System.Buffers.Binary;

namespace Jalsavo.Sdk.Devices.Id.Business;

/// <summary>Converts the raw frames of an ID camera.</summary>
public static class ImageProcessing
{
    #region Constants

    /// <summary>How far the camera's 12-bit grey values are shifted up to fill 16 bits.</summary>
    private const int BitDepthShift = 16 - 12;

    #endregion

    #region Public methods

    /// <summary>The grey values of a raw frame, in pixel order.</summary>
    /// <param name="rawData">The raw frame: 16 bits per pixel, little-endian, row by row.</param>
    public static ushort[] ConvertToUInt16(byte[] rawData)
    {
        ArgumentNullException.ThrowIfNull(rawData);
        var values = new ushort[rawData.Length / 2];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = BinaryPrimitives.ReadUInt16LittleEndian(rawData.AsSpan(i * 2));
        }

        return values;
    }

    /// <summary>
    /// Cuts a raw frame to the camera's frame and spreads its 12-bit grey values over 16 bits, so that it shows as a
    /// 16-bit grey picture (little-endian, row by row, two bytes per pixel).
    /// </summary>
    /// <param name="rawData">The raw frame: 16 bits per pixel, little-endian, row by row.</param>
    /// <param name="camera">The camera that took it.</param>
    /// <returns>The picture with its width and height; an empty picture of size 0 when the frame is smaller than the
    /// camera's.</returns>
    public static (byte[] Frame, int Width, int Height) CreateCroppedGray16Frame(byte[] rawData, CameraDevice camera)
    {
        ArgumentNullException.ThrowIfNull(camera);
        var pixelCount = camera.Width * camera.Height;
        if (rawData is null || pixelCount <= 0 || rawData.Length < pixelCount * 2)
        {
            return ([], 0, 0);
        }

        var frame = new byte[pixelCount * 2];
        for (var i = 0; i < pixelCount; i++)
        {
            var value = BinaryPrimitives.ReadUInt16LittleEndian(rawData.AsSpan(i * 2));
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(i * 2),
                (ushort)Math.Min(ushort.MaxValue, value << BitDepthShift));
        }

        return (frame, camera.Width, camera.Height);
    }

    #endregion
}
