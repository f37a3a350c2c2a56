/*
 * Presents a TAMS instrument as a DeviceBase by combining four part statuses into one device
 * status and holding the selected band configuration used to compute band results from a scan's
 * height map. It also looks up the instrument's address by DNS and forwards calibration,
 * auto-exposure, database import and disconnect requests to the shared CommsService instance.
 * Changing any part status recomputes Status through the generated change hooks. The long-running
 * commands raise DeviceBusy or IsAutoExposureRunning while they run.
 */
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.RilNetCalculations.Business.Tams;
using Jalsavo.RilNetCalculations.Business.Tams.Factories;
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace AppearanceElementsApp.Models.Tams;

public partial class TamsDeviceAdaptor : DeviceBase
{
    /// <summary>
    /// Loads the device image from the UI/Resources/Images folder under the application's base
    /// directory.
    /// </summary>
    public TamsDeviceAdaptor()
    {
        Name = "TAMS";
        RefreshEnabled = true;
        DeviceImage = new BitmapImage(
            new Uri(Path.Combine(AppContext.BaseDirectory, "UI", "Resources", "Images", "Tams_Instrument.png")));
        Type = DeviceType.Tams;
    }

    /// <summary>
    /// Both overrides return true whatever HardwareStatus holds.
    /// </summary>
    public override bool Connected => true;

    public override bool ShutdownCompleted => true;

    #region Device Status

    /// <summary>
    /// Error if any part reports an error; Online if the network is online;
    /// otherwise Offline.
    /// </summary>
    private void UpdateDeviceStatusFromAllParts() =>
        UpdateDeviceStatus([CalibrationStatus, LicenceStatus, NetworkStatus, HardwareStatus]);

    /// <summary>
    /// Any Error among the given statuses wins; otherwise the result depends only on NetworkStatus,
    /// read directly, so the other parts matter only when one of them is Error. Example: with no
    /// Error present, NetworkStatus Online gives Online and NetworkStatus Unknown gives Offline.
    /// </summary>
    private void UpdateDeviceStatus(StatusMessage[] statusMessages)
    {
        if (statusMessages.Contains(StatusMessage.Error))
        {
            Status = DeviceStatus.Error;
            return;
        }

        if (NetworkStatus == StatusMessage.Online)
        {
            Status = DeviceStatus.Online;
            return;
        }

        Status = NetworkStatus != StatusMessage.Online
            ? DeviceStatus.Offline
            : DeviceStatus.Unknown;
    }

    /// <summary>
    /// The toolkit generates public properties from these fields; their setters raise change
    /// notification and call the matching On...Changed hook only when the value differs.
    /// </summary>
    [ObservableProperty]
    private StatusMessage _calibrationStatus;

    [ObservableProperty]
    private StatusMessage _licenceStatus;

    [ObservableProperty]
    private StatusMessage _networkStatus;

    /// <summary>
    /// Hardware starts as Disconnected, while the other parts start at the enum's default value.
    /// </summary>
    [ObservableProperty]
    private StatusMessage _hardwareStatus = StatusMessage.Disconnected;

    /// <summary>
    /// Each part change recomputes Status from all four parts, not just the changed one.
    /// </summary>
    partial void OnCalibrationStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();
    partial void OnLicenceStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();
    partial void OnNetworkStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();
    partial void OnHardwareStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    /// <summary>
    /// Each assignment runs its change hook if the value differs, which recomputes Status; setting
    /// Status to Unknown last overrides that computed value.
    /// </summary>
    public void ResetStatus()
    {
        CalibrationStatus = StatusMessage.Unknown;
        LicenceStatus = StatusMessage.Unknown;
        NetworkStatus = StatusMessage.Unknown;
        HardwareStatus = StatusMessage.Disconnected;
        Status = DeviceStatus.Unknown;
    }

    #endregion Device Status

    #region Band config

    [ObservableProperty]
    private bool _bandsUpdated;
    private List<BandStructure> _bandConfig;

    public void SetBandConfig(List<BandProperties> selectedBands)
    {
        // Dropping to false before setting true makes BandsUpdated raise a change notification
        // even when it was already true; a null selectedBands throws in Select.
        BandsUpdated = false;
        _bandConfig = selectedBands.Select(b => b.Band).ToList();
        BandsUpdated = true;
    }

    /// <summary>
    /// Returns an empty list before SetBandConfig is called, whereas CalculateBands sees the null
    /// field and returns null in that case.
    /// </summary>
    public List<BandStructure> GetBandConfig() => _bandConfig ?? [];

