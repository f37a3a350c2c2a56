/*
 * Queries WMI's Win32_USBController class and passes if any controller description looks like a
 * USB 3 host controller. The details contain one line per described controller, marked with the
 * pass or fail symbol. A ManagementException ends the scan and adds an error line instead.
 */
using System.Management;
using System.Text;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

public class UsbControllerVersion3AvailableCheck : BaseSystemCheck
{
    public override string Name => "UsbControllerVersion3AvailableCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        StringBuilder sb = new();
        var passed = false;
        try
        {
            var searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_USBController"
            );
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject obj in collection)
            {
                var description = obj["Description"] as string;
                // Controllers without a description are skipped. They neither count toward passing
                // nor appear in the details.
                if (string.IsNullOrEmpty(description))
                    continue;

                // Case-insensitive substring match against three markers. For example, "Intel(R)
                // USB 3.1 eXtensible Host Controller" matches through its last marker.
                bool isUsb3 =
                    description.Contains("xHCI", System.StringComparison.OrdinalIgnoreCase) ||
                    description.Contains("USB 3.0", System.StringComparison.OrdinalIgnoreCase) ||
                    description.Contains("eXtensible Host Controller", System.StringComparison.OrdinalIgnoreCase);
                // Once any controller matches, the check stays passed for the rest of the loop.
                passed = passed || isUsb3;

                sb.AppendLine($"{(isUsb3 ? PassedSymbol : FailedSymbol)} {description}: {(isUsb3 ? "USB 3.0 available" : "USB 3.0 not available")}");

            }
        }
        catch (ManagementException ex)
        {
            // A WMI error keeps any pass already found from earlier controllers. Lines already
            // appended stay in the details.
            sb.AppendLine($"{FailedSymbol} An error occurred while querying WMI data: {ex.Message}");
        }
        // With no matching controller, including when no controllers are returned, the result is
        // Failed, or Warning when ErrorIsWarning is set.
        var status = passed ? SystemCheckStatus.Passed : Options?.ErrorIsWarning == true ? SystemCheckStatus.Warning : SystemCheckStatus.Failed;
        // Trim removes the trailing newline left by the final AppendLine.
        return Task.FromResult<(SystemCheckStatus, string?)>((status, sb.ToString().Trim()));
    }
}
