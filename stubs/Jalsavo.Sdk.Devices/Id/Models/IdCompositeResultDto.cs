// Stand-in for Jalsavo.Sdk.Devices.Id.Models.IdCompositeResultDto of the maker's device SDK: an ID result as the SDK
// hands it out. The DbInfo attributes say where each value is kept in a stored measurement; the app's PDF column builder
// reads them by reflection, and the DbParentLink attributes of the app's IdCompositeResult name these properties
// (Sharpness, RoiSharpnessValues, Clarity, …).
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Models.Base;

namespace Jalsavo.Sdk.Devices.Id.Models;

/// <summary>An ID result: sharpness, clarity, transmission, haze and waviness per region, with the tare and geometry
/// it was measured with.</summary>
public sealed class IdCompositeResultDto : CompositeResultDtoBase
{
    #region General info

    /// <summary>The user's comment.</summary>
    [DbInfo("MStr0003", "Comments", true, "generalInfo")]
    public string? Comment { get; set; }

    /// <summary>The measuring distance the user noted.</summary>
    [DbInfo("IStr0001", "distance", false, "generalInfo")]
    public string? Distance { get; set; }

    /// <summary>True when the values are corrected to ASTM.</summary>
    [DbInfo("IBool0001", "astm", false, "generalInfo")]
    public bool Astm { get; set; }

    /// <summary>True when the exposure was set automatically for this measurement.</summary>
    [DbInfo("IBool0002", "autoExposure", false, "generalInfo")]
    public bool AutoExposure { get; set; }

    /// <summary>True when the sample was aligned automatically for this measurement.</summary>
    [DbInfo("IBool0003", "autoAlignment", false, "generalInfo")]
    public bool AutoAlignment { get; set; }

    /// <summary>The camera picture of the sample.</summary>
    [DbInfo("IImg0001", "image.id", false, "generalInfo")]
    public byte[]? Image { get; set; }

    #endregion

    #region User columns

    /// <summary>User column 1.</summary>
    [DbInfo("IStr0002", "userColumn1", false, "user")]
    public string? UserColumn1 { get; set; }

    /// <summary>User column 2.</summary>
    [DbInfo("IStr0003", "userColumn2", false, "user")]
    public string? UserColumn2 { get; set; }

    /// <summary>User column 3.</summary>
    [DbInfo("IStr0004", "userColumn3", false, "user")]
    public string? UserColumn3 { get; set; }

    /// <summary>User column 4.</summary>
    [DbInfo("IStr0005", "userColumn4", false, "user")]
    public string? UserColumn4 { get; set; }

    /// <summary>User column 5.</summary>
    [DbInfo("IStr0006", "userColumn5", false, "user")]
    public string? UserColumn5 { get; set; }

    /// <summary>User column 6.</summary>
    [DbInfo("IStr0007", "userColumn6", false, "user")]
    public string? UserColumn6 { get; set; }

    /// <summary>User column 7.</summary>
    [DbInfo("IStr0008", "userColumn7", false, "user")]
    public string? UserColumn7 { get; set; }

    /// <summary>User column 8.</summary>
    [DbInfo("IStr0009", "userColumn8", false, "user")]
    public string? UserColumn8 { get; set; }

    /// <summary>User column 9.</summary>
    [DbInfo("IStr0010", "userColumn9", false, "user")]
    public string? UserColumn9 { get; set; }

    /// <summary>User column 10.</summary>
    [DbInfo("IStr0011", "userColumn10", false, "user")]
    public string? UserColumn10 { get; set; }

    #endregion

    #region Sharpness

    /// <summary>Sharpness, the mean over all sharpness regions [%].</summary>
    [DbInfo("IDbl0001", "sharpness", false, "sharpness")]
    public double? Sharpness { get; set; }

    /// <summary>Horizontal sharpness, the mean over the horizontal regions [%].</summary>
    [DbInfo("IDbl0002", "sh", false, "sharpness")]
    public double? Sh { get; set; }

    /// <summary>Vertical sharpness, the mean over the vertical regions [%].</summary>
    [DbInfo("IDbl0003", "sv", false, "sharpness")]
    public double? Sv { get; set; }

    /// <summary>Sharpness per region: the horizontal regions, then the vertical ones [%].</summary>
    [DbInfo("IDblL0001", "roiSharpnessValues", false, "sharpness")]
    public List<double>? RoiSharpnessValues { get; set; }

    #endregion

    #region Clarity

    /// <summary>Clarity, the mean over all sharpness regions [%].</summary>
    [DbInfo("IDbl0004", "clarity", false, "clarity")]
    public double? Clarity { get; set; }

    /// <summary>Horizontal clarity [%].</summary>
    [DbInfo("IDbl0005", "ch", false, "clarity")]
    public double? Ch { get; set; }

    /// <summary>Vertical clarity [%].</summary>
    [DbInfo("IDbl0006", "cv", false, "clarity")]
    public double? Cv { get; set; }

    /// <summary>Clarity per region [%].</summary>
    [DbInfo("IDblL0002", "roiClarityValues", false, "clarity")]
    public List<double>? RoiClarityValues { get; set; }

