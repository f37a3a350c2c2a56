// Stand-in for Jalsavo.Sdk.Devices.Business.Services.DevicesCommands.IDevicesCommandsService of the maker's device SDK:
// sends commands and measurement requests to a connected device.
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

/// <summary>Sends commands and measurement requests to a connected device.</summary>
public interface IDevicesCommandsService
{
    /// <summary>Runs a command (for example "led" with "state" = true).</summary>
    /// <exception cref="NotSupportedException">The device has no such command.</exception>
    Task ExecuteCommand(ConnectedDevice device, string command, List<DeviceOperationParameter>? parameters = null);

    /// <summary>Takes a measurement (for example "measure") and returns it as a component tree.</summary>
    /// <exception cref="NotSupportedException">The device has no such measurement.</exception>
    Task<MeasurementComponent> ExecuteMeasurement(ConnectedDevice device, string measurement,
        List<DeviceOperationParameter>? parameters = null);
}
