using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Checks that the running .NET runtime is at the version given under "minimum" (default 10.0) or newer.
/// </summary>
public class DotNetRuntimeCheck : BaseSystemCheck
{
    public override string Name => "DotNetRuntimeCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        var minimum = System.Version.Parse(Options.GetOption("minimum", "10.0"));
        System.Version version = Environment.Version;
        bool passed = version >= minimum;
        var message = $"{(passed ? PassedSymbol : FailedSymbol)} {RuntimeInformation.FrameworkDescription} ({RuntimeInformation.RuntimeIdentifier}), Required: .NET {minimum} or newer";
        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), message));
    }
}
