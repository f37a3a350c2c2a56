/*
 * Judges access from the registry alone. CheckAccess fails the check when the USBSTOR Start value
 * is 4 or when any of three removable-storage deny values equals 1 under machine or user policy.
 * Connected removable drives are then listed but never change the outcome, and having none is only
 * noted, not marked failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using Microsoft.Win32;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Checks that USB storage may be used: the USBSTOR driver is not disabled and no policy denies removable disks;
/// lists the removable drives that are connected.
/// </summary>
public class UsbStorageAccessCheck : WindowsSystemCheck
{
    private const string UsbStorKey = @"SYSTEM\CurrentControlSet\Services\USBSTOR";
    private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\RemovableStorageDevices";
    private const string RemovableDisksClass = "{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}";
    /// <summary>
    /// Start value 4 marks a disabled service. Any other value, or a missing key, counts as
    /// enabled.
    /// </summary>
    private const int ServiceDisabled = 4;

    public override string Name => "UsbStorageAccessCheck";

    protected override string Subject => "USB storage access";

    [SupportedOSPlatform("windows")]
    protected override bool RunOnWindows(StringBuilder details)
    {
        bool passed = CheckAccess(details);
        // IsReady excludes drives with no media, whose label and free space cannot be read.
        var drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).ToList();
        foreach (DriveInfo drive in drives)
        {
            // Free bytes are divided by 1024³; for example, 16106127360 bytes shows as 15.0 GiB.
            details.AppendLine($"{PassedSymbol} Removable drive {drive.Name} {drive.VolumeLabel} ({drive.AvailableFreeSpace / (1024d * 1024d * 1024d):F1} GiB free)");
        }

        if (drives.Count == 0)
        {
            details.AppendLine("No removable drive connected");
        }

        return passed;
    }

    [SupportedOSPlatform("windows")]
    private static bool CheckAccess(StringBuilder details)
    {
        bool passed;
        using (RegistryKey? usbStor = Registry.LocalMachine.OpenSubKey(UsbStorKey))
        {
            bool disabled = usbStor?.GetValue("Start") is int start && start == ServiceDisabled;
            passed = !disabled;
            details.AppendLine(disabled
                ? $"{FailedSymbol} The USB storage driver (USBSTOR) is disabled"
                : $"{PassedSymbol} The USB storage driver (USBSTOR) is enabled");
        }

        // Both hives are checked, and each deny value found adds its own line, so one restriction
        // set in both hives is reported twice.
        foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
        {
            foreach ((string subKey, string value) in new[]
                     {
                         (PolicyKey, "Deny_All"),
                         ($@"{PolicyKey}\{RemovableDisksClass}", "Deny_Read"),
                         ($@"{PolicyKey}\{RemovableDisksClass}", "Deny_Write")
                     })
            {
                using RegistryKey? key = hive.OpenSubKey(subKey);
                // Only a DWORD equal to 1 denies access; 0, a missing value or a non-int leaves
                // the result unchanged.
                if (key?.GetValue(value) is int denied && denied == 1)
                {
                    // Passed is only ever cleared here, never set back, so the order of the checks
                    // does not affect the outcome.
                    passed = false;
                    details.AppendLine($"{FailedSymbol} Removable storage is restricted by policy ({hive.Name}: {value})");
                }
            }
        }

        return passed;
    }
}
