// Part of the stand-in for the maker's device SDK: what a device family's scanner (TamsDeviceScanner, IdDeviceScanner)
// does for the scan service.
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

/// <summary>Finds the devices of one family.</summary>
public interface IDeviceScanner
{
    /// <summary>Looks for devices of a class.</summary>
    /// <param name="deviceClass">The device class scanned for.</param>
    /// <param name="serialNumberFilter">When set, only the device with this serial number is reported.</param>
    /// <param name="cancellationToken">Stops the scan.</param>
    /// <returns>The devices found.</returns>
    Task<IReadOnlyList<AvailableDevice>> Scan(string deviceClass, string? serialNumberFilter, CancellationToken cancellationToken);
}
