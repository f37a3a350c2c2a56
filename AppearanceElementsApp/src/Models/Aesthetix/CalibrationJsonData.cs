using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Contains calibration-related measurement parameters.
/// </summary>
public class CalibrationJsonData
{
    /// <summary>
    /// Gets or sets the gloss calibration target value.
    /// </summary>
    /// <remarks>
    /// Units: GU (gloss unit).
    /// </remarks>
    [JsonProperty("gloss_cal_target")]
    public double? GlossCalibrationTarget;

    /// <summary>
    /// Gets or sets the visual contrast calibration target value.
    /// </summary>
    /// <remarks>
    /// Units: %.
    /// </remarks>
    [JsonProperty("visual_contrast_cal_target")]
    public double? VisualContrastCalibrationTarget;

    /// <summary>
    /// Gets or sets the radiance factor used in visual calibration target calculation.
    /// </summary>
    /// <remarks>
    /// Units: L/E° (luminance/illumination [nit/lux]).
    /// </remarks>
    [JsonProperty("radiance_factor")]
    public double? RadianceFactor;

    /// <summary>
    /// Gets or sets the height calibration target value.
    /// </summary>
    /// <remarks>
    /// Units: mm.
    /// </remarks>
    [JsonProperty("height_cal_target")]
    public double? HeightCalibrationTarget;
}
