// Part of the stand-in for the maker's device SDK: hands commands and measurements to the device classes.
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

/// <summary>Hands commands and measurements to the connected device.</summary>
internal sealed class DevicesCommandsService : IDevicesCommandsService
{
    #region IDevicesCommandsService

    /// <inheritdoc/>
    public Task ExecuteCommand(ConnectedDevice device, string command, List<DeviceOperationParameter>? parameters = null) =>
        AsDevice(device).ExecuteCommand(command, parameters ?? []);

    /// <inheritdoc/>
    public Task<MeasurementComponent> ExecuteMeasurement(ConnectedDevice device, string measurement,
        List<DeviceOperationParameter>? parameters = null) =>
        AsDevice(device).ExecuteMeasurement(measurement, parameters ?? []);

    #endregion

    #region Private methods

    internal static Device AsDevice(ConnectedDevice device) => device as Device
        ?? throw new ArgumentException("The device was not connected through the SDK.", nameof(device));

    #endregion
}
