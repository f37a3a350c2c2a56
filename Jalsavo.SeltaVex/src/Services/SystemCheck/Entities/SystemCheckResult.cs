/*
 * Tracks each check's state within a run. Every result takes a process-wide RunIdentifier and
 * starts as Queued.
 */
using System.Collections.Generic;
using System.Linq;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

public class SystemCheckResult
{
    private static int _runIdentifierCount = 0;

    public required ISystemCheck Check { get; set; }
    public int RunIdentifier { get; } = ++_runIdentifierCount;
    public SystemCheckStatus Status { get; set; } = SystemCheckStatus.Queued;
    public string? Details { get; set; }
}

public class SystemCheckRun
{
    /// <summary>
    /// Any status other than Passed, Warning included, makes this false. A run with no results
    /// counts as passed.
    /// </summary>
    public bool Passed { get => Results.All(result => result.Status == SystemCheckStatus.Passed); }
    public List<SystemCheckResult> Results { get; } = new();

    public void AddSystemCheck(ISystemCheck systemCheck)
    {
        var result = new SystemCheckResult { Check = systemCheck };
        Results.Add(result);
    }
}
