// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.Models.BandStructure of the maker's calculation library:
// one wavelength band of a TAMS height map and the roughness values wanted from it.
namespace Jalsavo.RilNetCalculations.Business.Tams.Models;

/// <summary>
/// A wavelength band: which part of a height map's spectrum a Gaussian filter keeps, and which values are
/// reported for it. Cutoffs are wavelengths in millimetres.
/// </summary>
public class BandStructure
{
    #region Properties

    /// <summary>The band's name, for example "Band A"; results are keyed by it.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The shortest wavelength kept (mm); used by "hpf" and "bpf".</summary>
    public double LowCutoff { get; set; }

    /// <summary>The longest wavelength kept (mm); used by "lpf" and "bpf".</summary>
    public double HighCutoff { get; set; }

    /// <summary>
    /// "hpf" keeps wavelengths above <see cref="LowCutoff"/>, "lpf" those below <see cref="HighCutoff"/>,
    /// "bpf" those between both.
    /// </summary>
    public string FilterType { get; set; } = "bpf";

    /// <summary>Whether the mean absolute height Sa is shown for the band.</summary>
    public bool Sa { get; set; }

    /// <summary>Whether the mean absolute deviation along x (RaX) is wanted.</summary>
    public bool RaX { get; set; }

    /// <summary>Whether the mean absolute deviation along y (RaY) is wanted.</summary>
    public bool RaY { get; set; }

    /// <summary>Whether the mean spacing of profile elements (RSm) is wanted.</summary>
    public bool RSM { get; set; }

    #endregion Properties
}
