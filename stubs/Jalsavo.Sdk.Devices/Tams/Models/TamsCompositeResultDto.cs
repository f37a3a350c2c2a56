// Stand-in for Jalsavo.Sdk.Devices.Tams.Models.TamsCompositeResultDto of the maker's device SDK: a TAMS result as the
// SDK hands it out. The DbInfo attributes say where each value is kept in a stored measurement; the app's CSV/PDF
// column builders and metric lists read them by reflection.
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Business.Models;
using Jalsavo.Sdk.Devices.Models.Base;

namespace Jalsavo.Sdk.Devices.Tams.Models;

/// <summary>A TAMS result (GoI analysis, roughness bands, height map, user fields).</summary>
public sealed class TamsCompositeResultDto : CompositeResultDtoBase
{
    #region General info

    /// <summary>The sample's name.</summary>
    [DbInfo("MStr0002", "Name", true, "generalInfo")]
    public string? Sample { get; set; }

    /// <summary>The user's comments.</summary>
    [DbInfo("MStr0003", "Comments", true, "generalInfo")]
    public string? UserComments { get; set; }

    /// <summary>"Single" for one measurement, "Average" for an average of several.</summary>
    [DbInfo("TStr0001", "resultType", false, "generalInfo")]
    public string? ResultType { get; set; }

    /// <summary>The errors the device reported per metric.</summary>
    [DbInfo("TErr0001", "errorData", false, "generalInfo")]
    public List<TamsErrorDto>? ErrorData { get; set; }

    /// <summary>The project serial number.</summary>
    [DbInfo("TStr0002", "projectSerial", false, "generalInfo")]
    public string? ProjectSerial { get; set; }

    /// <summary>The unique customer identifier.</summary>
    [DbInfo("TStr0003", "ucid", false, "generalInfo")]
    public string? UCID { get; set; }

    /// <summary>The picture of the sample.</summary>
    [DbInfo("TImg0001", "sampleImage", false, "generalInfo")]
    public byte[]? SampleImage { get; set; }

    #endregion

    #region User fields

    /// <summary>The title of user field 1.</summary>
    [DbInfo("TStr0004", "fieldTitle1", false, "fields")]
    public string? FieldTitle1 { get; set; }

    /// <summary>The value of user field 1.</summary>
    [DbInfo("TStr0005", "fieldItem1", false, "fields")]
    public string? FieldItem1 { get; set; }

    /// <summary>The title of user field 2.</summary>
    [DbInfo("TStr0006", "fieldTitle2", false, "fields")]
    public string? FieldTitle2 { get; set; }

    /// <summary>The value of user field 2.</summary>
    [DbInfo("TStr0007", "fieldItem2", false, "fields")]
    public string? FieldItem2 { get; set; }

    /// <summary>The title of user field 3.</summary>
    [DbInfo("TStr0008", "fieldTitle3", false, "fields")]
    public string? FieldTitle3 { get; set; }

    /// <summary>The value of user field 3.</summary>
    [DbInfo("TStr0009", "fieldItem3", false, "fields")]
    public string? FieldItem3 { get; set; }

    /// <summary>The title of user field 4.</summary>
    [DbInfo("TStr0010", "fieldTitle4", false, "fields")]
    public string? FieldTitle4 { get; set; }

    /// <summary>The value of user field 4.</summary>
    [DbInfo("TStr0011", "fieldItem4", false, "fields")]
    public string? FieldItem4 { get; set; }

    /// <summary>The title of user field 5.</summary>
    [DbInfo("TStr0012", "fieldTitle5", false, "fields")]
    public string? FieldTitle5 { get; set; }

    /// <summary>The value of user field 5.</summary>
    [DbInfo("TStr0013", "fieldItem5", false, "fields")]
    public string? FieldItem5 { get; set; }

    /// <summary>The title of user field 6.</summary>
    [DbInfo("TStr0014", "fieldTitle6", false, "fields")]
    public string? FieldTitle6 { get; set; }

    /// <summary>The value of user field 6.</summary>
    [DbInfo("TStr0015", "fieldItem6", false, "fields")]
    public string? FieldItem6 { get; set; }

