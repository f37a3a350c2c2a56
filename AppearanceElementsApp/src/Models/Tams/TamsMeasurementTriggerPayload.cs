namespace AppearanceElementsApp.Models.Tams;

/// <summary>
/// Values passed when triggering a TAMS measurement.
/// </summary>
public record TamsMeasurementTriggerPayload
{
    /// <summary>
    /// Batch name for the new scan.
    /// </summary>
    public required string BatchName { get; set; }
}
