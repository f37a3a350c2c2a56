/*
 * Queries WMI for USB devices whose name contains "Hub" and writes one line per hub. A hub gets
 * the passed mark only when it is a working USB 3 hub, and the check passes when at least one such
 * hub exists. An empty result adds a single failed line.
 */
using System;
using System.Runtime.Versioning;
using System.Text;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Lists the machine's USB hubs (root hubs carry the ports) and checks that at least one working USB 3 hub
/// is there for the cameras.
/// </summary>
public class Usb3PortInventoryCheck : WindowsSystemCheck
{
    public override string Name => "Usb3PortInventoryCheck";

    protected override string Subject => "USB port inventory";

    [SupportedOSPlatform("windows")]
    protected override bool RunOnWindows(StringBuilder details)
    {
        var passed = false;
        var hubs = PnpDeviceQuery.Find("DeviceID LIKE 'USB%' AND Name LIKE '%Hub%'");
        foreach (PnpDevice hub in hubs)
        {
            bool isUsb3 = IsUsb3Hub(hub);
            // Once true, passed stays true; a USB 3 hub with an error code does not count.
            passed = passed || (isUsb3 && hub.IsWorking);
            string state = !hub.IsWorking ? $"not working (error {hub.ErrorCode})" : isUsb3 ? "USB 3 ports" : "USB 2 ports";
            details.AppendLine($"{(isUsb3 && hub.IsWorking ? PassedSymbol : FailedSymbol)} {hub.Name}: {state}");
        }

        if (hubs.Count == 0)
        {
            details.AppendLine($"{FailedSymbol} No USB hub found");
        }

        return passed;
    }

    /// <summary>
    /// USB 3 is recognised by a root-hub ID containing \ROOT_HUB3 or by a name mentioning "USB 3"
    /// or "SuperSpeed". Any other hub is reported as having USB 2 ports.
    /// </summary>
    private static bool IsUsb3Hub(PnpDevice hub) =>
        hub.DeviceId.Contains(@"\ROOT_HUB3", StringComparison.OrdinalIgnoreCase) ||
        hub.Name.Contains("USB 3", StringComparison.OrdinalIgnoreCase) ||
        hub.Name.Contains("SuperSpeed", StringComparison.OrdinalIgnoreCase);
}
