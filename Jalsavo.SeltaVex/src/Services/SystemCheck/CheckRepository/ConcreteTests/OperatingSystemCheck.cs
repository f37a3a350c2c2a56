using System;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Checks that the machine runs Windows at the version given under "minimum" (default 10.0: Windows 10) or newer.
/// </summary>
public class OperatingSystemCheck : BaseSystemCheck
{
    public override string Name => "OperatingSystemCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        var minimum = System.Version.Parse(Options.GetOption("minimum", "10.0"));
        System.Version version = Environment.OSVersion.Version;
        bool passed = OperatingSystem.IsWindows() && version >= minimum;
        var message = $"{(passed ? PassedSymbol : FailedSymbol)} {SystemHelper.GetOsInfoWindows()} ({version}), Required: Windows {minimum} or newer";
        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), message));
    }
}
