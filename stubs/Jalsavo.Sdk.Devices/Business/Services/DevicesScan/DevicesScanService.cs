// Part of the stand-in for the maker's device SDK: the scan service over the simulated devices' scanners.
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

/// <summary>Runs scans with the registered scanners and puts what they find into the device registry.</summary>
internal sealed class DevicesScanService : IDevicesScanService
{
    #region Fields

    private readonly DeviceRegistry _registry;
    private readonly Dictionary<string, Func<IDeviceScanner>> _scanners = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, CancellationTokenSource> _activeScans = new();
    private readonly Lock _lock = new();

    #endregion

    #region Constructors

    public DevicesScanService(DeviceRegistry registry)
    {
        _registry = registry;
    }

    #endregion

    #region IDevicesScanService

    /// <inheritdoc/>
    public void RegisterDeviceScanner<T>(string deviceClass) where T : IDeviceScanner, new()
    {
        lock (_lock)
        {
            _scanners[deviceClass] = () => new T();
        }
    }

    /// <inheritdoc/>
    public async Task<ActiveDeviceScan> StartScan(StartScanRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        Func<IDeviceScanner>? createScanner;
        var scan = new ActiveDeviceScan(Guid.NewGuid().ToString("N"), request);
        var cancellation = new CancellationTokenSource();
        lock (_lock)
        {
            if (!_scanners.TryGetValue(request.DeviceClass, out createScanner))
            {
                throw new InvalidOperationException($"No scanner is registered for device class '{request.DeviceClass}'.");
            }

            _activeScans[scan.Identifier] = cancellation;
        }

        var found = await createScanner().Scan(request.DeviceClass, request.SerialNumberFilter, cancellation.Token);
        _registry.AddAvailable(found);
        return scan;
    }

    /// <inheritdoc/>
    public Task StopScan(string scanId)
    {
        lock (_lock)
        {
            if (_activeScans.Remove(scanId, out var cancellation))
            {
                cancellation.Cancel();
                cancellation.Dispose();
            }
        }

        return Task.CompletedTask;
    }

    #endregion
}
