/*
 * Builds runs of system checks from types and executes them in two phases. SpawnSystemCheckRun and
 * AddChecks both go through AddCheck, which creates each check by reflection and appends a result
 * to the run. RunChecks initializes every check before running any of them, and reports each
 * status change through an optional callback.
 */
using System;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using AutomaticInterface;

namespace Jalsavo.SeltaVex.Services.SystemCheck;

[GenerateAutomaticInterface]
public class SystemCheckService : ISystemCheckService
{
    public SystemCheckRun SpawnSystemCheckRun(params Type[] checkTypes)
    {
        var systemCheckRun = new SystemCheckRun();

        // The params array is null only when a caller passes null explicitly; the run is then
        // returned empty.
        if (checkTypes != null)
        {
            AddChecks(systemCheckRun, checkTypes);
        }

        return systemCheckRun;
    }

    public void AddChecks(SystemCheckRun checkRun, params Type[] checkTypes)
    {
        foreach (Type type in checkTypes)
        {
            AddCheck(checkRun, type);
        }
    }

    public ISystemCheck AddCheck(
        SystemCheckRun checkRun,
        Type checkType,
        SystemCheckOptions? options = null,
        string? localizedName = null
    )
    {
        // Types that do not implement ISystemCheck are rejected before any instance is created.
        if (!typeof(ISystemCheck).IsAssignableFrom(checkType))
        {
            throw new ArgumentException(
                $"Type {checkType.FullName} does not implement {nameof(ISystemCheck)}",
                nameof(checkType)
            );
        }

        // Activator.CreateInstance needs a public parameterless constructor. Types without one, or
        // abstract types, make the call itself throw.
        var systemCheck = Activator.CreateInstance(checkType) as ISystemCheck;

        if (systemCheck == null)
        {
            throw new InvalidOperationException(
                $"Unable to create an instance of {checkType.FullName}"
            );
        }

        // Options is assigned even when null, so checks added through AddChecks have no options
        // and use their defaults.
        systemCheck.Options = options;

        // When no name is passed, LocalizedName keeps falling back to the check's Name.
        if (localizedName != null)
        {
            systemCheck.LocalizedName = localizedName;
        }

        checkRun.AddSystemCheck(systemCheck);
        return systemCheck;
    }

    public async Task<bool> RunChecks(
        SystemCheckRun checkRun,
        Action<SystemCheckResult>? onCheckUpdated = null
    )
    {
        // Initialize all checks first
        foreach (SystemCheckResult result in checkRun.Results)
        {
            ChangeStatus(result, SystemCheckStatus.Initializing, null, onCheckUpdated);
            // Checks are initialized one at a time, each awaited before the next starts.
            await AsyncHelper.RunInThread(() => result.Check.Initialize());
            ChangeStatus(result, SystemCheckStatus.Initialized, null, onCheckUpdated);
        }

        // Then run all checks
        foreach (SystemCheckResult result in checkRun.Results)
        {
            // Checks run one after another in the order they were added. The status and details
            // returned by each Run become its final result.
            ChangeStatus(result, SystemCheckStatus.Running, null, onCheckUpdated);
            (SystemCheckStatus finalStatus, string? details) = await AsyncHelper.RunInThread(
                result.Check.Run
            );
            ChangeStatus(result, finalStatus, details, onCheckUpdated);
        }

        // The outcome of the checks is read from checkRun.Passed. This method returns true
        // whenever both loops complete.
        return true;
    }

    private void ChangeStatus(
        SystemCheckResult checkResult,
        SystemCheckStatus status,
        string? details,
        Action<SystemCheckResult>? onCheckUpdated
    )
    {
        checkResult.Status = status;
        // Intermediate statuses pass null, which clears any earlier details.
        checkResult.Details = details;
        onCheckUpdated?.Invoke(checkResult);
    }
}
