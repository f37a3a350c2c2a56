/*
 * Checks that the free memory reported by SystemHelper reaches a required amount in GiB. A
 * shortfall is reported as Warning or Failed depending on ErrorIsWarning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

public class FreeMemoryCheck : BaseSystemCheck
{
    public override string Name => "FreeMemoryCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        double freeMemoryInGib = SystemHelper.GetFreeMemoryWindows();
        var requiredGiB = Convert.ToDouble(
            Options?.Options.FirstOrDefault().Value ?? "2"
        );
        bool passed = freeMemoryInGib >= requiredGiB;
        var message = $"{(passed ? PassedSymbol : FailedSymbol)} Available: {freeMemoryInGib:F1} GiB, Required: {requiredGiB:F1} GiB";
        // For example, 1.5 free against 2 required gives Failed, or Warning when ErrorIsWarning is
        // true.
        var status = passed
            ? SystemCheckStatus.Passed
            : Options?.ErrorIsWarning == true
                ? SystemCheckStatus.Warning
                : SystemCheckStatus.Failed;
        return Task.FromResult<(SystemCheckStatus, string?)>((status, message));
    }
}
