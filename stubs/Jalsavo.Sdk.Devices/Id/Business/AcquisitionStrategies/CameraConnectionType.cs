// Stand-in for Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies.CameraConnectionType of the maker's device SDK:
// how the camera of an ID device is reached.
namespace Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies;

/// <summary>How the camera of an ID device is reached (the "connectionType" argument of a connection).</summary>
public enum CameraConnectionType
{
    Unknown,
    Usb2,
    Ethernet,
    GigEVision,
    UsbHid,
    Mock
}
