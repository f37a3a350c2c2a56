// Part of the stand-in for the maker's device SDK: the devices the scans have found, shared by the scan service and
// the devices service.
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services;

/// <summary>The devices found by scans, by identifier.</summary>
internal sealed class DeviceRegistry
{
    #region Fields

    private readonly Dictionary<string, AvailableDevice> _available = new();
    private readonly Lock _lock = new();

    #endregion

    #region Methods

    /// <summary>Adds (or refreshes) found devices.</summary>
    public void AddAvailable(IEnumerable<AvailableDevice> devices)
    {
        lock (_lock)
        {
            foreach (var device in devices)
            {
                _available[device.Identifier] = device;
            }
        }
    }

    /// <summary>A snapshot of the found devices.</summary>
    public IReadOnlyList<AvailableDevice> GetAvailable()
    {
        lock (_lock)
        {
            return _available.Values.ToList();
        }
    }

    /// <summary>The found device with that identifier, if any.</summary>
    public AvailableDevice? Find(string identifier)
    {
        lock (_lock)
        {
            return identifier is not null && _available.TryGetValue(identifier, out var device) ? device : null;
        }
    }

    #endregion
}
