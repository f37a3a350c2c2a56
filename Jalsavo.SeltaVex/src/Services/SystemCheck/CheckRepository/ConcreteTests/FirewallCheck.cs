/*
 * Reads the Windows Firewall settings from the local-machine registry. It writes one line per
 * profile with its EnableFirewall state, then scans the local and group-policy rule lists for
 * block rules aimed at programs under the app's base directory. Profile states are only reported:
 * the outcome depends on the rule scan alone, and the check passes when no such rule is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using Microsoft.Win32;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Reports the state of the Windows Firewall profiles and checks that no active firewall rule blocks a program
/// in the app's folder (the app itself or its Aesthetix kernel).
/// </summary>
public class FirewallCheck : WindowsSystemCheck
{
    private const string PolicyKey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy";
    private const string GroupPolicyKey = @"SOFTWARE\Policies\Microsoft\WindowsFirewall";

    private static readonly (string Key, string Name)[] Profiles =
    [
        ("DomainProfile", "Domain"),
        ("StandardProfile", "Private"),
        ("PublicProfile", "Public")
    ];

    public override string Name => "FirewallCheck";

    protected override string Subject => "Windows Firewall";

    [SupportedOSPlatform("windows")]
    protected override bool RunOnWindows(StringBuilder details)
    {
        foreach ((string key, string name) in Profiles)
        {
            using RegistryKey? profile = Registry.LocalMachine.OpenSubKey($@"{PolicyKey}\{key}");
            // EnableFirewall is read as a DWORD (int), where any non-zero value means on; a
            // missing key or a non-int value gives "unknown".
            string state = profile?.GetValue("EnableFirewall") is int enabled ? enabled != 0 ? "on" : "off" : "unknown";
            details.AppendLine($"{PassedSymbol} {name} profile: firewall {state}");
        }

        var blockingRules = FindBlockingRules(AppContext.BaseDirectory);
        foreach (string rule in blockingRules)
        {
            details.AppendLine($"{FailedSymbol} Blocked by firewall rule {rule}");
        }

        return blockingRules.Count == 0;
    }

    /// <summary>The active block rules (local and group policy) whose program lies in <paramref name="folder"/>.</summary>
    [SupportedOSPlatform("windows")]
    private static List<string> FindBlockingRules(string folder)
    {
        List<string> found = [];
        // Local rules and group-policy rules are stored under separate keys. A missing key yields
        // no value names, so that source is skipped.
        foreach (string rulesKey in new[] { $@"{PolicyKey}\FirewallRules", $@"{GroupPolicyKey}\FirewallRules" })
        {
            using RegistryKey? rules = Registry.LocalMachine.OpenSubKey(rulesKey);
            foreach (string valueName in rules?.GetValueNames() ?? [])
            {
                // A rule reads like "v2.30|Action=Block|Active=TRUE|Dir=In|App=C:\…\x.exe|Name=…|"
                var fields = (rules!.GetValue(valueName) as string ?? "")
                    .Split('|')
                    .Select(field => field.Split('=', 2))
                    .Where(pair => pair.Length == 2)
                    .GroupBy(pair => pair[0], StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First()[1], StringComparer.OrdinalIgnoreCase);

                // Each rule string is split at '|' into key=value pairs. Parts without '=', such
                // as the leading "v2.30", are dropped, and a repeated key keeps its first value. A
                // rule counts only when Action is Block, Active is TRUE, and the App path, with
                // environment variables expanded and made absolute, begins with the app's folder,
                // ignoring case.
                if (fields.GetValueOrDefault("Action")?.Equals("Block", StringComparison.OrdinalIgnoreCase) == true &&
                    fields.GetValueOrDefault("Active")?.Equals("TRUE", StringComparison.OrdinalIgnoreCase) == true &&
                    fields.TryGetValue("App", out string? app) &&
                    Path.GetFullPath(Environment.ExpandEnvironmentVariables(app)).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    // Name falls back to the registry value name and Dir to "?" when the rule
                    // lacks them.
                    found.Add($"\"{fields.GetValueOrDefault("Name", valueName)}\" ({fields.GetValueOrDefault("Dir", "?")}): {app}");
                }
            }
        }

        return found;
    }
}
