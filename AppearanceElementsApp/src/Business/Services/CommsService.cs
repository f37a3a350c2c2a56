/*
 * Holds one shared set of device SDK services for scanning, devices, commands and calibration,
 * plus the currently connected device, as observable properties, so bindings see changes when they
 * are assigned. Nothing here creates those services; they stay null until a caller sets them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

namespace AppearanceElementsApp.Business.Services;

public partial class CommsService : ObservableObject
{
    [ObservableProperty]
    private IDevicesScanService _scan;

    [ObservableProperty]
    private IDevicesService _devices;

    [ObservableProperty]
    private IDevicesCommandsService _command;

    [ObservableProperty]
    private IDevicesCalibrationService _calibration;

    [ObservableProperty]
    private ConnectedDevice _connectedDevice;

    private static readonly object _lock = new();

    private static CommsService _instance;

    public static CommsService Instance
    {
        get
        {
            lock (_lock)
            {
                return _instance ??= new CommsService();
            }
        }
    }
}
