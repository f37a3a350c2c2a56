/*
 * Wraps an SDK ID instrument for the app, combining its display details, its status and its tare,
 * measure and shutdown commands. The constructor picks a name and image from the device variant.
 * Five observable part statuses each recompute the overall Status whenever one of them is set.
 * Tare, Measure and Shutdown act only while HardwareStatus is Connected. Measure sends its command
 * through the shared CommsService and converts the response into an IdCompositeResult.
 * IdDeviceColumn holds display settings for one result column.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Id.Business;
using Jalsavo.Sdk.Devices.Id.Business.Configuration;
using IdDevice = Jalsavo.Sdk.Devices.Id.Business.IdDevice;

namespace AppearanceElementsApp.Models.ID;

public partial class IdDeviceAdaptor : DeviceBase
{
    #region Private Variables

    /// <summary>
    /// Each of the five status fields generates a property whose partial On...Changed hook
    /// recomputes the overall Status.
    /// </summary>
    [ObservableProperty]
    private StatusMessage _calibrationStatus;

    [ObservableProperty]
    private StatusMessage _configStatus;

    [ObservableProperty]
    private StatusMessage _licenceStatus;

    [ObservableProperty]
    private StatusMessage _networkStatus;

    /// <summary>
    /// Hardware starts as Disconnected, so Tare, Measure and Shutdown do nothing until it is set to
    /// Connected.
    /// </summary>
    [ObservableProperty]
    private StatusMessage _hardwareStatus = StatusMessage.Disconnected;

    #endregion

    public IdDeviceAdaptor(DeviceType deviceVariant)
    {
        // The mock variant reuses the inline image, and any variant not listed leaves Name and
        // DeviceImage unset.
        switch (deviceVariant)
        {
            case DeviceType.IdInline:
                Name = "ID Inline";
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(Path.Combine(AppContext.BaseDirectory, "UI", "Resources", "Images",
                        "ID_Inline_Instrument.png")));
                break;
            case DeviceType.IdMini:
                Name = "ID Mini";
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(Path.Combine(AppContext.BaseDirectory, "UI", "Resources", "Images",
                        "ID_Mini_Instrument.png")));
                break;
            case DeviceType.IdMock:
                Name = "ID Mock";
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(Path.Combine(AppContext.BaseDirectory, "UI", "Resources", "Images",
                        "ID_Inline_Instrument.png")));
                break;
        }

        RefreshEnabled = true;
        Type = deviceVariant;
    }

    public IdDevice SdkDevice { get; set; }
    public string ConfigurationFilePath { get; set; }

    /// <summary>
    /// Both flags compare the SDK camera status text, so both are false while SdkDevice is null.
    /// </summary>
    public override bool ShutdownCompleted => this.SdkDevice?.CameraDevice.Status == "Closed";
    public override bool Connected => this.SdkDevice?.CameraDevice.Status == "Open";

    public bool HasValidTare { get; set; }

    /// <summary>
    /// Returns false only when SerialNumber is null, leaving ConfigurationFilePath unchanged.
    /// Otherwise it always sets the path and returns true without checking that the file exists.
    /// For example, Type IdMini with serial "AB/12" gives "IdMini_AB12.json", because '/' is an
    /// invalid file-name character.
    /// </summary>
    public bool HasSavedConfigFilePath()
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        if (SerialNumber == null) return false;
        var sanitisedSerialNumber = new string(SerialNumber.Where(c => !invalidChars.Contains(c)).ToArray());

        var configDisplayName = $"{Type}_{sanitisedSerialNumber}.json";


        ConfigurationFilePath = Path.Combine(AppService.IdConfigSettings, configDisplayName);

        return true;
    }

    /// <summary>
    /// Each hook ignores the new value and reads all five current statuses.
    /// </summary>
    partial void OnCalibrationStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    partial void OnConfigStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    partial void OnLicenceStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    partial void OnNetworkStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    partial void OnHardwareStatusChanged(StatusMessage value) => UpdateDeviceStatusFromAllParts();

    private void UpdateDeviceStatusFromAllParts()
    {
        UpdateDeviceStatus([
            CalibrationStatus,
            LicenceStatus,
            NetworkStatus,
            ConfigStatus,
            HardwareStatus
        ]);
    }

    /// <summary>
    /// Each assignment fires its hook and recomputes Status, so the final line sets Status to
    /// Unknown after those recomputations.
    /// </summary>
    public void ResetStatus()
    {
        CalibrationStatus = StatusMessage.Unknown;
        LicenceStatus = StatusMessage.Unknown;
        NetworkStatus = StatusMessage.Unknown;
        ConfigStatus = StatusMessage.Unknown;
        HardwareStatus = StatusMessage.Disconnected;
        Status = DeviceStatus.Unknown;
    }

    /// <summary>
    /// Precedence is: any Error gives Error, then ConfigStatus None gives Warning, then a network
    /// status of Online gives Online, and anything else gives Offline. For example, Network Online
    /// with Config None yields Warning.
    /// </summary>
    private void UpdateDeviceStatus(StatusMessage[] statusMessages)
    {
        if (statusMessages.Contains(StatusMessage.Error))
            Status = DeviceStatus.Error;
        else if (ConfigStatus == StatusMessage.None)
            Status = DeviceStatus.Warning;
        else if (NetworkStatus == StatusMessage.Online)
            Status = DeviceStatus.Online;
        else
            Status = NetworkStatus == StatusMessage.Online ? DeviceStatus.Online : DeviceStatus.Offline;
    }

    #region Public Methods


    [Log]
    public async Task Tare()
    {
        // Tare is sent directly through the SDK device, unlike Measure.
        if (HardwareStatus == StatusMessage.Connected && SdkDevice != null)
            await SdkDevice!.ExecuteMeasurement("tare");
    }

    [Log]
    public async Task<IdCompositeResult> Measure(IdMeasurementSettings settings)
    {
        // Returns null when the hardware is not Connected, when SdkDevice is missing or when no
        // command service is available.
        if (HardwareStatus == StatusMessage.Connected && SdkDevice != null &&
            CommsService.Instance.Command != null)
        {
            // The settings become named operation parameters on the "measure" command sent to the
            // device that CommsService currently holds.
            var response = await CommsService.Instance.Command.ExecuteMeasurement((Device)CommsService.Instance.ConnectedDevice, "measure", [
                    new DeviceOperationParameter { Key = "includeAttachments", Value = settings.SaveImages },
                    new DeviceOperationParameter { Key = "align", Value = settings.AlignPerMeasurement },
                    new DeviceOperationParameter { Key = "expose", Value = settings.AutoExposePerMeasurement },
                    new DeviceOperationParameter { Key = "imagesPerSample", Value = settings.ImagesPerSample }
                ]
            );

            var result = MapMeasurementComponentToIdResult(response);
            // The alignment and exposure flags come from the settings that were sent, not from the
            // response.
            result.AutoAlignment = settings.AlignPerMeasurement;
            result.AutoExposure = settings.AutoExposePerMeasurement;
            return result;
        }

        return null;
    }


    [Log]
    public override async Task Shutdown()
    {
        // Does nothing unless the hardware is Connected.
        if (HardwareStatus == StatusMessage.Connected)
        {
            try
            {
                // Prefers disconnecting by Identifier through the Devices service, and falls back
                // to disconnecting the shared connected device object.
                if (Identifier != null && CommsService.Instance.Devices != null)
                    await CommsService.Instance.Devices.DisconnectDevice(Identifier);
                else if (CommsService.Instance.ConnectedDevice != null)
                    await ((Device)CommsService.Instance.ConnectedDevice).Disconnect();
            }
            catch (Exception ex)
            {
                // A failed disconnect is logged as a warning and not rethrown.
                RLog.Warning(ex, $"Shutting down device {this.SerialNumber} failed (it may already be disconnected).");
            }
            finally
            {
                // Runs whether or not the disconnect succeeded. It clears the shared
                // ConnectedDevice only when that device is this one, and marks the hardware
                // Disconnected, which recomputes Status.
                if (((Device)CommsService.Instance.ConnectedDevice)?.Identifier == this.Identifier)
                    CommsService.Instance.ConnectedDevice = null;
                HardwareStatus = StatusMessage.Disconnected;
            }
        }
    }

    private static IdCompositeResult MapMeasurementComponentToIdResult(MeasurementComponent measurementComponent)
    {
        // The converter is resolved from the IoC container on every call, and it fills a new,
        // empty result.
        var converter = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IMeasurementResultConverter<IdCompositeResult>>();
        var results = new IdCompositeResult();
        converter.PopulateResultFromMeasurementComponents(measurementComponent, results, true, true);
        return results;
    }

    #endregion

}

public partial class IdDeviceColumn : ObservableObject
{
    #region Private Variables

    /// <summary>
    /// Only IsVisible raises change notifications; the other settings are plain properties.
    /// </summary>
    [ObservableProperty] private bool _isVisible;

    #endregion

    public string Header { get; set; }
    public string Binding { get; set; }
    public IdDeviceColumnType ColumnType { get; set; }
    /// <summary>
    /// Columns default to read-only with two decimal places.
    /// </summary>
    public bool IsReadOnly { get; set; } = true;
    public int DecimalPlaces { get; set; } = 2;
}
