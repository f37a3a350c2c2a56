// Stand-in for the available-device entries of the maker's device SDK (what GetAvailableDevices lists): a device a
// scan has found, not connected yet.
namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>A device a scan has found.</summary>
/// <param name="Identifier">The identifier to connect with.</param>
/// <param name="SerialNumber">The device's serial number.</param>
/// <param name="DeviceClass">The device class it was found under (for example "tams").</param>
public sealed record AvailableDevice(string Identifier, string SerialNumber, string DeviceClass);
