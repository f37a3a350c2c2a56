/*
 * Compares the OS architecture with the "allow" list and reports the process architecture beside
 * it. With the default list, an x86 process on an x64 machine still passes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Checks that the machine's processor architecture is one of those given under "allow" (default x64).
/// </summary>
public class ProcessorArchitectureCheck : BaseSystemCheck
{
    public override string Name => "ProcessorArchitectureCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        var allowed = Options.GetOptionList("allow", "x64");
        Architecture architecture = RuntimeInformation.OSArchitecture;
        // The enum name (for example "X64" or "Arm64") is matched ignoring case, so option entries
        // must use those names.
        bool passed = allowed.Contains(architecture.ToString(), StringComparer.OrdinalIgnoreCase);
        var message = $"{(passed ? PassedSymbol : FailedSymbol)} {SystemHelper.GetProcessorInfoWindows()}: {architecture} (process {RuntimeInformation.ProcessArchitecture}), Allowed: {string.Join(", ", allowed)}";
        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), message));
    }
}
