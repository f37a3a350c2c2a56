// Stand-in for Jalsavo.Sdk.Devices.Business.Services.Devices.IDevicesService of the maker's device SDK: the device
// classes, the devices found by scans, and connecting to them.
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

/// <summary>Lists found devices and connects to them.</summary>
public interface IDevicesService
{
    /// <summary>Registers the device type created when connecting to a device of a class.</summary>
    /// <typeparam name="T">The device type (for example TamsDevice).</typeparam>
    /// <param name="deviceClass">The device class (for example "tams").</param>
    void RegisterDeviceClass<T>(string deviceClass) where T : Device, new();

    /// <summary>The devices the scans have found.</summary>
    IEnumerable<AvailableDevice> GetAvailableDevices();

    /// <summary>Connects to a found device (or returns the connection already open).</summary>
    /// <param name="identifier">The device's identifier from <see cref="GetAvailableDevices"/>.</param>
    /// <param name="parameters">The connection's arguments.</param>
    /// <exception cref="InvalidOperationException">No scan has found the device, or its class is not registered.</exception>
    Task<ConnectedDevice> ConnectDevice(string identifier, IEnumerable<DeviceOperationParameter> parameters);

    /// <summary>Disconnects a device; nothing happens when it is not connected.</summary>
    Task DisconnectDevice(string identifier);
}
