using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Contains live view camera and autoexposure session flags.
/// </summary>
public class LiveViewJsonData
{
    /// <summary>
    /// Gets or sets a value indicating whether the SPEC camera is running.
    /// </summary>
    [JsonProperty("spec_camera")]
    public bool IsSpecCameraRunning;

    /// <summary>
    /// Gets or sets a value indicating whether the Aspec camera is running.
    /// </summary>
    [JsonProperty("aspec_camera")]
    public bool IsAspecCameraRunning;

    /// <summary>
    /// Gets or sets a value indicating whether SPEC autoexposure is enabled.
    /// </summary>
    [JsonProperty("spec_auto")]
    public bool IsSpecAutoExposureEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether Aspec autoexposure is enabled.
    /// </summary>
    [JsonProperty("aspec_auto")]
    public bool IsAspecAutoExposureEnabled;
}
