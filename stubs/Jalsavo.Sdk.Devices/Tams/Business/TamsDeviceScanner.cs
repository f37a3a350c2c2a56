// Stand-in for Jalsavo.Sdk.Devices.Tams.Business.TamsDeviceScanner of the maker's device SDK: finds TAMS devices
// (RTS + 7 digits, at <serial>.local:26000). The simulated network holds one TAMS device, SimulatedSerialNumber.
using System.Text.RegularExpressions;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

namespace Jalsavo.Sdk.Devices.Tams.Business;

/// <summary>Finds the simulated TAMS device.</summary>
public sealed partial class TamsDeviceScanner : IDeviceScanner
{
    #region Properties

    /// <summary>The serial number of the simulated TAMS device (RTS and 7 digits).</summary>
    public static string SimulatedSerialNumber { get; set; } = "RTS0000001";

    #endregion

    #region IDeviceScanner

    /// <inheritdoc/>
    public Task<IReadOnlyList<AvailableDevice>> Scan(string deviceClass, string? serialNumberFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var serial = SimulatedSerialNumber;
        IReadOnlyList<AvailableDevice> found =
            IsTamsSerialNumber(serial) &&
            (string.IsNullOrWhiteSpace(serialNumberFilter) || string.Equals(serial, serialNumberFilter.Trim(), StringComparison.OrdinalIgnoreCase))
                ? [new AvailableDevice($"{serial}.local:{TamsDevice.Port}", serial, deviceClass.ToLowerInvariant())]
                : [];
        return Task.FromResult(found);
    }

    #endregion

    #region Methods

    /// <summary>True for RTS followed by 7 digits.</summary>
    internal static bool IsTamsSerialNumber(string? serialNumber) =>
        serialNumber is not null && TamsSerialNumberRegex().IsMatch(serialNumber);

    [GeneratedRegex("^RTS[0-9]{7}$", RegexOptions.IgnoreCase)]
    private static partial Regex TamsSerialNumberRegex();

    #endregion
}
