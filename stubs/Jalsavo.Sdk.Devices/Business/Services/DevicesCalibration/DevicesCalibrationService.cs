// Part of the stand-in for the maker's device SDK: hands calibration steps to the device classes.
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;

/// <summary>Hands calibration steps to the connected device.</summary>
internal sealed class DevicesCalibrationService : IDevicesCalibrationService
{
    /// <inheritdoc/>
    public Task ExecuteCalibration(ConnectedDevice device, string state) =>
        DevicesCommandsService.AsDevice(device).ExecuteCalibration(state);
}
