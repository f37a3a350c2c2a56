namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// The state of one system check within a run, from queued to its outcome.
/// </summary>
public enum SystemCheckStatus
{
    Queued,
    Initializing,
    Initialized,
    Running,
    Passed,
    Warning,
    Failed
}
