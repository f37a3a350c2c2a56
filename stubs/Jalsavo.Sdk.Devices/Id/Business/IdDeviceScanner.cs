// Stand-in for Jalsavo.Sdk.Devices.Id.Business.IdDeviceScanner of the maker's device SDK: finds ID devices. The
// simulated network holds one device per class ("id-inline", "id-mini", "id-mock"), with the serial numbers in
// SimulatedSerialNumbers.
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

namespace Jalsavo.Sdk.Devices.Id.Business;

/// <summary>Finds the simulated ID devices.</summary>
public sealed class IdDeviceScanner : IDeviceScanner
{
    #region Properties

    /// <summary>The serial number of the one simulated device of each ID class.</summary>
    public static IDictionary<string, string> SimulatedSerialNumbers { get; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["id-inline"] = "IDI0000001",
            ["id-mini"] = "IDM0000001",
            ["id-mock"] = "IDK0000001"
        };

    #endregion

    #region IDeviceScanner

    /// <inheritdoc/>
    public Task<IReadOnlyList<AvailableDevice>> Scan(string deviceClass, string? serialNumberFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        IReadOnlyList<AvailableDevice> found =
            SimulatedSerialNumbers.TryGetValue(deviceClass, out var serial) &&
            (string.IsNullOrWhiteSpace(serialNumberFilter) || string.Equals(serial, serialNumberFilter.Trim(), StringComparison.OrdinalIgnoreCase))
                ? [new AvailableDevice($"{deviceClass.ToLowerInvariant()}:{serial}", serial, deviceClass.ToLowerInvariant())]
                : [];
        return Task.FromResult(found);
    }

    #endregion
}
