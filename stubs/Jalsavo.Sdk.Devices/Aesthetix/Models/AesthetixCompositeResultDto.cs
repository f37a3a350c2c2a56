// Stand-in for Jalsavo.Sdk.Devices.Aesthetix.Models.AesthetixCompositeResultDto of the maker's device SDK: an Aesthetix
// result as the SDK hands it out. The DbInfo attributes say where each value is kept in a stored measurement (the ids
// and names of the app's own CompositeResult); the app's CSV/PDF column builders and metric lists read them by reflection.
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Business.Models;
using Jalsavo.Sdk.Devices.Models.Base;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>An Aesthetix result (gloss, haze, sharpness, scratch, sparkle, texture, waviness, colour, cross cut, bloom,
/// drill, micro peaks).</summary>
public sealed class AesthetixCompositeResultDto : CompositeResultDtoBase
{
    #region General info

    /// <summary>The sample's name.</summary>
    [DbInfo("MStr0002", "Name", true, "generalInfo")]
    public string? Sample { get; set; }

    /// <summary>The user's comments.</summary>
    [DbInfo("MStr0003", "Comments", true, "generalInfo")]
    public string? UserComments { get; set; }

    /// <summary>The picture of the sample.</summary>
    [DbInfo("Img0001", "sampleImage", false, "generalInfo")]
    public byte[]? SampleImage { get; set; }

    /// <summary>The picture of the measuring spot.</summary>
    [DbInfo("Img0014", "spotImage", false, "generalInfo")]
    public byte[]? SpotImage { get; set; }

    /// <summary>The picture of the surface.</summary>
    [DbInfo("Img0008", "surfaceImage", false, "generalInfo")]
    public byte[]? SurfaceImage { get; set; }

    /// <summary>The names of the images the kernel delivered.</summary>
    [DbInfo("StrL0001", "imageNames", false, "generalInfo")]
    public string[]? ImageNames { get; set; }

    /// <summary>The errors the kernel reported per metric.</summary>
    [DbInfo("Err0001", "errorData", false, "generalInfo")]
    public List<AesthetixErrorDto>? ErrorData { get; set; }

    /// <summary>The size of the measured map.</summary>
    [DbInfo("Str0004", "mapSize", false, "generalInfo")]
    public string? MapSize { get; set; }

    #endregion

    #region Gloss

    /// <summary>Gloss [GU].</summary>
    [DbInfo("Dbl0006", "glossValue", false, "gloss")]
    public double? GlossValue { get; set; }

    /// <summary>Visual gloss.</summary>
    [DbInfo("Dbl0007", "visualGlossValue", false, "gloss")]
    public double? VisualGlossValue { get; set; }

    /// <summary>The centre of mass of the reflection [px].</summary>
    [DbInfo("P0001", "comPixelCoord", false, "gloss")]
    public AesthetixPointDto? ComPixelCoord { get; set; }

    /// <summary>The corners of the gloss region [px].</summary>
    [DbInfo("PA0001", "glossRoiCoords", false, "gloss")]
    public List<AesthetixPointDto>? GlossRoiCoords { get; set; }

    /// <summary>The gloss map.</summary>
    [DbInfo("Pd3D0002", "gloss3DPlotData", false, "gloss")]
    public _3DPlotData? Gloss3DPlotData { get; set; }

    #endregion

    #region Haze

    /// <summary>Log haze [HU].</summary>
    [DbInfo("Dbl0009", "logHazeValue", false, "haze")]
    public double? LogHazeValue { get; set; }

    /// <summary>Log haze C [HU].</summary>
    [DbInfo("Dbl0010", "logHazeCValue", false, "haze")]
    public double? LogHazeCValue { get; set; }

    /// <summary>Haze C [HU].</summary>
    [DbInfo("Dbl0011", "hazeCValue", false, "haze")]
    public double? HazeCValue { get; set; }

    /// <summary>Contrast haze (MC H) [HU].</summary>
    [DbInfo("Dbl0012", "contrastHazeValue", false, "haze")]
    public double? ContrastHazeValue { get; set; }

    /// <summary>Distinctness of image [%].</summary>
    [DbInfo("Dbl0013", "mcDoi", false, "haze")]
    public double? McDoi { get; set; }

    /// <summary>Visual contrast [%].</summary>
    [DbInfo("Dbl0014", "visualContrastValue", false, "haze")]
    public double? VisualContrastValue { get; set; }

    /// <summary>Visual haze indoors [VHU].</summary>
    [DbInfo("Dbl0015", "visualHazeIndoorsValue", false, "haze")]
    public double? VisualHazeIndoorsValue { get; set; }

    /// <summary>Visual haze outside [VHU].</summary>
    [DbInfo("Dbl0016", "visualHazeOutsideValue", false, "haze")]
    public double? VisualHazeOutsideValue { get; set; }

    /// <summary>Specular reflectance.</summary>
    [DbInfo("Dbl0040", "rspec", false, "haze")]
    public double? RSpec { get; set; }

    /// <summary>The corners of the upper haze region [px].</summary>
    [DbInfo("PA0002", "hazeTopRoiCoords", false, "haze")]
    public List<AesthetixPointDto>? HazeTopRoiCoords { get; set; }

    /// <summary>The corners of the lower haze region [px].</summary>
    [DbInfo("PA0003", "hazeBottomRoiCoords", false, "haze")]
    public List<AesthetixPointDto>? HazeBottomRoiCoords { get; set; }

    /// <summary>The corners of the upper contrast-haze region [px].</summary>
    [DbInfo("PA0004", "mcHazeTopRoiCoords", false, "haze")]
    public List<AesthetixPointDto>? McHazeTopRoiCoords { get; set; }

    /// <summary>The corners of the centre contrast-haze region [px].</summary>
    [DbInfo("PA0005", "mcHazeCenterRoiCoords", false, "haze")]
    public List<AesthetixPointDto>? McHazeCenterRoiCoords { get; set; }

    /// <summary>The corners of the lower contrast-haze region [px].</summary>
    [DbInfo("PA0006", "mcHazeBottomRoiCoords", false, "haze")]
    public List<AesthetixPointDto>? McHazeBottomRoiCoords { get; set; }

    #endregion

    #region Sharpness

    /// <summary>Sharpness.</summary>
    [DbInfo("Dbl0008", "sharpnessValue", false, "sharpness")]
    public double? SharpnessValue { get; set; }

    /// <summary>Reflected image quality.</summary>
    [DbInfo("Dbl0041", "riq", false, "sharpness")]
    public double? Riq { get; set; }

    #endregion

    #region Scratch

    /// <summary>The scratch picture.</summary>
    [DbInfo("Img0003", "scratchImage", false, "scratch")]
    public byte[]? ScratchImage { get; set; }

    /// <summary>The scratches found (grey mask).</summary>
    [DbInfo("Img0002", "scratchOverlay", false, "scratch")]
    public byte[]? ScratchOverlay { get; set; }

    /// <summary>The horizontal scratches found (grey mask).</summary>
    [DbInfo("Img0010", "scratchHorizontalOverlay", false, "scratch")]
    public byte[]? ScratchHorizontalOverlay { get; set; }

    /// <summary>The vertical scratches found (grey mask).</summary>
    [DbInfo("Img0004", "scratchVerticalOverlay", false, "scratch")]
    public byte[]? ScratchVerticalOverlay { get; set; }

    /// <summary>The scratch detection sensitivity.</summary>
    [DbInfo("Enu0001", "scratchSensitivity", false, "scratch")]
    public AesthetixScratchSensitivity? ScratchSensitivity { get; set; }

    /// <summary>The radius of the spot mask [px].</summary>
    [DbInfo("Int0002", "spotMaskRadius", false, "scratch")]
    public int? SpotRadius { get; set; }

    /// <summary>The scratch selection threshold.</summary>
    [DbInfo("Dbl0005", "scratchSelection", false, "scratch")]
    public double? ScratchSelection { get; set; }

    /// <summary>Scratch lengths.</summary>
    [DbInfo("DblL0001", "scratchLength", false, "scratch")]
    public List<double>? ScratchLength { get; set; }

    /// <summary>Scratch visibilities.</summary>
    [DbInfo("DblL0002", "scratchVisibility", false, "scratch")]
    public List<double>? ScratchVisibility { get; set; }

    /// <summary>Mean scratch lengths.</summary>
    [DbInfo("DblL0008", "scratchLengthMean", false, "scratch")]
    public List<double>? ScratchLengthMean { get; set; }

    /// <summary>Scratch counts.</summary>
    [DbInfo("DblL0009", "scratchCount", false, "scratch")]
    public List<double>? ScratchCount { get; set; }

    /// <summary>Scratch areas.</summary>
    [DbInfo("DblL0010", "scratchArea", false, "scratch")]
    public List<double>? ScratchArea { get; set; }

    /// <summary>Mean scratch visibilities.</summary>
    [DbInfo("DblL0011", "scratchVisibilityMean", false, "scratch")]
    public List<double>? ScratchVisibilityMean { get; set; }

    #endregion

    #region Sparkle

    /// <summary>The sparkle albedo picture.</summary>
    [DbInfo("Img0009", "sparkleAlbedoImage", false, "sparkle")]
    public byte[]? SparkleAlbedoImage { get; set; }

    /// <summary>The sparkle pictures per LED.</summary>
    [DbInfo("ImgL0001", "ledSparkleImages", false, "sparkle")]
    public List<byte[]>? LedSparkleImages { get; set; }

    /// <summary>The sparkles found per LED (grey masks).</summary>
    [DbInfo("ImgL0002", "ledSparkleOverlays", false, "sparkle")]
    public List<byte[]>? LedSparkleOverlays { get; set; }

    /// <summary>The shade pictures per LED.</summary>
    [DbInfo("ImgL0003", "ledShadeImages", false, "sparkle")]
    public List<byte[]>? LedShadeImages { get; set; }

    /// <summary>Sparkle densities per LED.</summary>
    [DbInfo("IntL0001", "sparkleDensity", false, "sparkle")]
    public List<int>? SparkleDensity { get; set; }

    /// <summary>Graininess.</summary>
    [DbInfo("Dbl0018", "sparkleGraininess", false, "sparkle")]
    public double? SparkleGraininess { get; set; }

    /// <summary>Mean sparkle colour at 10° (R, G, B).</summary>
    [DbInfo("DblL0014", "sparkleRgb10", false, "sparkle")]
    public List<double>? SparkleRgb10 { get; set; }

    /// <summary>Mean sparkle colour at 45° (R, G, B).</summary>
    [DbInfo("DblL0005", "sparkleRgb45", false, "sparkle")]
    public List<double>? SparkleRgb45 { get; set; }

    /// <summary>Mean sparkle visibilities per LED.</summary>
    [DbInfo("DblL0006", "sparkleVisibilityMean", false, "sparkle")]
    public List<double>? SparkleVisibilityMean { get; set; }

    /// <summary>Mean sparkle areas per LED.</summary>
    [DbInfo("DblL0007", "sparkleAreaMean", false, "sparkle")]
    public List<double>? SparkleAreaMean { get; set; }

    /// <summary>Monochrome sparkle values per LED.</summary>
    [DbInfo("DblL0012", "sparkleMonochrome", false, "sparkle")]
    public List<double>? SparkleMonochrome { get; set; }

    /// <summary>Mean sparkle brightnesses per LED.</summary>
    [DbInfo("DblL0013", "sparkleBrightnessMean", false, "sparkle")]
    public List<double>? SparkleBrightnessMean { get; set; }

    /// <summary>Sparkle visibilities per LED.</summary>
    [DbInfo("DblLL0001", "sparkleVisibilityArray", false, "sparkle")]
    public List<List<double>>? SparkleVisibilityArray { get; set; }

    /// <summary>Sparkle areas per LED.</summary>
    [DbInfo("DblLL0002", "sparkleAreaArray", false, "sparkle")]
    public List<List<double>>? SparkleAreaArray { get; set; }

    /// <summary>Sparkle brightnesses per LED.</summary>
    [DbInfo("DblLL0003", "sparkleBrightnessArray", false, "sparkle")]
    public List<List<double>>? SparkleBrightnessArray { get; set; }

    /// <summary>Sparkle hues per LED.</summary>
    [DbInfo("DblLL0004", "sparkleHueArray", false, "sparkle")]
    public List<List<double>>? SparkleHueArray { get; set; }

    #endregion

    #region Texture

    /// <summary>The cells found (grey mask).</summary>
    [DbInfo("Img0012", "cellOverlay", false, "texture")]
    public byte[]? CellOverlay { get; set; }

    /// <summary>Number of cells.</summary>
    [DbInfo("Int0001", "cellNumber", false, "texture")]
    public int? CellNumber { get; set; }

    /// <summary>Cell amplitude.</summary>
    [DbInfo("Dbl0019", "cellAmplitude", false, "texture")]
    public double? CellAmplitude { get; set; }

    /// <summary>Cell size.</summary>
    [DbInfo("Dbl0021", "cellSize", false, "texture")]
    public double? CellSize { get; set; }

    /// <summary>Largest cell.</summary>
    [DbInfo("Dbl0022", "cellMax", false, "texture")]
    public double? CellMax { get; set; }

    /// <summary>Smallest cell.</summary>
    [DbInfo("Dbl0023", "cellMin", false, "texture")]
    public double? CellMin { get; set; }

    /// <summary>Standard deviation of the cell sizes.</summary>
    [DbInfo("Dbl0024", "cellStdDev", false, "texture")]
    public double? CellStd { get; set; }

    /// <summary>Hill size.</summary>
    [DbInfo("Dbl0025", "hillSize", false, "texture")]
    public double? HillSize { get; set; }

    /// <summary>Fill factor.</summary>
    [DbInfo("Dbl0026", "fillFactor", false, "texture")]
    public double? FillFactor { get; set; }

    /// <summary>Texture roughness R.</summary>
    [DbInfo("Dbl0027", "textureR", false, "texture")]
    public double? TextureR { get; set; }

    /// <summary>Texture roughness Rc.</summary>
    [DbInfo("Dbl0028", "textureRc", false, "texture")]
    public double? TextureRc { get; set; }

    /// <summary>Texture roughness Rv.</summary>
    [DbInfo("Dbl0029", "textureRv", false, "texture")]
    public double? TextureRv { get; set; }

    /// <summary>Texture roughness Rh.</summary>
    [DbInfo("Dbl0030", "textureRh", false, "texture")]
    public double? TextureRh { get; set; }

    /// <summary>Roughness Sa.</summary>
    [DbInfo("Dbl0031", "roughnessSa", false, "texture")]
    public double? RoughnessStd { get; set; }

    /// <summary>Watershed morphology.</summary>
    [DbInfo("Dbl0032", "watershedMorphology", false, "texture")]
    public double? WatershedMorphology { get; set; }

    /// <summary>Watershed selection [%].</summary>
    [DbInfo("Dbl0033", "watershedSelectionPercent", false, "texture")]
    public double? WatershedSelectionPercent { get; set; }

    /// <summary>Watershed threshold.</summary>
    [DbInfo("Dbl0039", "watershedThreshold", false, "texture")]
    public double? WatershedThreshold { get; set; }

    /// <summary>The texture height map.</summary>
    [DbInfo("Pd3D0001", "texture3DPlotData", false, "texture")]
    public _3DPlotData? Texture3DPlotData { get; set; }

    #endregion

    #region Waviness

    /// <summary>The waviness picture.</summary>
    [DbInfo("Img0013", "wavinessImage", false, "waviness")]
    public byte[]? WavinessImage { get; set; }

    /// <summary>Waviness.</summary>
    [DbInfo("Dbl0034", "wavinessValue", false, "waviness")]
    public double? Waviness { get; set; }

    /// <summary>PCI waviness.</summary>
    [DbInfo("Dbl0035", "pciWaviness", false, "waviness")]
    public double? PciWaviness { get; set; }

    /// <summary>Tension.</summary>
    [DbInfo("Dbl0036", "tension", false, "waviness")]
    public double? Tension { get; set; }

    #endregion

    #region Surface colour

    /// <summary>CIE L*.</summary>
    [DbInfo("Dbl0037", "cieL", false, "surface")]
    public double? CieL { get; set; }

    /// <summary>CIE Y.</summary>
    [DbInfo("Dbl0038", "cieY", false, "surface")]
    public double? CieY { get; set; }

    /// <summary>Mean surface colour (R, G, B).</summary>
    [DbInfo("DblL0003", "surfaceRgbMean", false, "color")]
    public List<double>? SurfaceRgbMean { get; set; }

    #endregion

    #region Cross cut

    /// <summary>The cross-cut picture.</summary>
    [DbInfo("Img0005", "crossCutImage", false, "crossCut")]
    public byte[]? CrossCutImage { get; set; }

    /// <summary>The full cross-cut grid (grey mask).</summary>
    [DbInfo("Img0006", "crossCutFullOverlay", false, "crossCut")]
    public byte[]? CrossCutFullOverlay { get; set; }

    /// <summary>The damaged cross-cut cells (grey mask).</summary>
    [DbInfo("Img0007", "crossCutFoundOverlay", false, "crossCut")]
    public byte[]? CrossCutFoundOverlay { get; set; }

    /// <summary>Undamaged area [%].</summary>
    [DbInfo("Dbl0017", "crossCutPercent", false, "crossCut")]
    public double? CrossCutPercent { get; set; }

    /// <summary>Cross-cut class (ASTM).</summary>
    [DbInfo("Str0002", "crossCutClassAstm", false, "crossCut")]
    public string? CrossCutClassAstm { get; set; }

    /// <summary>Cross-cut class (ISO).</summary>
    [DbInfo("Str0003", "crossCutClassIso", false, "crossCut")]
    public string? CrossCutClassIso { get; set; }

    #endregion

    #region Bloom

    /// <summary>The bloom picture.</summary>
    [DbInfo("Img0015", "bloomImage", false, "bloom")]
    public byte[]? BloomImage { get; set; }

    /// <summary>The bloom found in red (grey mask).</summary>
    [DbInfo("Img0016", "bloomOverlayRImage", false, "bloom")]
    public byte[]? BloomOverlayRImage { get; set; }

    /// <summary>The bloom found in green (grey mask).</summary>
    [DbInfo("Img0017", "bloomOverlayGImage", false, "bloom")]
    public byte[]? BloomOverlayGImage { get; set; }

    /// <summary>The bloom found in blue (grey mask).</summary>
    [DbInfo("Img0018", "bloomOverlayBImage", false, "bloom")]
    public byte[]? BloomOverlayBImage { get; set; }

    /// <summary>The bloom metrics.</summary>
    [DbContainer]
    public AesthetixBloomDto? BloomData { get; set; }

    #endregion

    #region Drill

    /// <summary>The drill picture.</summary>
    [DbInfo("Img0019", "drillImage", false, "drill")]
    public byte[]? DrillImage { get; set; }

    /// <summary>The drill layers found (grey mask).</summary>
    [DbInfo("Img0020", "drillOverlayImage", false, "drill")]
    public byte[]? DrillOverlayImage { get; set; }

    /// <summary>The drill metrics.</summary>
    [DbContainer]
    public AesthetixDrillDto? DrillData { get; set; }

    #endregion

    #region Micro peaks

    /// <summary>The micro-peak metrics.</summary>
    [DbContainer]
    public AesthetixMicroPeaksDto? MicroPeaksData { get; set; }

    #endregion
}