    #endregion

    #region Transmission

    /// <summary>Visual transmission, the mean over the transmission regions [%].</summary>
    [DbInfo("IDbl0007", "visualTransmission", false, "transmission")]
    public double? VisualTransmission { get; set; }

    /// <summary>Diffuse transmission [%].</summary>
    [DbInfo("IDbl0008", "diffuseTransmission", false, "transmission")]
    public double? DiffuseTransmission { get; set; }

    /// <summary>Total transmission [%].</summary>
    [DbInfo("IDbl0009", "totalTransmission", false, "transmission")]
    public double? TotalTransmission { get; set; }

    /// <summary>Transmission per region [%].</summary>
    [DbInfo("IDblL0003", "roiTransmissionValues", false, "transmission")]
    public List<double>? RoiTransmissionValues { get; set; }

    #endregion

    #region Haze

    /// <summary>Haze, the mean over all regions [%].</summary>
    [DbInfo("IDbl0010", "haze", false, "haze")]
    public double? Haze { get; set; }

    /// <summary>Horizontal haze [%].</summary>
    [DbInfo("IDbl0011", "hh", false, "haze")]
    public double? Hh { get; set; }

    /// <summary>Vertical haze [%].</summary>
    [DbInfo("IDbl0012", "hv", false, "haze")]
    public double? Hv { get; set; }

    /// <summary>Haze per region [%].</summary>
    [DbInfo("IDblL0004", "roiHazeValues", false, "haze")]
    public List<double>? RoiHazeValues { get; set; }

    #endregion

    #region Waviness

    /// <summary>Waviness, the mean over all regions [µm].</summary>
    [DbInfo("IDbl0013", "waviness", false, "waviness")]
    public double? Waviness { get; set; }

    /// <summary>Horizontal waviness [µm].</summary>
    [DbInfo("IDbl0014", "wh", false, "waviness")]
    public double? Wh { get; set; }

    /// <summary>Vertical waviness [µm].</summary>
    [DbInfo("IDbl0015", "wv", false, "waviness")]
    public double? Wv { get; set; }

    /// <summary>Waviness (edge straightness) per region [µm].</summary>
    [DbInfo("IDblL0005", "roiWavinessValues", false, "waviness")]
    public List<double>? RoiWavinessValues { get; set; }

    #endregion

    #region Tare and geometry

    /// <summary>Haze per region measured at the tare [%].</summary>
    [DbInfo("IDblA0001", "roiHazeTareData", false, "geometry")]
    public double[]? RoiHazeTareData { get; set; }

    /// <summary>MTF per region measured at the tare.</summary>
    [DbInfo("IDblAA0001", "roiSharpnessTareData", false, "geometry")]
    public double[][]? RoiSharpnessTareData { get; set; }

    /// <summary>Edge positions per region measured at the tare [px].</summary>
    [DbInfo("IDblAA0002", "roiWavinessTareData", false, "geometry")]
    public double[][]? RoiWavinessTareData { get; set; }

    /// <summary>Mean grey value per transmission region at the tare.</summary>
    [DbInfo("IDblA0002", "roiTransmissionTareData", false, "geometry")]
    public double[]? RoiTransmissionTareData { get; set; }

    /// <summary>The sharpness regions: X, Y, orientation.</summary>
    [DbInfo("IIntAA0001", "roiLocations", false, "geometry")]
    public int[][]? RoiLocations { get; set; }

    /// <summary>The transmission regions: X, Y (the last one is the dark reference).</summary>
    [DbInfo("IIntAA0002", "transmissionRoiLocations", false, "geometry")]
    public int[][]? TransmissionRoiLocations { get; set; }

    /// <summary>The camera crop: X, Y, width, height [px].</summary>
    [DbInfo("IIntA0001", "imageCropData", false, "geometry")]
    public int[]? ImageCropData { get; set; }

    /// <summary>The measurement area: X, Y, width, height [px].</summary>
    [DbInfo("IDblA0003", "measurementAreaSizeData", false, "geometry")]
    public double[]? MeasurementAreaSizeData { get; set; }

    /// <summary>The length of a sharpness region across the edge [px].</summary>
    [DbInfo("IInt0001", "roiHeight", false, "geometry")]
    public int? RoiHeight { get; set; }

    /// <summary>The side of a transmission region [px].</summary>
    [DbInfo("IInt0002", "transmissionRoiSize", false, "geometry")]
    public int? TransmissionRoiSize { get; set; }

    /// <summary>The image scale [px/mm].</summary>
    [DbInfo("IDbl0016", "pixelsPerMm", false, "geometry")]
    public double? PixelsPerMm { get; set; }

    /// <summary>The camera's dark level.</summary>
    [DbInfo("IInt0003", "darkValue", false, "geometry")]
    public int? DarkValue { get; set; }

    /// <summary>The ASTM correction curve: measured, corrected.</summary>
    [DbInfo("IDblAA0003", "astmCorrectionPoints", false, "geometry")]
    public double[][]? AstmCorrectionPoints { get; set; }

    #endregion
}
