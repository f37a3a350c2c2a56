using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Updating;

/// <summary>
/// Describes the available application release version.
/// </summary>
public record ReleaseVersionInfo
{
    /// <summary>
    /// Gets the application version.
    /// </summary>
    [JsonProperty("version")]
    public required string Version { get; set; }

    /// <summary>
    /// Gets the application build time.
    /// </summary>
    [JsonProperty("buildTime")]
    public string BuildTime { get; init; }

    /// <summary>
    /// Gets the application expiration date.
    /// </summary>
    [JsonProperty("expirationDate")]
    public string ExpirationDate { get; init; }

    /// <summary>
    /// Gets the application category.
    /// </summary>
    [JsonProperty("category")]
    public string Category { get; init; }
}
