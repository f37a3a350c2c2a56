// Stand-in for Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.StartScanRequest of the maker's device SDK:
// what a scan looks for.
namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

/// <summary>What a scan looks for.</summary>
public sealed record StartScanRequest
{
    #region Properties

    /// <summary>The device class to scan for (for example "tams").</summary>
    public string DeviceClass { get; init; } = string.Empty;

    /// <summary>When set, only the device with this serial number is reported.</summary>
    public string? SerialNumberFilter { get; init; }

    #endregion
}
