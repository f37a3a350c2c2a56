// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.Models.BandResult of the maker's calculation library:
// the roughness values of one band-filtered height map.
namespace Jalsavo.RilNetCalculations.Business.Tams.Models;

/// <summary>The roughness values of one band; heights in the map's height unit, spacings in millimetres.</summary>
public class BandResult
{
    #region Properties

    /// <summary>Mean absolute height of the filtered map about its mean plane.</summary>
    public double Sa { get; set; }

    /// <summary>Mean absolute deviation of the rows (profiles along x); null when not wanted.</summary>
    public double? RaX { get; set; }

    /// <summary>Mean absolute deviation of the columns (profiles along y); null when not wanted.</summary>
    public double? RaY { get; set; }

    /// <summary>Mean spacing of profile elements along x (mm); null when not wanted or no element was found.</summary>
    public double? Rsm { get; set; }

    #endregion Properties
}