    /// <summary>The title of user field 7.</summary>
    [DbInfo("TStr0016", "fieldTitle7", false, "fields")]
    public string? FieldTitle7 { get; set; }

    /// <summary>The value of user field 7.</summary>
    [DbInfo("TStr0017", "fieldItem7", false, "fields")]
    public string? FieldItem7 { get; set; }

    /// <summary>The title of user field 8.</summary>
    [DbInfo("TStr0018", "fieldTitle8", false, "fields")]
    public string? FieldTitle8 { get; set; }

    /// <summary>The value of user field 8.</summary>
    [DbInfo("TStr0019", "fieldItem8", false, "fields")]
    public string? FieldItem8 { get; set; }

    /// <summary>The title of user field 9.</summary>
    [DbInfo("TStr0020", "fieldTitle9", false, "fields")]
    public string? FieldTitle9 { get; set; }

    /// <summary>The value of user field 9.</summary>
    [DbInfo("TStr0021", "fieldItem9", false, "fields")]
    public string? FieldItem9 { get; set; }

    /// <summary>The title of user field 10.</summary>
    [DbInfo("TStr0022", "fieldTitle10", false, "fields")]
    public string? FieldTitle10 { get; set; }

    /// <summary>The value of user field 10.</summary>
    [DbInfo("TStr0023", "fieldItem10", false, "fields")]
    public string? FieldItem10 { get; set; }

    /// <summary>The title of user field 11.</summary>
    [DbInfo("TStr0024", "fieldTitle11", false, "fields")]
    public string? FieldTitle11 { get; set; }

    /// <summary>The value of user field 11.</summary>
    [DbInfo("TStr0025", "fieldItem11", false, "fields")]
    public string? FieldItem11 { get; set; }

    /// <summary>The title of user field 12.</summary>
    [DbInfo("TStr0026", "fieldTitle12", false, "fields")]
    public string? FieldTitle12 { get; set; }

    /// <summary>The value of user field 12.</summary>
    [DbInfo("TStr0027", "fieldItem12", false, "fields")]
    public string? FieldItem12 { get; set; }

    /// <summary>The title of user field 13.</summary>
    [DbInfo("TStr0028", "fieldTitle13", false, "fields")]
    public string? FieldTitle13 { get; set; }

    /// <summary>The value of user field 13.</summary>
    [DbInfo("TStr0029", "fieldItem13", false, "fields")]
    public string? FieldItem13 { get; set; }

    /// <summary>The title of user field 14.</summary>
    [DbInfo("TStr0030", "fieldTitle14", false, "fields")]
    public string? FieldTitle14 { get; set; }

    /// <summary>The value of user field 14.</summary>
    [DbInfo("TStr0031", "fieldItem14", false, "fields")]
    public string? FieldItem14 { get; set; }

    /// <summary>The title of user field 15.</summary>
    [DbInfo("TStr0032", "fieldTitle15", false, "fields")]
    public string? FieldTitle15 { get; set; }

    /// <summary>The value of user field 15.</summary>
    [DbInfo("TStr0033", "fieldItem15", false, "fields")]
    public string? FieldItem15 { get; set; }

    #endregion

    #region GoI analysis: curve

    /// <summary>The curve value C1.</summary>
    [DbInfo("TFlt0001", "c1", false, "curve")]
    public float? C1 { get; set; }

    /// <summary>The curve value C1 along X.</summary>
    [DbInfo("TFlt0002", "c1X", false, "curve")]
    public float? C1X { get; set; }

    /// <summary>The curve value C1 along Y.</summary>
    [DbInfo("TFlt0003", "c1Y", false, "curve")]
    public float? C1Y { get; set; }

    /// <summary>The optical transfer function.</summary>
    [DbInfo("TFltL0001", "otf", false, "curve")]
    public List<float>? OTF { get; set; }

    /// <summary>The curve along X as an image.</summary>
    [DbInfo("TImg0002", "curveXImage", false, "curve")]
    public byte[]? CurveXImage { get; set; }

    /// <summary>The curve along Y as an image.</summary>
    [DbInfo("TImg0003", "curveYImage", false, "curve")]
    public byte[]? CurveYImage { get; set; }

