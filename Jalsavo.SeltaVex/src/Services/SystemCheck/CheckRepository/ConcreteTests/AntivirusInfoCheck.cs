using System;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Names the antivirus products that Windows Security Center reports, which may have to let the app and its kernel run.
/// </summary>
public class AntivirusInfoCheck : BaseSystemCheck
{
    public override string Name => "AntivirusInfoCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        string antivirus = SystemHelper.GetAntivirusName();
        bool passed = !antivirus.Equals("unknown", StringComparison.OrdinalIgnoreCase);
        var message = passed
            ? $"{PassedSymbol} Antivirus: {antivirus}"
            : $"{FailedSymbol} No antivirus product reported{(OperatingSystem.IsWindows() ? " by Windows Security Center" : ": not available on this platform")}";
        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), message));
    }
}
