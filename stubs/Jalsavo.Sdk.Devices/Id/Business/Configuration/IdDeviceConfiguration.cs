// Part of the stand-in for the maker's device SDK (Jalsavo.Sdk.Devices.Id.Business.Configuration): the measuring
// geometry of an ID device, which IdDevice exports to and imports from a JSON file.
using Jalsavo.Sdk.Devices.Id.Models;

namespace Jalsavo.Sdk.Devices.Id.Business.Configuration;

/// <summary>The measuring geometry of an ID device.</summary>
internal sealed class IdDeviceConfiguration
{
    #region Properties

    /// <summary>Length of a sharpness region along its scan [px].</summary>
    public int RoiWidth { get; set; } = 532;

    /// <summary>Width of a sharpness region across its scan [px].</summary>
    public int RoiHeight { get; set; } = 40;

    /// <summary>The sharpness regions: X, Y, orientation (the horizontal ones first).</summary>
    public int[][] RoiLocations { get; set; } =
    [
        [268, 420, 0], [268, 740, 0], [1332, 420, 1], [1332, 740, 1],
        [660, 68, 2], [840, 1132, 3], [1020, 68, 2]
    ];

    /// <summary>The transmission regions: X, Y; the last one is the dark reference.</summary>
    public int[][] TransmissionRoiLocations { get; set; } = [[100, 100], [1436, 100], [100, 1036], [768, 568]];

    /// <summary>Side of a transmission region [px].</summary>
    public int TransmissionRoiSize { get; set; } = 64;

    /// <summary>The measurement area: X, Y, width, height [px].</summary>
    public double[] MeasurementAreaSizeData { get; set; } = [268, 68, 1064, 1064];

    /// <summary>Image scale [px/mm].</summary>
    public double PixelsPerMm { get; set; } = 40;

    #endregion

    #region Methods

    /// <summary>Checks that the geometry fits a camera frame.</summary>
    /// <exception cref="InvalidDataException">A value is missing or does not fit.</exception>
    public void Validate(int frameWidth, int frameHeight)
    {
        if (RoiWidth < 8 || RoiHeight < 2 || TransmissionRoiSize < 1 || PixelsPerMm <= 0)
        {
            throw new InvalidDataException("The region sizes and the image scale must be positive.");
        }

        if (RoiLocations is not { Length: > 0 } || TransmissionRoiLocations is not { Length: > 1 } ||
            MeasurementAreaSizeData is not { Length: 4 })
        {
            throw new InvalidDataException("The configuration needs sharpness regions, at least two transmission regions and a measurement area.");
        }

        foreach (var row in TransmissionRoiLocations)
        {
            if (row is not { Length: >= 2 } || row[0] < 0 || row[1] < 0 ||
                row[0] + TransmissionRoiSize > frameWidth || row[1] + TransmissionRoiSize > frameHeight)
            {
                throw new InvalidDataException("A transmission region lies outside the camera frame.");
            }
        }

        try
        {
            _ = RoiLocations.Select(RoiLocation.FromRow).ToList();
        }
        catch (ArgumentException exception)
        {
            throw new InvalidDataException(exception.Message, exception);
        }
    }

    #endregion
}