    #endregion

    #region GoI analysis: metrics

    /// <summary>Contrast.</summary>
    [DbInfo("TFlt0004", "contrast", false, "metrics")]
    public float? Contrast { get; set; }

    /// <summary>Sharpness.</summary>
    [DbInfo("TFlt0005", "sharpness", false, "metrics")]
    public float? Sharpness { get; set; }

    /// <summary>Sharpness Q.</summary>
    [DbInfo("TFlt0006", "sharpnessQ", false, "metrics")]
    public float? SharpnessQ { get; set; }

    /// <summary>Waviness (RMS height of the levelled map) [µm].</summary>
    [DbInfo("TFlt0007", "waviness", false, "metrics")]
    public float? Waviness { get; set; }

    /// <summary>Dimension.</summary>
    [DbInfo("TFlt0008", "dimension", false, "metrics")]
    public float? Dimension { get; set; }

    /// <summary>Quality.</summary>
    [DbInfo("TFlt0009", "quality", false, "metrics")]
    public float? Quality { get; set; }

    /// <summary>Harmony.</summary>
    [DbInfo("TFlt0010", "harmony", false, "metrics")]
    public float? Harmony { get; set; }

    /// <summary>Standard deviation of the contrast.</summary>
    [DbInfo("TFlt0011", "sd_Contrast", false, "metrics")]
    public float? SD_Contrast { get; set; }

    /// <summary>Standard deviation of the sharpness.</summary>
    [DbInfo("TFlt0012", "sd_Sharpness", false, "metrics")]
    public float? SD_Sharpness { get; set; }

    /// <summary>Standard deviation of sharpness Q.</summary>
    [DbInfo("TFlt0013", "sd_SharpnessQ", false, "metrics")]
    public float? SD_SharpnessQ { get; set; }

    /// <summary>Standard deviation of the waviness.</summary>
    [DbInfo("TFlt0014", "sd_Waviness", false, "metrics")]
    public float? SD_Waviness { get; set; }

    /// <summary>Standard deviation of the dimension.</summary>
    [DbInfo("TFlt0015", "sd_Dimension", false, "metrics")]
    public float? SD_Dimension { get; set; }

    /// <summary>Count of accepted H values with a detected delta S.</summary>
    [DbInfo("TInt0001", "h_Val_OK_Delta_S_Detected", false, "metrics")]
    public int? H_Val_OK_Delta_S_Detected { get; set; }

    #endregion

    #region GoI analysis: reference values

    /// <summary>Reference contrast.</summary>
    [DbInfo("TFlt0016", "c_Ref", false, "reference")]
    public float? C_Ref { get; set; }

    /// <summary>Reference sharpness.</summary>
    [DbInfo("TFlt0017", "s_Ref", false, "reference")]
    public float? S_Ref { get; set; }

    /// <summary>Reference sharpness Q.</summary>
    [DbInfo("TFlt0018", "sq_Ref", false, "reference")]
    public float? SQ_Ref { get; set; }

    /// <summary>Reference waviness.</summary>
    [DbInfo("TFlt0019", "w_Ref", false, "reference")]
    public float? W_Ref { get; set; }

    /// <summary>Reference dimension.</summary>
    [DbInfo("TFlt0020", "d_Ref", false, "reference")]
    public float? D_Ref { get; set; }

    #endregion

    #region GoI analysis: profile

    /// <summary>Horizontal texture quality.</summary>
    [DbInfo("TFlt0021", "htq", false, "profile")]
    public float? HTQ { get; set; }

    /// <summary>Vertical texture quality.</summary>
    [DbInfo("TFlt0022", "vtq", false, "profile")]
    public float? VTQ { get; set; }

    /// <summary>Horizontal waviness.</summary>
    [DbInfo("TFlt0023", "hw", false, "profile")]
    public float? HW { get; set; }

    /// <summary>Vertical waviness.</summary>
    [DbInfo("TFlt0024", "vw", false, "profile")]
    public float? VW { get; set; }

    /// <summary>Horizontal line index.</summary>
    [DbInfo("TFlt0025", "hli", false, "profile")]
    public float? HLI { get; set; }

