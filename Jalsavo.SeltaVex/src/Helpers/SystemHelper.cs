using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Reads facts about the machine: operating system, hardware, memory and installed security software.
/// On Windows they come from WMI; elsewhere from the runtime and /proc, or "unknown".
/// </summary>
public static class SystemHelper
{
    #region Constants

    private const string Unknown = "unknown";
    /// <summary>
    /// Divides byte counts into GiB: 17,179,869,184 bytes gives 16.
    /// </summary>
    private const double BytesPerGiB = 1024d * 1024d * 1024d;

    #endregion

    #region Operating system and machine

    /// <summary>The operating system's caption and build, e.g. "Microsoft Windows 11 Pro 10.0.22631".</summary>
    public static string GetOsInfoWindows()
    {
        // Trimmed so a missing Caption or Version leaves no stray space. If both are missing, the
        // blank result is rejected and the runtime description is used.
        string? caption = QueryWmi("SELECT Caption, Version FROM Win32_OperatingSystem", o => $"{o["Caption"]} {o["Version"]}".Trim());
        return caption ?? RuntimeInformation.OSDescription;
    }

    /// <summary>A stable identifier of this machine (a SHA-256 of the board's UUID or the machine id), or null.</summary>
    public static string? GetUniqueHardwareId()
    {
        // Off Windows QueryWmi gives null, so the machine-id files are tried.
        string? raw = QueryWmi("SELECT UUID FROM Win32_ComputerSystemProduct", o => o["UUID"]?.ToString());

        if (string.IsNullOrWhiteSpace(raw))
        {
            raw = ReadFirstLine("/etc/machine-id") ?? ReadFirstLine("/var/lib/dbus/machine-id");
        }

        // Trimmed before hashing so a trailing newline or space does not change the id. The result
        // is 64 lower-case hex characters.
        return string.IsNullOrWhiteSpace(raw)
            ? null
            : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw.Trim()))).ToLowerInvariant();
    }

    /// <summary>The organisation the operating system is registered to, or an empty string.</summary>
    public static string GetCompanyName() =>
        QueryWmi("SELECT Organization FROM Win32_OperatingSystem", o => o["Organization"]?.ToString()) ?? "";

    #endregion

    #region Hardware

    /// <summary>The processor's name.</summary>
    public static string GetProcessorInfoWindows()
    {
        string? name = QueryWmi("SELECT Name FROM Win32_Processor", o => o["Name"]?.ToString()?.Trim());

        // Takes the text after the first colon of the first "model name" line, so on a multi-core
        // machine only the first entry counts.
        name ??= File.Exists("/proc/cpuinfo")
            ? File.ReadLines("/proc/cpuinfo")
                .Where(l => l.StartsWith("model name", StringComparison.OrdinalIgnoreCase))
                .Select(l => l[(l.IndexOf(':') + 1)..].Trim())
                .FirstOrDefault()
            : null;

        // Last resort is the architecture name, e.g. X64.
        return name ?? RuntimeInformation.ProcessArchitecture.ToString();
    }

    /// <summary>Total physical memory in GiB.</summary>
    public static double GetRamInfoWindows()
    {
        // TotalPhysicalMemory is in bytes, unlike FreePhysicalMemory, which is in KiB.
        string? bytes = QueryWmi("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", o => o["TotalPhysicalMemory"]?.ToString());
        if (double.TryParse(bytes, out double total))
        {
            return total / BytesPerGiB;
        }

        // MemTotal is in KiB: 16,777,216 KiB gives 16 GiB.
        return ReadMemInfoKiB("MemTotal") is double kiB ? kiB / (1024d * 1024d) : GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / BytesPerGiB;
    }

    /// <summary>Free physical memory in GiB.</summary>
    public static double GetFreeMemoryWindows()
    {
        string? kiBText = QueryWmi("SELECT FreePhysicalMemory FROM Win32_OperatingSystem", o => o["FreePhysicalMemory"]?.ToString());
        if (double.TryParse(kiBText, out double freeKiB))
        {
            // 8,388,608 KiB gives 8 GiB.
            return freeKiB / (1024d * 1024d);
        }

        if (ReadMemInfoKiB("MemAvailable") is double kiB)
        {
            return kiB / (1024d * 1024d);
        }

        GCMemoryInfo info = GC.GetGCMemoryInfo();
        // Estimate from the GC's memory figures, used only when neither WMI nor /proc/meminfo
        // gives a value.
        return (info.TotalAvailableMemoryBytes - info.MemoryLoadBytes) / BytesPerGiB;
    }

    /// <summary>The names of the graphics adapters.</summary>
    public static string GetGpuInfo() =>
        QueryWmiAll("SELECT Name FROM Win32_VideoController", o => o["Name"]?.ToString()) ?? Unknown;

    /// <summary>The names of the antivirus products that Windows Security Center knows.</summary>
    public static string GetAntivirusName() =>
        QueryWmiAll("SELECT displayName FROM AntiVirusProduct", o => o["displayName"]?.ToString(), @"root\SecurityCenter2") ?? Unknown;

    #endregion

    #region Helpers

    private static string? QueryWmi(string query, Func<ManagementBaseObject, string?> select, string scope = @"root\CIMV2")
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        try
        {
            using ManagementObjectSearcher searcher = new(scope, query);
            // The first instance with a non-blank value wins; later instances are ignored.
            foreach (ManagementBaseObject item in searcher.Get())
            {
                string? value = select(item);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
        }
        catch (Exception)
        {
            // WMI unavailable: the caller falls back
        }

        return null;
    }

    private static string? QueryWmiAll(string query, Func<ManagementBaseObject, string?> select, string scope = @"root\CIMV2")
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        try
        {
            using ManagementObjectSearcher searcher = new(scope, query);
            // Every non-blank value is kept, so two adapters give "A, B". None gives null, so
            // callers can substitute their own default.
            List<string> values = searcher.Get().Cast<ManagementBaseObject>()
                .Select(select)
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Select(v => v!)
                .ToList();
            return values.Count == 0 ? null : string.Join(", ", values);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static double? ReadMemInfoKiB(string key)
    {
        if (!File.Exists("/proc/meminfo"))
        {
            return null;
        }

        // Matching "key:" keeps a key from matching a longer name that starts the same way.
        string? line = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith(key + ":", StringComparison.Ordinal));
        // A line "MemTotal:   16318412 kB" gives "16318412"; the unit is dropped and the number is
        // taken as KiB.
        string? number = line?[(key.Length + 1)..].Trim().Split(' ')[0];
        return double.TryParse(number, out double kiB) ? kiB : null;
    }

    private static string? ReadFirstLine(string path) =>
        File.Exists(path) ? File.ReadLines(path).FirstOrDefault() : null;

    #endregion
}
