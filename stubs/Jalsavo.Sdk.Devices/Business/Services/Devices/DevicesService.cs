// Part of the stand-in for the maker's device SDK: the devices service over the device registry.
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

/// <summary>Creates and keeps the connections to the devices the scans have found.</summary>
internal sealed class DevicesService : IDevicesService
{
    #region Fields

    private readonly DeviceRegistry _registry;
    private readonly Dictionary<string, Func<Device>> _deviceClasses = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Device> _connected = new();
    private readonly SemaphoreSlim _gate = new(1, 1);

    #endregion

    #region Constructors

    public DevicesService(DeviceRegistry registry)
    {
        _registry = registry;
    }

    #endregion

    #region IDevicesService

    /// <inheritdoc/>
    public void RegisterDeviceClass<T>(string deviceClass) where T : Device, new()
    {
        lock (_deviceClasses)
        {
            _deviceClasses[deviceClass] = () => new T();
        }
    }

    /// <inheritdoc/>
    public IEnumerable<AvailableDevice> GetAvailableDevices() => _registry.GetAvailable();

    /// <inheritdoc/>
    public async Task<ConnectedDevice> ConnectDevice(string identifier, IEnumerable<DeviceOperationParameter> parameters)
    {
        var available = _registry.Find(identifier)
                        ?? throw new InvalidOperationException($"No scan has found a device '{identifier}'.");
        Func<Device>? createDevice;
        lock (_deviceClasses)
        {
            if (!_deviceClasses.TryGetValue(available.DeviceClass, out createDevice))
            {
                throw new InvalidOperationException($"Device class '{available.DeviceClass}' is not registered.");
            }
        }

        await _gate.WaitAsync();
        try
        {
            if (_connected.TryGetValue(identifier, out var existing) && existing.IsConnected)
            {
                return existing;
            }

            var device = createDevice();
            device.Identifier = available.Identifier;
            device.SerialNumber = available.SerialNumber;
            device.DeviceClass = available.DeviceClass;
            await device.Connect((parameters ?? []).ToList());
            _connected[identifier] = device;
            return device;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc/>
    public async Task DisconnectDevice(string identifier)
    {
        await _gate.WaitAsync();
        try
        {
            if (_connected.Remove(identifier, out var device))
            {
                await device.Disconnect();
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    #endregion
}