    /// <summary>Vertical line index.</summary>
    [DbInfo("TFlt0026", "vli", false, "profile")]
    public float? VLI { get; set; }

    /// <summary>Standard deviation of the horizontal waviness.</summary>
    [DbInfo("TFlt0027", "std_Dev_HW", false, "profile")]
    public float? Std_Dev_HW { get; set; }

    /// <summary>Standard deviation of the vertical waviness.</summary>
    [DbInfo("TFlt0028", "std_Dev_VW", false, "profile")]
    public float? Std_Dev_VW { get; set; }

    /// <summary>Waviness before levelling (RMS height) [µm].</summary>
    [DbInfo("TFlt0029", "waviness_Raw", false, "profile")]
    public float? Waviness_Raw { get; set; }

    /// <summary>Long-wave part of the waviness (RMS) [µm].</summary>
    [DbInfo("TFlt0030", "longWave", false, "profile")]
    public float? LongWave { get; set; }

    /// <summary>Short-wave part of the waviness (RMS) [µm].</summary>
    [DbInfo("TFlt0031", "shortWave", false, "profile")]
    public float? ShortWave { get; set; }

    #endregion

    #region GoI analysis: gloss and DOI

    /// <summary>Gloss.</summary>
    [DbInfo("TFlt0032", "gloss", false, "gloss")]
    public float? Gloss { get; set; }

    /// <summary>Standard deviation of the gloss.</summary>
    [DbInfo("TFlt0033", "sd_Gloss", false, "gloss")]
    public float? SD_Gloss { get; set; }

    /// <summary>Distinctness of image.</summary>
    [DbInfo("TFlt0034", "doi", false, "gloss")]
    public float? DOI { get; set; }

    /// <summary>Standard deviation of the DOI.</summary>
    [DbInfo("TFlt0035", "sd_DOI", false, "gloss")]
    public float? SD_DOI { get; set; }

    /// <summary>Tension.</summary>
    [DbInfo("TFlt0036", "tension", false, "gloss")]
    public float? Tension { get; set; }

    /// <summary>PCI (orange peel).</summary>
    [DbInfo("TFlt0037", "pci", false, "gloss")]
    public float? PCI { get; set; }

    #endregion

    #region Roughness and height map

    /// <summary>Optical Ra.</summary>
    [DbInfo("TFlt0038", "opticalRa", false, "roughness")]
    public float? OpticalRa { get; set; }

    /// <summary>Optical Rq.</summary>
    [DbInfo("TFlt0039", "opticalRq", false, "roughness")]
    public float? OpticalRq { get; set; }

    /// <summary>Areal roughness Sa in the 0–0.8 mm band.</summary>
    [DbInfo("TFlt0040", "sa_0p8", false, "roughness")]
    public float? Sa_0p8 { get; set; }

    /// <summary>Profile roughness Ra along X in the 0–0.8 mm band.</summary>
    [DbInfo("TFlt0041", "raX_0p8", false, "roughness")]
    public float? RaX_0p8 { get; set; }

    /// <summary>Profile roughness Ra along Y in the 0–0.8 mm band.</summary>
    [DbInfo("TFlt0042", "raY_0p8", false, "roughness")]
    public float? RaY_0p8 { get; set; }

    /// <summary>Mean profile element spacing RSm in the 0–0.8 mm band.</summary>
    [DbInfo("TFlt0043", "rsm_0p8", false, "roughness")]
    public float? RSM_0p8 { get; set; }

    /// <summary>Areal roughness Sa in the 1–5 band.</summary>
    [DbInfo("TFlt0044", "sa_1to5", false, "roughness")]
    public float? Sa_1to5 { get; set; }

    /// <summary>Profile roughness Ra along X in the 1–5 band.</summary>
    [DbInfo("TFlt0045", "raX_1to5", false, "roughness")]
    public float? RaX_1to5 { get; set; }

    /// <summary>Profile roughness Ra along Y in the 1–5 band.</summary>
    [DbInfo("TFlt0046", "raY_1to5", false, "roughness")]
    public float? RaY_1to5 { get; set; }

