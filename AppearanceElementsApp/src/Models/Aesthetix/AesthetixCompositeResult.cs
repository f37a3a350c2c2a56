/*
 * Holds one composite measurement result as observable state for the UI. Region-of-interest point
 * sets, direct measurements, errors and image names are read from JSON under snake_case keys, and
 * the ROI arrays are built by a converter from dictionary-shaped JSON. Each [ObservableProperty]
 * field generates a public property that raises change notifications, and every field carries
 * CsvHelper's Ignore, so none of the generated properties becomes a CSV column. UI flags track
 * selection, persistence and overlay state, while the graphing lists hold histogram and bell-curve
 * series, from which GlossHistogramData takes the first brightness series.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Models;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Represents the composite result of Aesthetix measurements, including various image data and analysis parameters.
/// </summary>
public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
{
    /// <summary>
    /// The ROI arrays start empty rather than null, so code can enumerate them before any JSON has
    /// filled them.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("gloss_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] glossRoiCoords = [];

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("haze_bottom_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] hazeBottomRoiCoords = [];

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("haze_top_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] hazeTopRoiCoords = [];

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_bottom_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] mcHazeBottomRoiCoords = [];

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] mcHazeCenterRoiCoords = [];

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_top_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    private Point[] mcHazeTopRoiCoords = [];

    #region 3D Plot and Direct Measurements

    /// <summary>
    /// Both 3D plot sets are excluded from JSON, so they stay null until code assigns them.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private _3DPlotData? gloss3DPlotData = null;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private _3DPlotData? texture3DPlotData = null;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("bloom")]
    private BloomData? bloomData = null;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("drill")]
    private DrillData? drillData = null;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("micro_peak")]
    private MicroPeaksData? microPeaksData = null;

    #endregion 3D Plot and Direct Measurements


    #region Read-Only Data

    /// <summary>
    /// Assigning ErrorData also raises a change notification for HasError, so bindings on HasError
    /// refresh. A null list and an empty list both make HasError false, because the
    /// null-conditional comparison yields false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    [property: Ignore]
    [property: JsonProperty("errors")]
    private List<ErrorData>? errorData = null;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("image_names")]
    private string[]? imageNames = null;


    /// <summary>
    /// Gets a value indicating whether the current <see cref="AesthetixCompositeResult"/> object contains one or more errors, as determined by the error count.
    /// </summary>
    [Ignore]
    public bool HasError => ErrorData?.Count > 0;

    #endregion Read-Only Data


    #region Observable Data

    [ObservableProperty]
    [property: Ignore]
    private bool isSelected;

    /// <summary>
    /// A new result starts as Clean until a persistence status is assigned.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private DataPersistenceStatus persistenceStatus = DataPersistenceStatus.Clean;

    [ObservableProperty]
    [property: Ignore]
    private bool isDetailsOpen;

    [ObservableProperty]
    [property: Ignore]
    private bool filesLoaded;

    /// <summary>
    /// Indicates whether a recalculation can be performed for this result.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private bool isRecalculationAvailable = true;

    [ObservableProperty]
    [property: Ignore]
    private bool isSparkleOverlaysVisible = false;

    #endregion Observable Data


    #region Graphing Data

    /// <summary>
    /// The LED histogram and bell-curve lists have no initializer, so they are null until assigned.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledHueHistogramData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledBrightnessHistogramData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledVisibilityHistogramData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledAreaHistogramData;


    /// <summary>
    /// A new list is built on every get, and no attribute here raises a change notification for it
    /// when LedBrightnessHistogramData changes.
    /// </summary>
    public List<GraphCoord[]> GlossHistogramData
    {
        get
        {
            // Index of the brightness series used for gloss. With three series, only series 0 goes
            // into the result.
            const int histogramLed = 0;
            List<GraphCoord[]> result = [];
            // The property pattern fails on null as well as on an empty list, so either case
            // returns an empty list instead of throwing.
            if (LedBrightnessHistogramData is { Count: > histogramLed })
                result.Add(LedBrightnessHistogramData[histogramLed]);
            return result;
        }
    }

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledBrightnessBellCurveData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledHueBellCurveData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledVisibilityBellCurveData;

    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]> ledAreaBellCurveData;

    public List<GraphCoord[]> GlossBellCurveData { get; }

    [ObservableProperty]
    [property: Ignore]
    private GraphCoord[] scratchLengthHistogramData;

    #endregion Graphing Data
}
