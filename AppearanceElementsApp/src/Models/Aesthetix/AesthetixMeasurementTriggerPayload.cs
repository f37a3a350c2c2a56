using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Defines the parameters used to trigger an Aesthetix measurement.
/// </summary>
public record AesthetixMeasurementTriggerPayload
{
    /// <summary>
    /// Gets or initializes the name of the measurement batch,
    /// typically the root name of the captured files.
    /// </summary>
    public required string BatchName { get; init; }

    /// <summary>
    /// Gets or initializes the array of measurement algorithm identifiers to execute.
    /// </summary>
    public required AesthetixMetricIds[] MetricIds { get; init; }
}
