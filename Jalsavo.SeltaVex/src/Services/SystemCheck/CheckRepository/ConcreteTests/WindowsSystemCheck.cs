using System;
using System.Management;
using System.Runtime.Versioning;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// A check of facts only Windows gives (WMI, registry). Elsewhere it fails with "not available on this platform";
/// an error while reading the facts becomes a failed line.
/// </summary>
public abstract class WindowsSystemCheck : BaseSystemCheck
{
    /// <summary>What the check looks at, named in the line written on other platforms.</summary>
    protected abstract string Subject { get; }

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        StringBuilder sb = new();
        var passed = false;
        if (!OperatingSystem.IsWindows())
        {
            sb.AppendLine($"{FailedSymbol} {Subject} is not available on this platform");
        }
        else
        {
            try
            {
                passed = RunOnWindows(sb);
            }
            catch (Exception ex) when (ex is ManagementException or UnauthorizedAccessException or SecurityException)
            {
                sb.AppendLine($"{FailedSymbol} An error occurred while querying system data: {ex.Message}");
            }
        }

        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), sb.ToString().Trim()));
    }

    /// <summary>Writes a line per fact into <paramref name="details"/> and tells whether the check passed.</summary>
    [SupportedOSPlatform("windows")]
    protected abstract bool RunOnWindows(StringBuilder details);
}
