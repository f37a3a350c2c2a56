using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Represents factory setup status flags.
/// </summary>
public class FactorySetupFlags
{
    /// <summary>
    /// Gets or sets a value indicating whether the device is colour-calibrated.
    /// </summary>
    [JsonProperty("colour")]
    public bool IsColorCalibrated;

    /// <summary>
    /// Gets or sets a value indicating whether the device is gloss-calibrated.
    /// </summary>
    [JsonProperty("gloss")]
    public bool IsGlossCalibrated;

    /// <summary>
    /// Gets or sets a value indicating whether image correction has been completed.
    /// </summary>
    [JsonProperty("image")]
    public bool IsImageCorrected;
}
