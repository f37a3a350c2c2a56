// Stand-in for Jalsavo.Sdk.Devices.Business.Services.DevicesScan.IDevicesScanService of the maker's device SDK: runs
// scans for devices with the scanner registered for each device class.
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

/// <summary>Runs scans for devices.</summary>
public interface IDevicesScanService
{
    /// <summary>Registers the scanner used for a device class.</summary>
    /// <typeparam name="T">The scanner.</typeparam>
    /// <param name="deviceClass">The device class (for example "tams").</param>
    void RegisterDeviceScanner<T>(string deviceClass) where T : IDeviceScanner, new();

    /// <summary>Starts a scan; the devices it finds are listed by <c>IDevicesService.GetAvailableDevices</c>.</summary>
    /// <exception cref="InvalidOperationException">No scanner is registered for the class.</exception>
    Task<ActiveDeviceScan> StartScan(StartScanRequest request);

    /// <summary>Stops a scan. The devices it found stay available.</summary>
    Task StopScan(string scanId);
}
