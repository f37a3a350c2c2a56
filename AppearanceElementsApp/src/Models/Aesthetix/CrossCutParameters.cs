using AppearanceElementsApp.Business.Converters.JsonConverters;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Contains configurable cross-cut measurement parameters used during the adhesion module analysis.
/// </summary>
public partial class CrossCutParameters : ObservableObject
{
    /// <summary>
    /// Gets or sets the number of horizontal cross-cut grid lines to be analysed by the measurement module.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("horizontal_lines")]
    private int _crossCutHorizontalLineCount;

    /// <summary>
    /// Gets or sets the number of vertical cross-cut grid lines to be analysed by the measurement module.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("vertical_lines")]
    private int _crossCutVerticalLineCount;

    /// <summary>
    /// Gets or sets a value indicating whether the automatic cross-cut line detection logic should be enabled
    /// during measurement analysis.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("automatic")]
    private bool _automaticLineDetection;

    /// <summary>
    /// Gets or sets a value indicating whether the cross-cut analysis should automatically adjust
    /// contrast during line detection.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("detect_contrast")]
    private bool _autoContrastEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether grayscale inversion should be applied during
    /// cross-cut line detection analysis.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("invert")]
    private bool _invertedContrast;

    /// <summary>
    /// Gets or sets the threshold value used by the cross-cut line detection algorithm.
    /// </summary>
    /// <remarks>
    /// <para>
    /// UI range: -50%..50%.
    /// </para>
    /// <para>
    /// Serialized through <see cref="PercentToLongRangeJsonConverter"/>.
    /// </para>
    /// </remarks>
    [ObservableProperty]
    [property: JsonProperty("threshold")]
    [property: JsonConverter(typeof(PercentToLongRangeJsonConverter), -50, 50)]
    private float _crossCutLineDetectionThreshold;

    /// <summary>
    /// Gets or sets the expected center-to-center distance between detected cross-cut grid lines.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("spacing")]
    private float _crossCutLineSpacing;

    /// <summary>
    /// Gets or sets the expected visual thickness of a single cross-cut grid line.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("thickness")]
    private float _crossCutLineThickness;

    /// <summary>
    /// Gets the optional manual corner locations used to define the cross-cut measurement area.
    /// </summary>
    /// <remarks>
    /// Contains four looped indices of manually selected corners representing
    /// the bounds of the measurement grid area.
    /// </remarks>
    [ObservableProperty]
    [property: JsonProperty("corners")]
    private int[]? _cornerLocations;

    /// <summary>
    /// Creates a copy of the current cross-cut parameters.
    /// </summary>
    /// <returns>A new <see cref="CrossCutParameters"/> instance containing copied values.</returns>
    public CrossCutParameters Clone()
    {
        // Every observable field must be listed here. One left out comes back with its default (0,
        // false or null) in the copy rather than the source value. CornerLocations is the only
        // reference-typed field and gets its own array. Without that, setting an element through
        // either instance would also change the other. Array.Clone is shallow, but int elements
        // are values, so the copy is complete. The cast is needed because Array.Clone returns
        // object. A null array stays null through the conditional access rather than throwing. The
        // threshold is copied as the stored float. PercentToLongRangeJsonConverter only applies
        // during JSON serialization, so nothing is rescaled here.
        return new CrossCutParameters
        {
            CrossCutHorizontalLineCount = CrossCutHorizontalLineCount,
            CrossCutVerticalLineCount = CrossCutVerticalLineCount,
            AutomaticLineDetection = AutomaticLineDetection,
            AutoContrastEnabled = AutoContrastEnabled,
            InvertedContrast = InvertedContrast,
            CrossCutLineDetectionThreshold = CrossCutLineDetectionThreshold,
            CrossCutLineSpacing = CrossCutLineSpacing,
            CrossCutLineThickness = CrossCutLineThickness,
            CornerLocations = (int[]?)CornerLocations?.Clone(),
        };
    }
}
