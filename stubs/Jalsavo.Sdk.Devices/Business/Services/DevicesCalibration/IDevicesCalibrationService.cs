// Stand-in for Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration.IDevicesCalibrationService of the maker's
// device SDK: runs calibration steps on a connected device.
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;

/// <summary>Runs calibration steps on a connected device.</summary>
public interface IDevicesCalibrationService
{
    /// <summary>Runs a calibration step (TAMS: "surface", "screen", "gloss").</summary>
    /// <exception cref="NotSupportedException">The device has no such calibration.</exception>
    Task ExecuteCalibration(ConnectedDevice device, string state);
}