    /// <summary>Mean profile element spacing RSm in the 1–5 band.</summary>
    [DbInfo("TFlt0047", "rsm_1to5", false, "roughness")]
    public float? RSM_1to5 { get; set; }

    /// <summary>Areal roughness Sa in the 1–10 band.</summary>
    [DbInfo("TFlt0048", "sa_1to10", false, "roughness")]
    public float? Sa_1to10 { get; set; }

    /// <summary>Profile roughness Ra along X in the 1–10 band.</summary>
    [DbInfo("TFlt0049", "raX_1to10", false, "roughness")]
    public float? RaX_1to10 { get; set; }

    /// <summary>Profile roughness Ra along Y in the 1–10 band.</summary>
    [DbInfo("TFlt0050", "raY_1to10", false, "roughness")]
    public float? RaY_1to10 { get; set; }

    /// <summary>Mean profile element spacing RSm in the 1–10 band.</summary>
    [DbInfo("TFlt0051", "rsm_1to10", false, "roughness")]
    public float? RSM_1to10 { get; set; }

    /// <summary>Areal roughness Sa in band A.</summary>
    [DbInfo("TFlt0052", "sa_A", false, "roughness")]
    public float? Sa_A { get; set; }

    /// <summary>Profile roughness Ra along X in band A.</summary>
    [DbInfo("TFlt0053", "raX_A", false, "roughness")]
    public float? RaX_A { get; set; }

    /// <summary>Profile roughness Ra along Y in band A.</summary>
    [DbInfo("TFlt0054", "raY_A", false, "roughness")]
    public float? RaY_A { get; set; }

    /// <summary>Mean profile element spacing RSm in band A.</summary>
    [DbInfo("TFlt0055", "rsm_A", false, "roughness")]
    public float? RSM_A { get; set; }

    /// <summary>Areal roughness Sa in band B.</summary>
    [DbInfo("TFlt0056", "sa_B", false, "roughness")]
    public float? Sa_B { get; set; }

    /// <summary>Profile roughness Ra along X in band B.</summary>
    [DbInfo("TFlt0057", "raX_B", false, "roughness")]
    public float? RaX_B { get; set; }

    /// <summary>Profile roughness Ra along Y in band B.</summary>
    [DbInfo("TFlt0058", "raY_B", false, "roughness")]
    public float? RaY_B { get; set; }

    /// <summary>Mean profile element spacing RSm in band B.</summary>
    [DbInfo("TFlt0059", "rsm_B", false, "roughness")]
    public float? RSM_B { get; set; }

    /// <summary>Areal roughness Sa in band C.</summary>
    [DbInfo("TFlt0060", "sa_C", false, "roughness")]
    public float? Sa_C { get; set; }

    /// <summary>Profile roughness Ra along X in band C.</summary>
    [DbInfo("TFlt0061", "raX_C", false, "roughness")]
    public float? RaX_C { get; set; }

    /// <summary>Profile roughness Ra along Y in band C.</summary>
    [DbInfo("TFlt0062", "raY_C", false, "roughness")]
    public float? RaY_C { get; set; }

    /// <summary>Mean profile element spacing RSm in band C.</summary>
    [DbInfo("TFlt0063", "rsm_C", false, "roughness")]
    public float? RSM_C { get; set; }

    /// <summary>Areal roughness Sa in band D.</summary>
    [DbInfo("TFlt0064", "sa_D", false, "roughness")]
    public float? Sa_D { get; set; }

    /// <summary>Profile roughness Ra along X in band D.</summary>
    [DbInfo("TFlt0065", "raX_D", false, "roughness")]
    public float? RaX_D { get; set; }

    /// <summary>Profile roughness Ra along Y in band D.</summary>
    [DbInfo("TFlt0066", "raY_D", false, "roughness")]
    public float? RaY_D { get; set; }

    /// <summary>Mean profile element spacing RSm in band D.</summary>
    [DbInfo("TFlt0067", "rsm_D", false, "roughness")]
    public float? RSM_D { get; set; }

    /// <summary>Areal roughness Sa in band E (no filtering).</summary>
    [DbInfo("TFlt0068", "sa_E", false, "roughness")]
    public float? Sa_E { get; set; }

