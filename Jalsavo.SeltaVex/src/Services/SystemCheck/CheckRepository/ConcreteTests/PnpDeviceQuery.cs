using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>A Plug and Play device as WMI's Win32_PnPEntity describes it.</summary>
internal sealed record PnpDevice(string Name, string DeviceId, string? Status, uint ErrorCode)
{
    /// <summary>Whether Windows reports the device as working (no Configuration Manager error).</summary>
    public bool IsWorking => ErrorCode == 0;
}

/// <summary>
/// Lists the Plug and Play devices that match a WQL condition, for the USB checks.
/// </summary>
internal static class PnpDeviceQuery
{
    /// <summary>The devices of Win32_PnPEntity matching <paramref name="condition"/>; throws <see cref="ManagementException"/> when WMI fails.</summary>
    [SupportedOSPlatform("windows")]
    public static List<PnpDevice> Find(string condition)
    {
        using ManagementObjectSearcher searcher = new(
            $"SELECT Name, DeviceID, Status, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE {condition}");
        return searcher.Get().Cast<ManagementBaseObject>()
            .Select(o => new PnpDevice(
                o["Name"] as string ?? o["DeviceID"] as string ?? "",
                o["DeviceID"] as string ?? "",
                o["Status"] as string,
                o["ConfigManagerErrorCode"] is uint code ? code : 0))
            .OrderBy(d => d.Name)
            .ToList();
    }
}
