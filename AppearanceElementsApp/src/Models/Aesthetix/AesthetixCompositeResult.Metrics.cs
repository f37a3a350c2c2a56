/*
 * Holds one measurement result as an observable object, with header fields placed first in CSV
 * column order, image payloads marked to stay out of CSV and JSON, and read-only accessors that
 * pick a single channel or angle out of list-valued measurements such as SparkleRgb45 or
 * ScratchArea. Each accessor returns null when its list is null or too short, so partially filled
 * results still export. The class also joins error messages into one summary, resolves its module
 * through the module service, and builds a recalculation shell that copies header values and the
 * surface image but no evaluated metrics.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Full aesthetix measurement result including header, visual results and image payloads.
/// </summary>
public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
{
    

    /// <summary>
    /// The CommunityToolkit ObservableProperty attribute generates a public property with change
    /// notification from each field, and CsvHelper's Index values 0 to 4 put these header columns
    /// ahead of the metric columns.
    /// </summary>
    [Name("SourceId")][Index(0)][ObservableProperty] private string _sourceId;

    [Name("Sample")][Index(1)][ObservableProperty] private string _sample;

    [Name("Batch")][Index(2)][ObservableProperty] private string _batch;

    [Name("ModuleId")][Index(3)][ObservableProperty] private string _moduleId;

    [Name("Comments")][Index(4)][ObservableProperty] private string _userComments;

    /// <summary>
    /// Carries CsvHelper's Ignore attribute, so the index is not written as a CSV column.
    /// </summary>
    [Ignore]
    [ObservableProperty] private int _measurementIndex;



    /// <summary>
    /// The image fields carry both CsvHelper Ignore and JsonIgnore markers, since ImageSource
    /// payloads cannot be written as text columns.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _sampleImage;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _scratchOverlay;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _scratchImage;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _scratchVerticalOverlay;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _crossCutImage;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _crossCutFullOverlay;

    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private ImageSource _crossCutFoundOverlay;
    /// <summary>
    /// Typed as BitmapSource, unlike the other images, and carried over unchanged by
    /// CreateRecalculationShell.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    [ObservableProperty]
    private BitmapSource _surfaceImage;

    /// <summary>
    /// Each accessor returns the list entry only when Count is greater than its position. For
    /// example, a SparkleRgb45 list of two values gives Green the value at position 1 and Blue
    /// null. DbParentLink records the parent list name and that same position.
    /// </summary>
    [Name("Sparkle 45° Green")][Index(111)][Format("0")]
    [DbParentLink(nameof(SparkleRgb45), 1)]
    public double? SparkleRgb45Green => SparkleRgb45?.Count > 1 ? SparkleRgb45[1] : null;

    [Name("Sparkle 45° Blue")][Index(112)][Format("0")]
    [DbParentLink(nameof(SparkleRgb45), 2)]
    public double? SparkleRgb45Blue => SparkleRgb45?.Count > 2 ? SparkleRgb45[2] : null;

    /// <summary>
    /// These read positions 6 and 7, so the list needs at least seven entries for the 10° value and
    /// eight for the 45° value; shorter lists yield null.
    /// </summary>
    [Name("Visibility 10°")][Index(210)][Format("0.00")]
    [DbParentLink(nameof(SparkleVisibilityMean), 6)]
    public double? SparkleVisibility10 => SparkleVisibilityMean?.Count > 6 ? SparkleVisibilityMean[6] : null;

    [Name("Visibility 45°")][Index(211)][Format("0.00")]
    [DbParentLink(nameof(SparkleVisibilityMean), 7)]
    public double? SparkleVisibility45 => SparkleVisibilityMean?.Count > 7 ? SparkleVisibilityMean[7] : null;

    [Name("Area 10°")][Index(220)][Format("0.00")]
    [DbParentLink(nameof(SparkleAreaMean), 6)]
    public double? SparkleArea10 => SparkleAreaMean?.Count > 6 ? SparkleAreaMean[6] : null;

    [Name("Area 45°")][Index(221)][Format("0.00")]
    [DbParentLink(nameof(SparkleAreaMean), 7)]
    public double? SparkleArea45 => SparkleAreaMean?.Count > 7 ? SparkleAreaMean[7] : null;

    /// <summary>
    /// The scratch lists are read at positions 0, 1 and 2, feeding the combined, V and H columns
    /// respectively.
    /// </summary>
    [Name("Scratch Length [µm]")][Index(200)][Format("0.00")]
    [DbParentLink(nameof(ScratchLengthMean), 0)]
    public double? ScratchMeanLength => ScratchLengthMean?.Count > 0 ? ScratchLengthMean[0] : null;

    [Name("Scratch Length V [µm]")][Index(201)][Format("0.00")]
    [DbParentLink(nameof(ScratchLengthMean), 1)]
    public double? ScratchMeanLengthV => ScratchLengthMean?.Count > 1 ? ScratchLengthMean[1] : null;

    [Name("Scratch Length H [µm]")][Index(202)][Format("0.00")]
    [DbParentLink(nameof(ScratchLengthMean), 2)]
    public double? ScratchMeanLengthH => ScratchLengthMean?.Count > 2 ? ScratchLengthMean[2] : null;

    [Name("Scratch Count")][Index(221)][Format("0")]
    [DbParentLink(nameof(ScratchCount), 0)]
    public double? ScratchCountVAndH => ScratchCount?.Count > 0 ? ScratchCount[0] : null;

    [Name("Scratch Count V")][Index(222)][Format("0")]
    [DbParentLink(nameof(ScratchCount), 1)]
    public double? ScratchCountV => ScratchCount?.Count > 1 ? ScratchCount[1] : null;

    [Name("Scratch Count H")][Index(223)][Format("0")]
    [DbParentLink(nameof(ScratchCount), 2)]
    public double? ScratchCountH => ScratchCount?.Count > 2 ? ScratchCount[2] : null;

    [Name("Scratch Area [µm²]")][Index(211)][Format("0.00")]
    [DbParentLink(nameof(ScratchArea), 0)]
    public double? ScratchAreaVAndH => ScratchArea?.Count > 0 ? ScratchArea[0] : null;

    [Name("Scratch Area V [µm²]")][Index(212)][Format("0.00")]
    [DbParentLink(nameof(ScratchArea), 1)]
    public double? ScratchAreaV => ScratchArea?.Count > 1 ? ScratchArea[1] : null;

    [Name("Scratch Area H [µm²]")][Index(213)][Format("0.00")]
    [DbParentLink(nameof(ScratchArea), 2)]
    public double? ScratchAreaH => ScratchArea?.Count > 2 ? ScratchArea[2] : null;

    [Name("Scratch Visibility")][Index(231)][Format("0.00")]
    [DbParentLink(nameof(ScratchVisibilityMean), 0)]
    public double? ScratchVisibilityVAndH => ScratchVisibilityMean?.Count > 0 ? ScratchVisibilityMean[0] : null;

    [Name("Scratch Visibility V")][Index(232)][Format("0.00")]
    [DbParentLink(nameof(ScratchVisibilityMean), 1)]
    public double? ScratchVisibilityV => ScratchVisibilityMean?.Count > 1 ? ScratchVisibilityMean[1] : null;

    [Name("Scratch Visibility H")][Index(233)][Format("0.00")]
    [DbParentLink(nameof(ScratchVisibilityMean), 2)]
    public double? ScratchVisibilityH => ScratchVisibilityMean?.Count > 2 ? ScratchVisibilityMean[2] : null;

    [Name("Brightness 10°")][Index(230)][Format("0.00")]
    [DbParentLink(nameof(SparkleBrightnessMean), 6)]
    public double? SparkleBrightness10 => SparkleBrightnessMean?.Count > 6 ? SparkleBrightnessMean[6] : null;

    [Name("Brightness 45°")][Index(231)][Format("0.00")]
    [DbParentLink(nameof(SparkleBrightnessMean), 7)]
    public double? SparkleBrightness45 => SparkleBrightnessMean?.Count > 7 ? SparkleBrightnessMean[7] : null;

    /// <summary>
    /// For a SparkleRgb10 list of [120, 80], Red gives 120, Green gives 80 and Blue gives null.
    /// </summary>
    [Name("Sparkle 10° Red")][Index(120)][Format("0")]
    [DbParentLink(nameof(SparkleRgb10), 0)]
    public double? SparkleRgb10Red => SparkleRgb10?.Count > 0 ? SparkleRgb10[0] : null;

    [Name("Sparkle 10° Green")][Index(121)][Format("0")]
    [DbParentLink(nameof(SparkleRgb10), 1)]
    public double? SparkleRgb10Green => SparkleRgb10?.Count > 1 ? SparkleRgb10[1] : null;

    [Name("Sparkle 10° Blue")][Index(122)][Format("0")]
    [DbParentLink(nameof(SparkleRgb10), 2)]
    public double? SparkleRgb10Blue => SparkleRgb10?.Count > 2 ? SparkleRgb10[2] : null;
    /// <summary>
    /// Returns null for a null or empty ErrorData list. Otherwise each entry becomes its message,
    /// or "Error" plus its code when the message is blank. Distinct drops repeated lines before
    /// they are joined with newlines. For example, two entries with the same message plus one blank
    /// entry with code 5 produce two lines.
    /// </summary>
    public string ErrorSummary => ErrorData?.Count > 0
        ? string.Join(Environment.NewLine, ErrorData.Select(e => string.IsNullOrWhiteSpace(e.ErrorMessage) ? $"Error {e.ErrorCode}" : e.ErrorMessage).Distinct())
        : null;

    /// <summary>
    /// A null ModuleId is replaced by the Guid.Empty string, which parses, so the service is called
    /// with Guid.Empty. An id that does not parse gives null without calling the service. The
    /// lookup runs again on every read.
    /// </summary>
    [Ignore]
    public AesthetixModule Module => Guid.TryParse(ModuleId ?? Guid.Empty.ToString(), out var moduleGuid) ? _moduleService.GetModuleById(moduleGuid) : null;

    /// <summary>
    /// N2 formats with two decimals and the current culture's separators, so a 12.5 by 8 crop gives
    /// "12.50 x 8.00". A null crop returns null, which lets CreateRecalculationShell fall back to
    /// the existing MapSize.
    /// </summary>
    public static string FormatMapSize(CenterPointRectangleRoi crop)
        => crop != null ? $"{crop.Width:N2} x {crop.Height:N2}" : null;

    /// <summary>
    /// Creates a copy of the instrument/header values with the MAP size of the current crop
    /// (or the old MAP size if there is none), but without any re-evaluated result values.
    /// A recalculation is a new analysis.
    /// </summary>
    public AesthetixCompositeResult CreateRecalculationShell(CenterPointRectangleRoi currentCrop)
        => new()
        {
            SourceId = SourceId,
            ModuleId = ModuleId,
            Sample = Sample,
            Batch = Batch,
            UserComments = UserComments,
            MeasurementIndex = MeasurementIndex,
            InstrumentSn = InstrumentSn,
            DateCreated = DateCreated,
            PersistenceStatus = PersistenceStatus,
            MapSize = FormatMapSize(currentCrop) ?? MapSize,
            SurfaceImage = SurfaceImage,
            SurfaceRgbMean = SurfaceRgbMean,
            SampleImage = SampleImage
        };

}
