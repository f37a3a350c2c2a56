// Stand-in for Jalsavo.Sdk.Devices.Business.Entities.ConnectedDevice of the maker's device SDK: a device the SDK has
// connected to.
namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>A device the SDK has connected to.</summary>
public abstract class ConnectedDevice
{
    #region Properties

    /// <summary>The identifier the device was found and connected with.</summary>
    public string Identifier { get; internal set; } = string.Empty;

    /// <summary>The device's serial number.</summary>
    public string SerialNumber { get; internal set; } = string.Empty;

    /// <summary>The device class it was connected as (for example "tams").</summary>
    public string DeviceClass { get; internal set; } = string.Empty;

    /// <summary>True from a successful connect until <see cref="Disconnect"/>.</summary>
    internal bool IsConnected { get; set; }

    #endregion

    #region Methods

    /// <summary>Closes the connection to the device.</summary>
    public abstract Task Disconnect();

    #endregion
}