    /// <summary>Profile roughness Ra along X in band E (no filtering).</summary>
    [DbInfo("TFlt0069", "raX_E", false, "roughness")]
    public float? RaX_E { get; set; }

    /// <summary>Profile roughness Ra along Y in band E (no filtering).</summary>
    [DbInfo("TFlt0070", "raY_E", false, "roughness")]
    public float? RaY_E { get; set; }

    /// <summary>Mean profile element spacing RSm in band E (no filtering).</summary>
    [DbInfo("TFlt0071", "rsm_E", false, "roughness")]
    public float? RSM_E { get; set; }

    /// <summary>Areal roughness Sa in the long-wave band.</summary>
    [DbInfo("TFlt0072", "sa_Lw", false, "roughness")]
    public float? Sa_Lw { get; set; }

    /// <summary>Profile roughness Ra along X in the long-wave band.</summary>
    [DbInfo("TFlt0073", "raX_Lw", false, "roughness")]
    public float? RaX_Lw { get; set; }

    /// <summary>Profile roughness Ra along Y in the long-wave band.</summary>
    [DbInfo("TFlt0074", "raY_Lw", false, "roughness")]
    public float? RaY_Lw { get; set; }

    /// <summary>Mean profile element spacing RSm in the long-wave band.</summary>
    [DbInfo("TFlt0075", "rsm_Lw", false, "roughness")]
    public float? RSM_Lw { get; set; }

    /// <summary>Areal roughness Sa in the short-wave band.</summary>
    [DbInfo("TFlt0076", "sa_Sw", false, "roughness")]
    public float? Sa_Sw { get; set; }

    /// <summary>Profile roughness Ra along X in the short-wave band.</summary>
    [DbInfo("TFlt0077", "raX_Sw", false, "roughness")]
    public float? RaX_Sw { get; set; }

    /// <summary>Profile roughness Ra along Y in the short-wave band.</summary>
    [DbInfo("TFlt0078", "raY_Sw", false, "roughness")]
    public float? RaY_Sw { get; set; }

    /// <summary>Mean profile element spacing RSm in the short-wave band.</summary>
    [DbInfo("TFlt0079", "rsm_Sw", false, "roughness")]
    public float? RSM_Sw { get; set; }

    /// <summary>Areal roughness Sa in band 1.</summary>
    [DbInfo("TFlt0080", "sa_1", false, "roughness")]
    public float? Sa_1 { get; set; }

    /// <summary>Profile roughness Ra along X in band 1.</summary>
    [DbInfo("TFlt0081", "raX_1", false, "roughness")]
    public float? RaX_1 { get; set; }

    /// <summary>Profile roughness Ra along Y in band 1.</summary>
    [DbInfo("TFlt0082", "raY_1", false, "roughness")]
    public float? RaY_1 { get; set; }

    /// <summary>Mean profile element spacing RSm in band 1.</summary>
    [DbInfo("TFlt0083", "rsm_1", false, "roughness")]
    public float? RSM_1 { get; set; }

    /// <summary>Areal roughness Sa in band 2.</summary>
    [DbInfo("TFlt0084", "sa_2", false, "roughness")]
    public float? Sa_2 { get; set; }

    /// <summary>Profile roughness Ra along X in band 2.</summary>
    [DbInfo("TFlt0085", "raX_2", false, "roughness")]
    public float? RaX_2 { get; set; }

    /// <summary>Profile roughness Ra along Y in band 2.</summary>
    [DbInfo("TFlt0086", "raY_2", false, "roughness")]
    public float? RaY_2 { get; set; }

    /// <summary>Mean profile element spacing RSm in band 2.</summary>
    [DbInfo("TFlt0087", "rsm_2", false, "roughness")]
    public float? RSM_2 { get; set; }

    /// <summary>The height map.</summary>
    [DbInfo("TPd3D0001", "mapPlotData", false, "roughness")]
    public _3DPlotData? MapPlotData { get; set; }

    /// <summary>The height map as an image.</summary>
    [DbInfo("TImg0004", "surfaceImage", false, "roughness")]
    public byte[]? SurfaceImage { get; set; }

    #endregion
}
