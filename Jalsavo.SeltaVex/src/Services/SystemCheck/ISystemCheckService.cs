using System;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck;

/// <summary>
/// Interface of <see cref="SystemCheckService"/> (written by hand in place of the AutomaticInterface generator).
/// </summary>
public interface ISystemCheckService
{
    SystemCheckRun SpawnSystemCheckRun(params Type[] checkTypes);
    void AddChecks(SystemCheckRun checkRun, params Type[] checkTypes);
    ISystemCheck AddCheck(SystemCheckRun checkRun, Type checkType, SystemCheckOptions? options = null, string? localizedName = null);
    Task<bool> RunChecks(SystemCheckRun checkRun, Action<SystemCheckResult>? onCheckUpdated = null);
}
