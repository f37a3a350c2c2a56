// Stand-in for the parts of an Aesthetix result in the maker's device SDK (Jalsavo.Sdk.Devices.Aesthetix.Models):
// points, the bloom, drill and micro-peak metrics, errors and the scratch sensitivity.
using Jalsavo.Sdk.Devices.Business.Attributes;
using Jalsavo.Sdk.Devices.Models.Base;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>A point in image pixels.</summary>
public sealed class AesthetixPointDto
{
    /// <summary>Horizontal position [px].</summary>
    public double X { get; set; }

    /// <summary>Vertical position [px].</summary>
    public double Y { get; set; }
}

/// <summary>The bloom metrics per colour channel.</summary>
public sealed class AesthetixBloomDto
{
    #region Properties

    /// <summary>Bloom area in red [mm²].</summary>
    [DbInfo("Int0003", "bloomRArea", false, "bloom")]
    public int? BloomRArea { get; set; }

    /// <summary>Bloom area in green [mm²].</summary>
    [DbInfo("Int0004", "bloomGArea", false, "bloom")]
    public int? BloomGArea { get; set; }

    /// <summary>Bloom area in blue [mm²].</summary>
    [DbInfo("Int0005", "bloomBArea", false, "bloom")]
    public int? BloomBArea { get; set; }

    /// <summary>Bloom in red.</summary>
    [DbInfo("Dbl0042", "bloomR", false, "bloom")]
    public double? BloomR { get; set; }

    /// <summary>Bloom in green.</summary>
    [DbInfo("Dbl0043", "bloomG", false, "bloom")]
    public double? BloomG { get; set; }

    /// <summary>Bloom in blue.</summary>
    [DbInfo("Dbl0044", "bloomB", false, "bloom")]
    public double? BloomB { get; set; }

    /// <summary>Ratio of red to green bloom.</summary>
    [DbInfo("Dbl0045", "bloomRGRatio", false, "bloom")]
    public double? BloomRGRatio { get; set; }

    /// <summary>Ratio of red to blue bloom.</summary>
    [DbInfo("Dbl0046", "bloomRBRatio", false, "bloom")]
    public double? BloomRBRatio { get; set; }

    #endregion
}

/// <summary>The drill metrics: layer depths and angles, drill angle, circles found.</summary>
public sealed class AesthetixDrillDto
{
    #region Properties

    /// <summary>Depths of the layers.</summary>
    [DbInfo("DblL0015", "layerDepths", false, "drill")]
    public List<double>? LayerDepths { get; set; }

    /// <summary>Angles of the layers.</summary>
    [DbInfo("DblL0016", "layerAngles", false, "drill")]
    public List<double>? LayerAngles { get; set; }

    /// <summary>Angle of the drill.</summary>
    [DbInfo("Dbl0047", "drillAngle", false, "drill")]
    public double? DrillAngle { get; set; }

    /// <summary>The circles found.</summary>
    [DbContainer]
    public AesthetixCircleDto? Circles { get; set; }

    #endregion
}

/// <summary>Circles, one entry per circle in each list.</summary>
public sealed class AesthetixCircleDto
{
    #region Properties

    /// <summary>Horizontal centres [px].</summary>
    [DbInfo("DblL0017", "circleCenterX", false, "drill")]
    public List<double>? CenterX { get; set; }

    /// <summary>Vertical centres [px].</summary>
    [DbInfo("DblL0018", "circleCenterY", false, "drill")]
    public List<double>? CenterY { get; set; }

    /// <summary>Radii [px].</summary>
    [DbInfo("DblL0019", "circleRadius", false, "drill")]
    public List<double>? Radius { get; set; }

    #endregion
}

/// <summary>The micro-peak metrics.</summary>
public sealed class AesthetixMicroPeaksDto
{
    #region Properties

    /// <summary>Distance between peaks (Pd) [µm].</summary>
    [DbInfo("Dbl0048", "peakDistance", false, "microPeaks")]
    public double? PeakDistance { get; set; }

    /// <summary>Average peak amplitude (Ua) [µm].</summary>
    [DbInfo("Dbl0049", "averagePeakAmplitude", false, "microPeaks")]
    public double? AveragePeakAmplitude { get; set; }

    #endregion
}

/// <summary>An error the Aesthetix kernel reported for one metric.</summary>
public sealed class AesthetixErrorDto : ErrorDtoBase;

/// <summary>How sensitive the scratch detection is.</summary>
public enum AesthetixScratchSensitivity
{
    Highest = 1,
    High = 2,
    Moderate = 3,
    Low = 4,
    Lowest = 5
}
