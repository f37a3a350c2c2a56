// Stand-in for the camera of an ID device in the maker's device SDK (IdDevice.CameraDevice): its state ("Open" or
// "Closed"), how it is connected, and the size of its 16-bit frames.
using Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies;

namespace Jalsavo.Sdk.Devices.Id;

/// <summary>The camera of an ID device.</summary>
public sealed class CameraDevice
{
    #region Constants

    /// <summary>The <see cref="Status"/> of an open camera.</summary>
    internal const string Open = "Open";

    /// <summary>The <see cref="Status"/> of a closed camera.</summary>
    internal const string Closed = "Closed";

    #endregion

    #region Properties

    /// <summary>"Open" while the device is connected, otherwise "Closed".</summary>
    public string Status { get; internal set; } = Closed;

    /// <summary>How the camera is connected.</summary>
    public CameraConnectionType ConnectionType { get; internal set; } = CameraConnectionType.Unknown;

    /// <summary>Width of a frame [px]; frames are 16 bits per pixel, row by row.</summary>
    public int Width { get; internal set; }

    /// <summary>Height of a frame [px].</summary>
    public int Height { get; internal set; }

    #endregion
}
