// Stand-in for Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.ActiveDeviceScan of the maker's device SDK:
// a running scan.
namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

/// <summary>A running scan; stop it with its <see cref="Identifier"/>.</summary>
/// <param name="Identifier">The scan's identifier.</param>
/// <param name="Request">What the scan looks for.</param>
public sealed record ActiveDeviceScan(string Identifier, StartScanRequest Request);
