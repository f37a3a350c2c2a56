// Stand-in for Jalsavo.Sdk.Devices.Business.Entities.Device of the maker's device SDK: the base of every device class
// (TAMS, ID); the SDK's services hand commands, calibrations and measurements to it.
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// The base of a device class. The SDK creates one per connection, then calls <see cref="Connect"/>.
/// </summary>
public abstract class Device : ConnectedDevice
{
    #region Methods

    /// <summary>Opens the connection to the device.</summary>
    /// <param name="parameters">The connection's arguments (for example "connectionType").</param>
    internal abstract Task Connect(IReadOnlyList<DeviceOperationParameter> parameters);

    /// <summary>Runs a command on the device.</summary>
    /// <param name="command">The command (for example "led").</param>
    /// <param name="parameters">The command's arguments.</param>
    /// <exception cref="NotSupportedException">The device has no such command.</exception>
    internal abstract Task ExecuteCommand(string command, IReadOnlyList<DeviceOperationParameter> parameters);

    /// <summary>Takes a measurement and returns it as a component tree.</summary>
    /// <param name="measurement">The kind of measurement (for example "measure").</param>
    /// <param name="parameters">The measurement's arguments.</param>
    /// <exception cref="NotSupportedException">The device has no such measurement.</exception>
    public abstract Task<MeasurementComponent> ExecuteMeasurement(string measurement,
        IReadOnlyList<DeviceOperationParameter>? parameters = null);

    /// <summary>Runs a calibration step; a device without calibrations refuses it.</summary>
    /// <param name="state">The calibration step (for example "surface").</param>
    /// <exception cref="NotSupportedException">The device has no such calibration.</exception>
    internal virtual Task ExecuteCalibration(string state) =>
        throw new NotSupportedException($"A {DeviceClass} device has no calibration '{state}'.");

    /// <summary>Throws when the device is not connected.</summary>
    private protected void EnsureConnected()
    {
        if (!IsConnected)
        {
            throw new InvalidOperationException($"Device {SerialNumber} is not connected.");
        }
    }

    #endregion
}
