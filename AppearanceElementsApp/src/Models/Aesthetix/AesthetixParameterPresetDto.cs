namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Persisted form of an Aesthetix parameter preset.
/// </summary>
public class AesthetixParameterPresetDto
{
    /// <summary>
    /// Gets or sets the persistence/envelope version.
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Gets or sets the preset name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the preset description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the preset is locked.
    /// </summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// Gets or sets the serialized parameters as a JSON string.
    /// </summary>
    public string ParametersJson { get; set; }
}
