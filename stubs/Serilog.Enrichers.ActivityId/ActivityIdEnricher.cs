// Stand-in for the Serilog enricher package behind Enrich.WithActivityId(), which no registry serves:
// it adds the id of the current System.Diagnostics.Activity to each log event as "ActivityId".
using System.Diagnostics;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog;

/// <summary>
/// Adds the current <see cref="Activity"/>'s id to each log event.
/// </summary>
public sealed class ActivityIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        string? id = Activity.Current?.Id;
        if (id != null)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityId", id));
        }
    }
}

public static class ActivityIdLoggerConfigurationExtensions
{
    /// <summary>Enriches log events with the current activity's id.</summary>
    public static LoggerConfiguration WithActivityId(this LoggerEnrichmentConfiguration enrichment) =>
        enrichment.With<ActivityIdEnricher>();
}
