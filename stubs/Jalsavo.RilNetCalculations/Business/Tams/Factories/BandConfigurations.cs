// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.Factories.BandConfigurations of the maker's calculation
// library: the TAMS wavelength bands the app offers.
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace Jalsavo.RilNetCalculations.Business.Tams.Factories;

/// <summary>
/// The bands, named as the app's result converter maps them onto the TAMS result fields. Cutoffs (mm) follow the
/// notes beside those fields: A 3 µm, B 0.2 mm, C 0.8 mm, D 5 mm, E no cutoff, [0-0.8] 0.8 mm, [1-5] and [1-10]
/// 1–5 µm and 1–10 µm; long and short wave split waviness at 1.2 mm; bands 1 and 2 are the user's own.
/// Each call returns new objects, so callers may edit them.
/// </summary>
public static class BandConfigurations
{
    #region Public methods

    /// <summary>Every band the app can compute.</summary>
    public static List<BandStructure> AvailableBands() =>
    [
        .. WavescanBands(),
        Band("Band [0-0.8]", "bpf", 0, 0.8),
        Band("Band [1-5]", "bpf", 0.001, 0.005),
        Band("Band [1-10]", "bpf", 0.001, 0.010),
        Band("Band 1", "bpf", 0.1, 1),
        Band("Band 2", "bpf", 1, 10)
    ];

    /// <summary>The bands of a high gloss (wave-scan) measurement.</summary>
    public static List<BandStructure> WavescanBands() =>
    [
        Band("Band A", "lpf", 0, 0.003),
        Band("Band B", "lpf", 0, 0.2),
        Band("Band C", "lpf", 0, 0.8),
        Band("Band D", "lpf", 0, 5),
        Band("Band E", "hpf", 0, 0),
        Band("Band Longwave", "bpf", 1.2, 12),
        Band("Band Shortwave", "bpf", 0.3, 1.2)
    ];

    #endregion Public methods

    #region Private methods

    private static BandStructure Band(string name, string filterType, double lowCutoff, double highCutoff) => new()
    {
        Name = name,
        FilterType = filterType,
        LowCutoff = lowCutoff,
        HighCutoff = highCutoff,
        Sa = true,
        RaX = true,
        RaY = true,
        RSM = true
    };

    #endregion Private methods
}
