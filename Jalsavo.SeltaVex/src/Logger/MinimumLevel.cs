namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// The minimum level of the log events that <see cref="RLog"/> writes.
/// </summary>
public enum MinimumLevel
{
    /// <summary>
    /// Ordered from most to least detailed; the numeric values rise with severity.
    /// </summary>
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}
