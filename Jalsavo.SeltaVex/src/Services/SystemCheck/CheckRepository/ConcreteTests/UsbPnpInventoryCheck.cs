/*
 * Lists every device whose WMI device ID starts with USB. The check passes only when at least one
 * device is found and each one reports ConfigManagerErrorCode 0.
 */
using System.Runtime.Versioning;
using System.Text;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Lists the USB Plug and Play devices (cameras among them) and checks that Windows reports each as working.
/// </summary>
public class UsbPnpInventoryCheck : WindowsSystemCheck
{
    public override string Name => "UsbPnpInventoryCheck";

    protected override string Subject => "USB device inventory";

    [SupportedOSPlatform("windows")]
    protected override bool RunOnWindows(StringBuilder details)
    {
        var devices = PnpDeviceQuery.Find("DeviceID LIKE 'USB%'");
        // Starting from Count > 0 makes an empty list fail. The loop then ANDs in each device, so
        // one faulty device fails the check, but every device is still listed.
        var passed = devices.Count > 0;
        foreach (PnpDevice device in devices)
        {
            passed = passed && device.IsWorking;
            details.AppendLine(device.IsWorking
                ? $"{PassedSymbol} {device.Name}"
                : $"{FailedSymbol} {device.Name}: {device.Status ?? "Error"} (error {device.ErrorCode})");
        }

        if (devices.Count == 0)
        {
            details.AppendLine($"{FailedSymbol} No USB device found");
        }

        return passed;
    }
}