    /// <summary>
    /// Calculates the band results for the height map of the given result,
    /// using the wavescan bands for high gloss scans and the configured
    /// bands otherwise.
    /// </summary>
    public Dictionary<string, BandResult> CalculateBands(TamsCompositeResult data)
    {
        if (data.MapPlotData == null)
        {
            return null;
        }

        // Height values are widened to double because BandCalculation takes a double array.
        var processedData = Array.ConvertAll(data.MapPlotData.HeightData, x => (double)x);

        var bands = _bandConfig;
        // A module id given either as the literal name or as the HighGloss GUID in its default
        // lowercase hyphenated string form selects the wavescan bands, ignoring any configured
        // bands.
        if (data.ModuleId == "HighGloss" || data.ModuleId == TamsModuleIds.HighGloss.ToString())
        {
            bands = BandConfigurations.WavescanBands();
        }

        // Data from other modules with no band config set yields null rather than an empty result.
        if (bands == null)
        {
            return null;
        }

        var bandCalculation = new BandCalculation(processedData,
            data.MapPlotData.Columns, data.MapPlotData.Rows,
            bands, 0.037);
        return bandCalculation.CalculateResults();
    }

    #endregion Band config

    #region Network info

    public void GetNetworkInfo()
    {
        try
        {
            // Resolves the instrument by its serial number under the .local domain.
            var hostAddresses = Dns.GetHostAddresses(SerialNumber + ".local");

            // Only the second returned address is used; with zero or one address, IPAddress and
            // Port keep their previous values.
            if (hostAddresses.Length > 1)
            {
                IPAddress = hostAddresses[1].ToString();
                Port = "26000";
            }
        }
        catch (Exception ex)
        {
            // Resolution failures are logged and swallowed, so callers see only an unchanged
            // IPAddress.
            RLog.Warning(ex, "Reading the TAMS network info failed.");
        }
    }

    #endregion Network info

    #region TAMS Functions

    /// <summary>
    /// Returns -1 without calibrating when no device or calibration service is available, and 0
    /// once ExecuteCalibration completes; its exceptions propagate after the finally block clears
    /// DeviceBusy.
    /// </summary>
    public async Task<int> Calibrate(string state)
    {
        DeviceBusy = true;
        if (CommsService.Instance.ConnectedDevice == null || CommsService.Instance.Calibration == null)
        {
            DeviceBusy = false;

            return -1;
        }

        try
        {
            await CommsService.Instance.Calibration.ExecuteCalibration(CommsService.Instance.ConnectedDevice,
                state);
        }
        finally
        {
            DeviceBusy = false;
        }

        return 0;
    }

    [ObservableProperty]
    private WriteableBitmap _imageSource;

    [ObservableProperty]
    private bool _liveViewActive;
    
    [ObservableProperty]
    private bool _isLedOn;

    [ObservableProperty]
    private bool _isAutoExposureRunning;

    /// <summary>
    /// Returns silently when no device or command service exists; otherwise runs autoexpose, then
    /// switches the LED on with state true, awaiting each before the next, with
    /// IsAutoExposureRunning true across both.
    /// </summary>
    public async Task AutoExpose()
    {
        if (CommsService.Instance.ConnectedDevice == null || CommsService.Instance.Command == null)
        {
            return;
        }
        
        IsAutoExposureRunning = true;
        await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice,
            "autoexpose");
        var items = new List<DeviceOperationParameter>()
        {
            new()
            {
                Key = "state",
                Value = true
            }
        };
        await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice,
            "led", items);
        IsAutoExposureRunning = false;
    }
    
    public async Task ImportDatabase()
    {
        if (CommsService.Instance.ConnectedDevice == null || CommsService.Instance.Command == null)
        {
            return;
        }

        DeviceBusy = true;
        try
        {
            // The command starts on a thread-pool thread through Task.Run with an empty parameter
            // list, and DeviceBusy stays true until it finishes or throws.
            await Task.Run(async () => await CommsService.Instance.Command.ExecuteCommand(
                CommsService.Instance.ConnectedDevice, "database", []));
        }
        finally
        {
            DeviceBusy = false;
        }
    }

    #endregion TAMS Functions

    #region Connection 

    [Log]
    public override async Task Shutdown()
    {
        // A device whose HardwareStatus is not Connected is left alone.
        if (HardwareStatus != StatusMessage.Connected)
        {
            return;
        }

        try
        {
            // Prefers disconnecting by this device's Identifier through the Devices service,
            // falling back to disconnecting the shared ConnectedDevice directly.
            if (Identifier is not null && CommsService.Instance.Devices != null)
            {
                await CommsService.Instance.Devices.DisconnectDevice(Identifier);
            }
            else if (CommsService.Instance.ConnectedDevice != null)
            {
                await CommsService.Instance.ConnectedDevice.Disconnect();
            }
        }
        catch (Exception ex)
        {
            RLog.Warning(ex,
                $"Shutting down device {SerialNumber} failed (it may already be disconnected).");
        }
        finally
        {
            // The shared ConnectedDevice is cleared only when it matches this device;
            // HardwareStatus becomes Disconnected even after a failed disconnect, which in turn
            // recomputes Status.
            if (CommsService.Instance.ConnectedDevice?.Identifier == Identifier)
            {
                CommsService.Instance.ConnectedDevice = null;
            }

            HardwareStatus = StatusMessage.Disconnected;
        }
    }
    #endregion Connection
}
