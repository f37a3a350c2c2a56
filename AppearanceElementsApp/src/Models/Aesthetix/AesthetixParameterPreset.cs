namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Name and Parameters start as null despite their non-nullable types, so they must be assigned
/// before use. IsLocked decides whether the user may edit the preset's parameters from the details
/// view.
/// </summary>
public class AesthetixParameterPreset
{
    /// <summary>
    /// Gets the version of the parameter configurations.
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Gets the name of the parameter preset.
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Gets the description of the parameter preset.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets a value indicating whether the parameters of the preset are locked, and determines if they are available to be changed by the user from the details view.
    /// </summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// Gets the data-only parameters of the preset.
    /// </summary>
    public MeasurementParametersJsonData Parameters { get; set; } = null!;
}
