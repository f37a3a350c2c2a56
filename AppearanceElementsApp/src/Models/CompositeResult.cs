/*
 * Holds the results of one region's appearance measurement as an observable model, with
 * identifying text, images, scalar values, per-channel lists, point sets, plot data and view
 * state. The CommunityToolkit source generator turns each [ObservableProperty] field into a public
 * property that raises change notifications, and each [property: ...] attribute is copied onto
 * that generated property. CsvHelper reads Name, Index, Format and Ignore to lay out CSV columns,
 * Newtonsoft.Json reads JsonProperty, JsonIgnore and JsonConverter to map snake_case JSON keys,
 * and DbInfo supplies a code, variable name, table flag and tablePath for storage. Read-only
 * properties near the end pick single entries out of the list fields, and NotifyPropertyChangedFor
 * on each list field makes a newly assigned list refresh them.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Business;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Converters.JsonConverters;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Models.Aesthetix;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using Image = System.Drawing.Image;
using _3DPlotData = AppearanceElementsApp.Backend.Data_Management.Graphing._3DPlotData;
using Point = System.Windows.Point;
using Vector3 = System.Windows.Media.Media3D.Vector3D;

namespace AppearanceElementsApp.Models;

/// <summary>
/// This is the model for the results of the texture calculations for a single region
/// </summary>
public partial class CompositeResult : ObservableObject
{
    /// <summary>
    /// The five text fields from here through _userComments form the identifying header. Index 0 to
    /// 4 places them as the leading CSV columns, and they carry isMainTable: true while the
    /// measurement values below carry false. The constructor always assigns _sourceId, so a newly
    /// built result has one before anything else runs.
    /// </summary>
    [ObservableProperty]
    [property: Name("SourceId")]
    [property: Index(0)]
    [property: DbInfo(dbStringCode:"MStr0005", dbVarName: "SourceIdentifier",isMainTable: true, tablePath: new []{"generalInfo"})]
    private string _sourceId;
    
    
    [ObservableProperty]
    [property: Name("Sample")]
    [property: Index(1)]
    [property: DbInfo(dbStringCode:"MStr0002", dbVarName: "Name",isMainTable: true,tablePath:new []{"generalInfo"})]
    private string _sample;
    [ObservableProperty]
    [property: Name("Batch")]
    [property: Index(2)]
    [property: DbInfo(dbStringCode:"MStr0001", dbVarName: "Batch",isMainTable: true,tablePath:new []{"generalInfo"})]
    private string _batch;
    /// <summary>
    /// ModuleId is kept as plain text. The Module property at the end parses it as a Guid on every
    /// read, so a value that does not parse leaves Module null and never raises an error.
    /// </summary>
    [ObservableProperty] [property: Name("ModuleId")] [property: Index(3)] 
    [property: DbInfo(dbStringCode:"MStr0006", dbVarName: "ModuleIdentifier",isMainTable: true,tablePath:new []{"generalInfo"})]
    private string _moduleId;
    [ObservableProperty]
    [property: Name("Comments")]
    [property: Index(4)]
    [property: DbInfo(dbStringCode:"MStr0003", dbVarName: "Comments",isMainTable: true,tablePath:new []{"generalInfo"})]
    private string _userComments;
    
    /// <summary>
    /// Ignore on the generated property keeps the measurement index out of CSV output. It still
    /// carries isMainTable: true like the header fields above.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: DbInfo(dbStringCode:"MInt0001", dbVarName:"Index",isMainTable: true,tablePath:new[]{"generalInfo"})]
    private int _measurementIndex;
    
    /// <summary>
    /// Image fields from here through _ledSparkleOverlays carry both Ignore and JsonIgnore, so
    /// neither CSV nor JSON touches them. Only their DbInfo entries describe them, with tablePath
    /// grouping each one under its measurement, such as crossCut, scratch or sparkle.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0005", dbVarName:"crossCutImage",isMainTable: false, tablePath:new []{"crossCut"})]
    private ImageSource _crossCutImage;

    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0006", dbVarName:"crossCutFullOverlay",isMainTable: false,tablePath:new []{"crossCut"})]
    private ImageSource _crossCutFullOverlay;
    
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0007", dbVarName:"crossCutFoundOverlay",isMainTable: false,tablePath:new []{"crossCut"})]
    private ImageSource _crossCutFoundOverlay;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0001", dbVarName:"sampleImage",isMainTable: false,tablePath:new []{"generalInfo"})]
    private ImageSource _sampleImage;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0014", dbVarName:"spotImage",isMainTable: false,tablePath:new []{"generalInfo"})]
    private ImageSource _spotImage;
    /// <summary>
    /// Unlike its neighbours, the surface image is typed as BitmapSource rather than any
    /// ImageSource, so callers can read its pixel size and pixel data directly.
    /// </summary>
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0008", dbVarName:"surfaceImage",isMainTable: false,tablePath:new []{"generalInfo"})]
    private BitmapSource _surfaceImage;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0013", dbVarName:"wavinessImage",isMainTable: false, tablePath:new []{"waviness"})]
    private ImageSource _wavinessImage;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0003", dbVarName:"scratchImage",isMainTable: false,tablePath:new []{"scratch"})]
    private ImageSource _scratchImage;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0002", dbVarName:"scratchOverlay",isMainTable: false,tablePath:new []{"scratch"})]
    private ImageSource _scratchOverlay;

    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0010", dbVarName:"scratchHorizontalOverlay",isMainTable: false,tablePath:new []{"scratch"})]
    private ImageSource _scratchHorizontalOverlay;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0004", dbVarName:"scratchVerticalOverlay",isMainTable: false,tablePath:new []{"scratch"})]
    private ImageSource _scratchVerticalOverlay;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0009", dbVarName:"sparkleAlbedoImage",isMainTable: false,tablePath:new []{"sparkle"})]
    private ImageSource _sparkleAlbedoImage;
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"Img0012", dbVarName:"cellOverlay",isMainTable: false,tablePath:new []{"texture"})]
    private ImageSource _cellOverlay;
    /// <summary>
    /// The constructor fills this list with seven null slots, so code can assign an image to a slot
    /// by index without growing the list. The nullable type still allows the whole list to be
    /// replaced or cleared.
    /// </summary>
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"ImgL0001", dbVarName:"ledSparkleImages",isMainTable: false, tablePath:new []{"sparkle"})]
    private List<ImageSource>? _ledSparkleImages;
    /// <summary>
    /// Like _ledSparkleImages, this starts as seven null slots, so an overlay and an image can
    /// share the same slot index.
    /// </summary>
    [ObservableProperty] 
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode:"ImgL0002", dbVarName:"ledSparkleOverlays",isMainTable: false, tablePath:new []{"sparkle"})]
    private List<ImageSource>? _ledSparkleOverlays;
    
    
    /// <summary>
    /// The instrument serial goes out under the CSV header SN at index 10, after the header columns
    /// 0 to 4.
    /// </summary>
    [ObservableProperty] 
    [property: Name("SN")]
    [property: Index(10)]
    [property: DbInfo(dbStringCode:"Str0001", dbVarName:"instrumentSn",isMainTable: false, tablePath:new []{"generalInfo"})]
    private string _instrumentSn;
    
    /// <summary>
    /// Both class strings are filled from the JSON keys named in JsonProperty. Neither field has an
    /// Index attribute.
    /// </summary>
    [ObservableProperty]
    [property: Name("ASTM Class")] 
    [property: JsonProperty("cross_cut_class_astm")]
    [property: DbInfo(dbStringCode:"Str0002", dbVarName:"crossCutClassAstm", tablePath:new []{"crossCut"})]
    private string _crossCutClassAstm;
    [ObservableProperty]
    [property: Name("ISO Class")] 
    [property: JsonProperty("cross_cut_class_iso")]
    [property: DbInfo(dbStringCode:"Str0003", dbVarName:"crossCutClassIso",isMainTable: false, tablePath:new []{"crossCut"})]
    private string _crossCutClassIso;
    
    /// <summary>
    /// The constructor sets this to the local clock time. Without that, a non-nullable DateTime
    /// would hold DateTime.MinValue.
    /// </summary>
    [ObservableProperty] 
    [property: Name("Date")] 
    [property: Index(20)]
    [property: DbInfo(dbStringCode:"DT0001", dbVarName: "dateCreated",isMainTable: false,tablePath:new []{"generalInfo"})]
    private DateTime _dateCreated;
    
    /// <summary>
    /// The enum is nullable, so a JSON document without scratch_sensitivity leaves it null instead
    /// of defaulting to the enum's first member.
    /// </summary>
    [ObservableProperty]
    [property: Name("Sensitivity")] 
    [property: JsonProperty("scratch_sensitivity")]
    [property: DbInfo(dbStringCode:"Enu0001", dbVarName: "scratchSensitivity",isMainTable: false,tablePath:new []{"scratch"})]
    private ScratchSensitivityLevels? _scratchSensitivity;
    /// <summary>
    /// Format("0") writes the cell count with no decimals, and a null value exports as an empty CSV
    /// field.
    /// </summary>
    [ObservableProperty]
    [property: Name("Cn")]
    [property: Format("0")] 
    [property: JsonProperty("cell_number")]
    [property: DbInfo(dbStringCode:"Int0001", dbVarName: "cellNumber",isMainTable: false,tablePath:new []{"texture"})]
    private int? _cellNumber;
    [ObservableProperty]
    [property: Name("Spot Mask Radius [px]")]
    [property: Format("0")] 
    [property: JsonProperty("spot_radius")]
    [property: DbInfo(dbStringCode: "Int0002", dbVarName: "spotMaskRadius",isMainTable: false, tablePath: new[]{"scratch"})]
    private int? _spotRadius;
    /// <summary>
    /// Ignore keeps the whole list out of CSV. Its entries at positions 6 and 7 reach the CSV
    /// through SparkleDensity10 and SparkleDensity45, and the notify attribute refreshes both.
    /// Notification fires only when a different list is assigned through the generated setter;
    /// adding to or editing the current list in place raises nothing.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleDensity10), nameof(SparkleDensity45))]
    [property: JsonProperty("sparkle_density")]
    [property: DbInfo(dbStringCode: "IntL0001", dbVarName: "sparkleDensity",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<int>? _sparkleDensity;

    /// <summary>
    /// The nullable doubles from here through _waviness use Format("0.00"), so CsvHelper writes two
    /// decimals; for example, 87.456 becomes 87.46. A key missing from the JSON leaves the value
    /// null, which exports as an empty field.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Undamaged [%]")]
    [property: JsonProperty("cross_cut_percent")]
    [property: DbInfo(dbStringCode: "Dbl0017", dbVarName: "crossCutPercent",isMainTable: false, tablePath: new[]{"crossCut"})]
    private double? _crossCutPercent;
    /// <summary>
    /// Gloss and visual gloss share tablePath gloss with the gloss ROI points and 3D plot data
    /// further down.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("60 [GU]")]
    [property: JsonProperty("gloss")]
    [property: DbInfo(dbStringCode: "Dbl0006", dbVarName: "glossValue",isMainTable: false, tablePath: new[]{"gloss"})]
    private double? _glossValue;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("60V [P-GU]")]
    [property: JsonProperty("visual_gloss")]
    [property: DbInfo(dbStringCode: "Dbl0007", dbVarName: "visualGlossValue",isMainTable: false, tablePath: new[]{"gloss"})]
    private double? _visualGlossValue;
    
    /// <summary>
    /// The values from here through _rSpec share tablePath haze. This includes _mcDoi, whose CSV
    /// header is DOI, so grouping follows tablePath rather than the header text.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("MC H [HU]")]
    [property: JsonProperty("contrast_haze")]
    [property: DbInfo(dbStringCode: "Dbl0012", dbVarName: "contrastHazeValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _contrastHazeValue;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Haze C [HU]")]
    [property: JsonProperty("haze_c")]
    [property: DbInfo(dbStringCode: "Dbl0011", dbVarName: "hazeCValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _hazeCValue;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("LogH C [logHU]")]
    [property: JsonProperty("loghaze_c")]
    [property: DbInfo(dbStringCode: "Dbl0010", dbVarName: "logHazeCValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _logHazeCValue;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("LogH [logHU]")]
    [property: JsonProperty("loghaze")]
    [property: DbInfo(dbStringCode: "Dbl0009", dbVarName: "logHazeValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _logHazeValue;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("DOI [%]")]
    [property: JsonProperty("mc_doi")]
    [property: DbInfo(dbStringCode: "Dbl0013", dbVarName: "mcDoi",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _mcDoi;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("VC [%]")]
    [property: JsonProperty("visual_contrast")]
    [property: DbInfo(dbStringCode: "Dbl0014", dbVarName: "visualContrastValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _visualContrastValue;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("VisH-In [VHU]")]
    [property: JsonProperty("visual_haze_indoors")]
    [property: DbInfo(dbStringCode: "Dbl0015", dbVarName: "visualHazeIndoorsValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _visualHazeIndoorsValue;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("VisH-Out [VHU]")]
    [property: JsonProperty("visual_haze_outside")]
    [property: DbInfo(dbStringCode: "Dbl0016", dbVarName: "visualHazeOutsideValue",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _visualHazeOutsideValue;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("RSpec")]
    [property: JsonProperty("rspec")]
    [property: DbInfo(dbStringCode: "Dbl0040", dbVarName: "rspec",isMainTable: false, tablePath: new[]{"haze"})]
    private double? _rSpec;
    /// <summary>
    /// Scratch selection is a single number under tablePath scratch. It is separate from the
    /// scratch lists below, which feed the derived scratch columns.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("SS [μm]")]
    [property: JsonProperty("scratch_selection")]
    [property: DbInfo(dbStringCode: "Dbl0005", dbVarName: "scratchSelection",isMainTable: false, tablePath: new[]{"scratch"})]
    private double? _scratchSelection;
    
    /// <summary>
    /// Sharpness and _riq are the only fields under tablePath sharpness.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("S [%]")]
    [property: JsonProperty("sharpness")]
    [property: DbInfo(dbStringCode: "Dbl0008", dbVarName: "sharpnessValue",isMainTable: false, tablePath: new[]{"sharpness"})]
    private double? _sharpnessValue;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("RIQ")]
    [property: JsonProperty("RIQ")]
    [property: DbInfo(dbStringCode: "Dbl0041", dbVarName: "riq",isMainTable: false, tablePath: new[]{"sharpness"})]
    private double? _riq;
    
    /// <summary>
    /// Graininess is the only scalar sparkle value. The other sparkle results are lists whose
    /// selected entries become columns through the derived properties.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Graininess")]
    [property: JsonProperty("sparkle_graininess")]
    [property: DbInfo(dbStringCode: "Dbl0018", dbVarName: "sparkleGraininess",isMainTable: false, tablePath: new[]{"sparkle"})]
    private double? _sparkleGraininess;
    /// <summary>
    /// The values from _cellAmplitude through _watershedThreshold use tablePath texture, the same
    /// as _cellNumber, _cellOverlay and _texture3DPlotData.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Ca [P-μm]")]
    [property: JsonProperty("cell_amplitude")]
    [property: DbInfo(dbStringCode: "Dbl0019", dbVarName: "cellAmplitude",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _cellAmplitude;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Cs [mm2]")]
    [property: JsonProperty("cell_size")]
    [property: DbInfo(dbStringCode: "Dbl0021", dbVarName: "cellSize",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _cellSize;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("CsMax [mm2]")]
    [property: JsonProperty("cell_max")]
    [property: DbInfo(dbStringCode: "Dbl0022", dbVarName: "cellMax",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _cellMax;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("CsMin [mm2]")]
    [property: JsonProperty("cell_min")]
    [property: DbInfo(dbStringCode: "Dbl0023", dbVarName: "cellMin",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _cellMin;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("CsDev [mm2]")]
    [property: JsonProperty("cell_std")]
    [property: DbInfo(dbStringCode: "Dbl0024", dbVarName: "cellStdDev",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _cellStd;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Hs [mm²]")]
    [property: JsonProperty("hill_size")]
    [property: DbInfo(dbStringCode: "Dbl0025", dbVarName: "hillSize",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _hillSize;
    /// <summary>
    /// Fill factor is read from and written to JSON through PercentFromDoubleJsonConverter instead
    /// of Newtonsoft's default number handling. The CSV side still formats the stored double with
    /// two decimals.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("F [%]")]
    [property: JsonProperty("fill_factor")]
    [property: JsonConverter(typeof(PercentFromDoubleJsonConverter))]
    [property: DbInfo(dbStringCode: "Dbl0026", dbVarName: "fillFactor",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _fillFactor;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("R")]
    [property: JsonProperty("interior_r")]
    [property: DbInfo(dbStringCode: "Dbl0027", dbVarName: "textureR",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _textureR;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("RC")]
    [property: JsonProperty("interior_rc")]
    [property: DbInfo(dbStringCode: "Dbl0028", dbVarName: "textureRc",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _textureRc;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("RV")]
    [property: JsonProperty("interior_rv")]
    [property: DbInfo(dbStringCode: "Dbl0029", dbVarName: "textureRv",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _textureRv;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("RH")]
    [property: JsonProperty("interior_rh")]
    [property: DbInfo(dbStringCode: "Dbl0030", dbVarName: "textureRh",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _textureRh;
    
    /// <summary>
    /// The CSV header, JSON key and DbInfo variable name all differ here, so each of the three
    /// consumers finds this value under its own name.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Sa Rough [P-µm]")]
    [property: JsonProperty("roughness_std")]
    [property: DbInfo(dbStringCode: "Dbl0031", dbVarName: "roughnessSa",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _roughnessStd;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("WMorph")]
    [property: JsonProperty("watershed_morphology")]
    [property: DbInfo(dbStringCode: "Dbl0032", dbVarName: "watershedMorphology",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _watershedMorphology;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("WS [%]")]
    [property: JsonProperty("watershed_selection_percent")]
    [property: DbInfo(dbStringCode: "Dbl0033", dbVarName: "watershedSelectionPercent",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _watershedSelectionPercent;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("WS Th")]
    [property: JsonProperty("watershed_threshold")]
    [property: DbInfo(dbStringCode: "Dbl0039", dbVarName: "watershedThreshold",isMainTable: false, tablePath: new[]{"texture"})]
    private double? _watershedThreshold;
    /// <summary>
    /// PCI, tension and waviness share tablePath waviness with _wavinessImage.
    /// </summary>
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("PCI")]
    [property: JsonProperty("pci_waviness")]
    [property: DbInfo(dbStringCode: "Dbl0035", dbVarName: "pciWaviness",isMainTable: false, tablePath: new []{"waviness"})]
    private double? _pciWaviness;
    
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Tension")]
    [property: JsonProperty("tension")]
    [property: DbInfo(dbStringCode: "Dbl0036", dbVarName: "tension",isMainTable: false, tablePath: new []{"waviness"})]
    private double? _tension;
    [ObservableProperty]
    [property: Format("0.00")]
    [property: Name("Waviness [WU]")]
    [property: JsonProperty("waviness")]
    [property: DbInfo(dbStringCode: "Dbl0034", dbVarName: "wavinessValue",isMainTable: false, tablePath: new []{"waviness"})]
    private double? _waviness;
    
    /// <summary>
    /// The two CIE values are non-nullable doubles, so a missing JSON key leaves 0.0, which looks
    /// the same as a measured zero. Ignore keeps both out of CSV.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("surface_cie_l")]
    [property: DbInfo(dbStringCode: "Dbl0037", dbVarName: "cieL",isMainTable: false, tablePath: new[]{"surface"})]
    private double _cieL;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("surface_cie_Y")]
    [property: DbInfo(dbStringCode: "Dbl0038", dbVarName: "cieY",isMainTable: false, tablePath: new[]{"surface"})]
    private double _cieY;
    
    /// <summary>
    /// The surface colour list feeds SurfaceRgbMeanRed, SurfaceRgbMeanGreen and SurfaceRgbMeanBlue
    /// from entries 0, 1 and 2. For example, [120.4, 98.1, 77.9] exports as 120, 98 and 78 under
    /// Format("0").
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanRed), nameof(SurfaceRgbMeanGreen), nameof(SurfaceRgbMeanBlue))]
    [property: JsonProperty("surface_colour")]
    [property: DbInfo(dbStringCode: "DblL0003", dbVarName: "surfaceRgbMean",isMainTable: false, tablePath: new []{"color"})]
    private List<double> _surfaceRgbMean;
    /// <summary>
    /// The per-scratch length and visibility lists have no derived columns. They come in through
    /// JSON and are stored through DbInfo only.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("scratch_length")]
    [property: DbInfo(dbStringCode: "DblL0001", dbVarName: "scratchLength",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchLength;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("scratch_vis")]
    [property: DbInfo(dbStringCode: "DblL0002", dbVarName: "scratchVisibility",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchVisibility;
    /// <summary>
    /// Entries 0, 1 and 2 become ScratchMeanLength, ScratchMeanLengthV and ScratchMeanLengthH.
    /// Entry 0 is the combined value, exported without a direction suffix.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(ScratchMeanLength), nameof(ScratchMeanLengthV), nameof(ScratchMeanLengthH))]
    [property: JsonProperty("scratch_mean")]
    [property: DbInfo(dbStringCode: "DblL0008", dbVarName: "scratchLengthMean",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchLengthMean;
    /// <summary>
    /// Entries 0, 1 and 2 feed ScratchAreaVAndH, ScratchAreaV and ScratchAreaH, so a two-entry list
    /// leaves the H column empty.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(ScratchAreaVAndH), nameof(ScratchAreaH), nameof(ScratchAreaV))]
    [property: JsonProperty("scratch_area")]
    [property: DbInfo(dbStringCode: "DblL0010", dbVarName: "scratchArea",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchArea;
    /// <summary>
    /// Counts are stored as doubles. The derived count columns use Format("0"), so a value of 12.0
    /// exports as 12.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(ScratchCountVAndH),nameof(ScratchCountH), nameof(ScratchCountV))]
    [property: JsonProperty("scratch_count")]
    [property: DbInfo(dbStringCode: "DblL0009", dbVarName: "scratchCount",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchCount;
    /// <summary>
    /// Entries 0 to 2 become the combined, V and H visibility columns, in that order.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(ScratchVisibilityVAndH), nameof(ScratchVisibilityH), nameof(ScratchVisibilityV))]
    [property: JsonProperty("scratch_vis_mean")]
    [property: DbInfo(dbStringCode: "DblL0011", dbVarName: "scratchVisibilityMean",isMainTable: false, tablePath: new []{"scratch"})]
    private List<double> _scratchVisibilityMean;
    /// <summary>
    /// Entries 0, 1 and 2 of the 45° RGB list become its Red, Green and Blue columns. The 10° list
    /// below follows the same layout.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleRgb45Red), nameof(SparkleRgb45Green), nameof(SparkleRgb45Blue))]
    [property: JsonProperty("sparkle_rgb_45")]
    [property: DbInfo(dbStringCode: "DblL0005", dbVarName: "sparkleRgb45",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleRgb45;
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleRgb10Red), nameof(SparkleRgb10Green), nameof(SparkleRgb10Blue))]
    [property: JsonProperty("sparkle_rgb_10")]
    [property: DbInfo(dbStringCode: "DblL0014", dbVarName: "sparkleRgb10",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleRgb10;
    /// <summary>
    /// Only entries 6 and 7 are exported, as the 10° and 45° visibility columns. A list with fewer
    /// than 8 entries leaves the 45° column empty, and one with fewer than 7 leaves both empty.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleVisibility10), nameof(SparkleVisibility45))]
    [property: JsonProperty("sparkle_visibility_mean")]
    [property: DbInfo(dbStringCode: "DblL0006", dbVarName: "sparkleVisibilityMean",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleVisibilityMean;
    /// <summary>
    /// Like the visibility means, only entries 6 and 7 reach the CSV, through SparkleArea10 and
    /// SparkleArea45.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleArea10), nameof(SparkleArea45))]
    [property: JsonProperty("sparkle_area_mean")]
    [property: DbInfo(dbStringCode: "DblL0007", dbVarName: "sparkleAreaMean",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleAreaMean;
    /// <summary>
    /// The monochrome list has no derived column, so none of its entries appear in CSV output.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("sparkle_monochrome")]
    [property: DbInfo(dbStringCode: "DblL0012", dbVarName: "sparkleMonochrome",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleMonochrome;
    /// <summary>
    /// Entries 6 and 7 become SparkleBrightness10 and SparkleBrightness45.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [NotifyPropertyChangedFor(nameof(SparkleBrightness10), nameof(SparkleBrightness45))]
    [property: JsonProperty("sparkle_brightness_mean")]
    [property: DbInfo(dbStringCode: "DblL0013", dbVarName: "sparkleBrightnessMean",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<double> _sparkleBrightnessMean;
    /// <summary>
    /// The four sparkle array fields are lists of lists. They are read from JSON under their own
    /// keys, kept out of CSV, and described for storage only by DbInfo.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("sparkle_area_array")]
    [property: DbInfo(dbStringCode: "DblLL0002", dbVarName: "sparkleAreaArray",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<List<double>> _sparkleAreaArray;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("sparkle_brightness_array")]
    [property: DbInfo(dbStringCode: "DblLL0003", dbVarName: "sparkleBrightnessArray",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<List<double>> _sparkleBrightnessArray;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("sparkle_hue_array")]
    [property: DbInfo(dbStringCode: "DblLL0004", dbVarName: "sparkleHueArray",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<List<double>> _sparkleHueArray;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("sparkle_visibility_array")]
    [property: DbInfo(dbStringCode: "DblLL0001", dbVarName: "sparkleVisibilityArray",isMainTable: false, tablePath: new []{"sparkle"})]
    private List<List<double>> _sparkleVisibilityArray;
    /// <summary>
    /// The COM point comes through ConstructPointFromJsonConverter. Because Point is a struct, a
    /// missing key leaves (0, 0) rather than null.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("COM")]
    [property: JsonConverter(typeof(ConstructPointFromJsonConverter))]
    [property: DbInfo(dbStringCode: "P0001", dbVarName: "comPixelCoord",isMainTable: false, tablePath: new []{"gloss"})]
    private Point _comPixelCoord;
    
    /// <summary>
    /// All six ROI point arrays are read through ConstructPointArrayFromDictionaryConverter. Each
    /// one stays null if its key is absent from the JSON.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("gloss_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0001", dbVarName: "glossRoiCoords",isMainTable: false, tablePath: new []{"gloss"})]
    private Point[] _glossRoiCoords;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("haze_bottom_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0003", dbVarName: "hazeBottomRoiCoords",isMainTable: false, tablePath: new []{"haze"})]
    private Point[] _hazeBottomRoiCoords;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("haze_top_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0002", dbVarName: "hazeTopRoiCoords",isMainTable: false, tablePath: new []{"haze"})]
    private Point[] _hazeTopRoiCoords;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_bottom_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0006", dbVarName: "mcHazeBottomRoiCoords",isMainTable: false, tablePath: new []{"haze"})]
    private Point[] _mcHazeBottomRoiCoords;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0005", dbVarName: "mcHazeCenterRoiCoords",isMainTable: false, tablePath: new []{"haze"})]
    private Point[] _mcHazeCenterRoiCoords;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("mc_top_roi")]
    [property: JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    [property: DbInfo(dbStringCode: "PA0004", dbVarName: "mcHazeTopRoiCoords",isMainTable: false, tablePath: new []{"haze"})]
    private Point[] _mcHazeTopRoiCoords;
    
    /// <summary>
    /// The two 3D plot data fields are excluded from both CSV and JSON. Their DbInfo entries place
    /// them under gloss and texture.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode: "Pd3D0002", dbVarName: "gloss3DPlotData",isMainTable: false, tablePath: new []{"gloss"})]
    private _3DPlotData _gloss3DPlotData;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    [property: DbInfo(dbStringCode: "Pd3D0001", dbVarName: "texture3DPlotData",isMainTable: false, tablePath: new []{"texture"})]
    private _3DPlotData _texture3DPlotData;
    /// <summary>
    /// Image names are read from JSON under image_names. Unlike the measured values, this field has
    /// no DbInfo attribute.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonProperty("image_names")]
    private string[] _imageNames;
    
    /// <summary>
    /// The fields from here to _isSparkleOverlaysVisible hold view and workflow state rather than
    /// measured values. They have no DbInfo attribute and are kept out of CSV.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private bool _isSelected;
    /// <summary>
    /// The status starts as Volatile from this initializer, and the constructor assigns the same
    /// value again.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private DataPersistenceStatus _persistenceStatus = DataPersistenceStatus.Volatile;
    [ObservableProperty]
    [property: Ignore]
    private bool _isDetailsOpen;

    [ObservableProperty]
    [property: Ignore]
    private bool _filesLoaded;
    [ObservableProperty]
    [property: Ignore]
    private bool _isRecalculationAvailable;
    
    
    /// <summary>
    /// Overlays start visible, both from this initializer and from the constructor.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private bool _isSparkleOverlaysVisible = true;
    
    /// <summary>
    /// SparkleDensity10 and SparkleDensity45 read entries 6 and 7 of the density list. For example,
    /// with eight entries ending in 12 and 15, they return 12 and 15. With seven entries, only the
    /// 10° value is non-null. A null list gives null for both, because the lifted comparison null
    /// &gt; 6 is false.
    /// </summary>
    [Name("Density 10°")]
    [Format("0")]
    [Index(200)]
    public int? SparkleDensity10 => SparkleDensity?.Count > 6 ? SparkleDensity[6] : null;
    [Name("Density 45°")]
    [Format("0")]
    [Index(201)]
    public int? SparkleDensity45 => SparkleDensity?.Count > 7 ? SparkleDensity[7] : null;
    
    /// <summary>
    /// The LED histogram and bell-curve fields are lists of GraphCoord arrays, one array per list
    /// entry, while the scratch ones below are single arrays. None of these fields has a DbInfo,
    /// JsonProperty or CSV column.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledHueHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledBrightnessHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledVisibilityHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledAreaHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledBrightnessBellCurveData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledHueBellCurveData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledVisibilityBellCurveData;
    [ObservableProperty]
    [property: Ignore]
    private List<GraphCoord[]>? _ledAreaBellCurveData;
    [ObservableProperty]
    [property: Ignore]
    private GraphCoord[]? _scratchLengthHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private GraphCoord[]? _scratchLengthBellCurveData;
    [ObservableProperty]
    [property: Ignore]
    private GraphCoord[]? _scratchVisibilityHistogramData;
    [ObservableProperty]
    [property: Ignore]
    private GraphCoord[]? _scratchVisibilityBellCurveData;
    /// <summary>
    /// The two rendered 3D plot images are excluded from CSV and carry no DbInfo, unlike the
    /// _3DPlotData fields they sit beside.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private ImageSource? _cellPlotImageData3D;
    [ObservableProperty]
    [property: Ignore]
    private ImageSource? _glossPlotImageData3D;
    
    /// <summary>
    /// _hdrImage has no JsonIgnore, while the original and normalised copies below do.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    private ImageSource? _hdrImage;
    
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private ImageSource? _hdrImageOriginal;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private ImageSource? _hdrImageNormalised;
    /// <summary>
    /// The original shape image is a BitmapSource, so its pixels can be read. The normalised
    /// version only needs to be an ImageSource.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private BitmapSource _shapeImageOriginal;
    [ObservableProperty]
    [property: Ignore]
    [property: JsonIgnore]
    private ImageSource _shapeImageNormalized;
    /// <summary>
    /// The constructor writes most of its state straight to the backing fields, so no change
    /// notifications fire for those fields. Only DateCreated is assigned through its generated
    /// property.
    /// </summary>
    public CompositeResult()
    {
        var sourceId = Guid.NewGuid();
        // A Guid formats as 36 characters with four hyphens, so removing them leaves 32
        // hexadecimal digits as the source id.
        _sourceId = sourceId.ToString().Replace("-", "");
        // Seven null entries give the LED image and overlay lists fixed slots 0 to 6 that can be
        // assigned by index right away.
        _ledSparkleImages = [null, null, null, null, null, null, null];
        _ledSparkleOverlays = [null, null, null, null, null, null, null];
        _persistenceStatus = DataPersistenceStatus.Volatile;
        _isSparkleOverlaysVisible = true;
        // DateTimeOffset.Now.DateTime gives the local clock time with DateTimeKind.Unspecified, so
        // no time zone travels with the stored date.
        DateCreated = DateTimeOffset.Now.DateTime;
    }

    
    /// <summary>
    /// Each surface channel column returns null when the list is null or too short. For example, a
    /// two-entry list gives Red and Green but leaves Blue empty.
    /// </summary>
    [Name("Surface Red")]
    [Format("0")]
    [Index(100)]
    public double? SurfaceRgbMeanRed => SurfaceRgbMean?.Count > 0 ? SurfaceRgbMean[0] : null;
    [Name("Surface Green")]
    [Format("0")]
    [Index(101)]
    public double? SurfaceRgbMeanGreen => SurfaceRgbMean?.Count > 1 ? SurfaceRgbMean[1] : null;
    [Name("Surface Blue")]
    [Format("0")]
    [Index(102)]
    public double? SurfaceRgbMeanBlue => SurfaceRgbMean?.Count > 2 ? SurfaceRgbMean[2] : null;
    
    /// <summary>
    /// The three mean-length columns read entries 0, 1 and 2 of ScratchLengthMean, which are the
    /// combined, V and H values.
    /// </summary>
    [Format("0.00")]
    [Name("Scratch Length [µm]")]
    [Index(200)]
    public double? ScratchMeanLength => ScratchLengthMean?.Count > 0 ? ScratchLengthMean[0] : null;
    [Format("0.00")]
    [Name("Scratch Length V [µm]")]
    [Index(201)]
    public double? ScratchMeanLengthV => ScratchLengthMean?.Count > 1 ? ScratchLengthMean[1] : null;

    [Format("0.00")]
    [Name("Scratch Length H [µm]")]
    [Index(202)]
    public double? ScratchMeanLengthH => ScratchLengthMean?.Count > 2 ? ScratchLengthMean[2] : null;
    
    /// <summary>
    /// The area columns follow the same order as the lengths: entry 0 is combined, then V, then H.
    /// </summary>
    [Format("0.00")]
    [Name("Scratch Area [µm²]")]
    [Index(211)]
    public double? ScratchAreaVAndH => ScratchArea?.Count > 0 ? ScratchArea[0] : null;
    [Format("0.00")]
    [Name("Scratch Area V [µm²]")]
    [Index(212)]
    public double? ScratchAreaV => ScratchArea?.Count > 1 ? ScratchArea[1] : null;
    [Format("0.00")]
    [Name("Scratch Area H [µm²]")]
    [Index(213)]
    public double? ScratchAreaH => ScratchArea?.Count > 2 ? ScratchArea[2] : null;
    
    /// <summary>
    /// Count columns read entries 0 to 2 of ScratchCount and print them without decimals.
    /// </summary>
    [Format("0")]
    [Name("Scratch Count")]
    [Index(221)]
    public double? ScratchCountVAndH => ScratchCount?.Count > 0 ? ScratchCount[0] : null;
    [Format("0")]
    [Name("Scratch Count V")]
    [Index(222)]
    public double? ScratchCountV => ScratchCount?.Count > 1 ? ScratchCount[1] : null;
    
    [Format("0")]
    [Name("Scratch Count H")]
    [Index(223)]
    public double? ScratchCountH => ScratchCount?.Count > 2 ? ScratchCount[2] : null;
    
    /// <summary>
    /// The visibility columns keep the combined, V and H order, with two decimals.
    /// </summary>
    [Format("0.00")]
    [Name("Scratch Visibility")]
    [Index(231)]
    public double? ScratchVisibilityVAndH => ScratchVisibilityMean?.Count > 0 ? ScratchVisibilityMean[0] : null;
    [Format("0.00")]
    [Name("Scratch Visibility V")]
    [Index(232)]
    public double? ScratchVisibilityV => ScratchVisibilityMean?.Count > 1 ? ScratchVisibilityMean[1] : null;
    [Format("0.00")]
    [Name("Scratch Visibility H")]
    [Index(233)]
    public double? ScratchVisibilityH => ScratchVisibilityMean?.Count > 2 ? ScratchVisibilityMean[2] : null;
    
    /// <summary>
    /// The 45° sparkle colour columns read entries 0 to 2 of SparkleRgb45 and round each to a whole
    /// number.
    /// </summary>
    [Format("0")]
    [Name("Sparkle 45° Red")]
    [Index(110)]
    public double? SparkleRgb45Red => SparkleRgb45?.Count > 0 ? SparkleRgb45[0] : null;
    [Format("0")]
    [Name("Sparkle 45° Green")]
    [Index(111)]
    public double? SparkleRgb45Green => SparkleRgb45?.Count > 1 ? SparkleRgb45[1] : null;
    [Format("0")]
    [Name("Sparkle 45° Blue")]
    [Index(112)]
    public double? SparkleRgb45Blue => SparkleRgb45?.Count > 2 ? SparkleRgb45[2] : null;
    
    /// <summary>
    /// The 10° colour columns mirror the 45° ones but read SparkleRgb10, and they sit at indexes
    /// 120 to 122.
    /// </summary>
    [Format("0")]
    [Name("Sparkle 10° Red")]
    [Index(120)]
    public double? SparkleRgb10Red => SparkleRgb10?.Count > 0 ? SparkleRgb10[0] : null;
    [Format("0")]
    [Name("Sparkle 10° Green")]
    [Index(121)]
    public double? SparkleRgb10Green => SparkleRgb10?.Count > 1 ? SparkleRgb10[1] : null;
    [Format("0")]
    [Name("Sparkle 10° Blue")]
    [Index(122)]
    public double? SparkleRgb10Blue => SparkleRgb10?.Count > 2 ? SparkleRgb10[2] : null;
    
    /// <summary>
    /// The visibility columns take entries 6 and 7 of SparkleVisibilityMean, so entries 0 to 5
    /// never reach the CSV.
    /// </summary>
    [Format("0.00")]
    [Name("Visibility 10°")]
    [Index(210)]
    public double? SparkleVisibility10 => SparkleVisibilityMean?.Count > 6 ? SparkleVisibilityMean[6] : null;

    [Format("0.00")]
    [Name("Visibility 45°")]
    [Index(211)]

    public double? SparkleVisibility45 => SparkleVisibilityMean?.Count > 7 ? SparkleVisibilityMean[7] : null;
    
    /// <summary>
    /// The area columns take entries 6 and 7 of SparkleAreaMean, the same positions used for
    /// density and visibility.
    /// </summary>
    [Format("0.00")]
    [Name("Area 10°")]
    [Index(220)]
    public double? SparkleArea10 => SparkleAreaMean?.Count > 6 ? SparkleAreaMean[6] : null;

    [Format("0.00")]
    [Name("Area 45°")]
    [Index(221)]
    public double? SparkleArea45 => SparkleAreaMean?.Count > 7 ? SparkleAreaMean[7] : null;

    /// <summary>
    /// The brightness columns take entries 6 and 7 of SparkleBrightnessMean and print two decimals.
    /// </summary>
    [Format("0.00")]
    [Name("Brightness 10°")]
    [Index(230)]
    public double? SparkleBrightness10 => SparkleBrightnessMean?.Count > 6 ? SparkleBrightnessMean[6] : null;

    [Format("0.00")]
    [Name("Brightness 45°")]
    [Index(231)]
    public double? SparkleBrightness45 => SparkleBrightnessMean?.Count > 7 ? SparkleBrightnessMean[7] : null;
    
    /// <summary>
    /// The module is looked up again from ModuleId on every read and is never cached. When ModuleId
    /// is null, empty or not a Guid, Module returns null without calling ModuleFactory. Ignore
    /// keeps it out of CSV.
    /// </summary>
    [Ignore]
    public Module Module => Guid.TryParse(ModuleId, out var moduleGuid) ? ModuleFactory.GetModuleById(moduleGuid) : null;
}
