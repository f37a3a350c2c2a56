using Serilog.Core;
using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// Adds UTC timestamp properties to log events.
/// </summary>
public class UtcTimestampEnricher : ILogEventEnricher
{
    /// <summary>
    /// Enrich the log event with UTC timestamp properties.
    /// </summary>
    /// <param name="logEvent">The log event to enrich.</param>
    /// <param name="factory">The factory to create log event properties.</param>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
    {
        // Timestamp keeps its offset, e.g. 10:00+02:00 gives 08:00:00.000. Existing same-named
        // properties win.
        logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampTime", logEvent.Timestamp.UtcDateTime.ToString("HH:mm:ss.fff")));
        logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampDateTime", logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
    }
}
