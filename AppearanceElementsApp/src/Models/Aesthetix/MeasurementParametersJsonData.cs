using AppearanceElementsApp.Business.Converters.JsonConverters;
using Newtonsoft.Json;
using System.Windows;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Contains the measurement algorithm parameters sent to the device.
/// </summary>
public class MeasurementParametersJsonData
{
    /// <summary>Default altitude area size (mm), same as the place mat AOI (used for Altitude and derived crop ops).</summary>
    public const double DefaultAltitudeCropSizeMm = 10.0;

    /// <summary>
    /// Creates the default altitude crop matching the place mat AOI geometry in camera pixels.
    /// </summary>
    /// <returns>New <see cref="CenterPointRectangleRoi"/> for altitude cropping.</returns>
    public static CenterPointRectangleRoi DefaultAltitudeCrop() =>
        new(new Point(1296.0, 972.0), DefaultAltitudeCropSizeMm, DefaultAltitudeCropSizeMm);

    /// <summary>
    /// Gets or sets the watershed segmentation morphology parameter used by grit measurement.
    /// </summary>
    [JsonProperty("watershed_morphology")]
    public double? WatershedMorphology = 3.0;

    /// <summary>
    /// Gets or sets the watershed selection percentage used by grit measurement.
    /// </summary>
    [JsonProperty("watershed_selection_percent")]
    [JsonConverter(typeof(PercentFromDoubleJsonConverter))]
    public double? WatershedSelectionPercent = 70.0;

    /// <summary>
    /// Gets or sets the watershed threshold value used by grit measurement.
    /// </summary>
    [JsonProperty("watershed_threshold")]
    public double? WatershedThreshold = 0.0;

    /// <summary>
    /// Gets or sets a value indicating whether image inversion should be applied during grit processing.
    /// </summary>
    [JsonProperty("invert_map")]
    public bool? InvertMap = false;

    /// <summary>
    /// Cropping used for the altitude operation.
    /// </summary>
    [JsonProperty("altitude_crop")]
    public CenterPointRectangleRoi AltitudeCrop = DefaultAltitudeCrop();

    /// <summary>
    /// Selection value used by scratch analysis.
    /// </summary>
    [JsonProperty("scratch_selection")]
    public double? ScratchSelection = 100.0;

    /// <summary>
    /// Scratch sensitivity level used by scratch analysis.
    /// </summary>
    [JsonProperty("scratch_sensitivity")]
    public int? ScratchSensitivity = 5;

    /// <summary>
    /// Spot detection radius parameter used by spot measurement.
    /// </summary>
    [JsonProperty("spot_radius")]
    public int? SpotRadius = 100;

    /// <summary>
    /// Cross-cut detection parameters used by supported cross-cut modules.
    /// </summary>
    [JsonProperty("crosscut")]
    public CrossCutParameters CrossCutParameters = new()
    {
        CrossCutHorizontalLineCount = 6,
        CrossCutVerticalLineCount = 6,
        CrossCutLineDetectionThreshold = 50f,
        CrossCutLineSpacing = 2f,
        CrossCutLineThickness = 0.2f,
        InvertedContrast = false,
        AutoContrastEnabled = true,
        AutomaticLineDetection = true
    };

    /// <summary>
    /// Parameters used by the boring thickness / drill module.
    /// </summary>
    [JsonProperty("drill")]
    public BoringThicknessParameters BoringThicknessParameters = new()
    {
        DrillAngle = 5.7f,
        Inverted = false
    };
}
