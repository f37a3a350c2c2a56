// Stand-in for Jalsavo.BrariVioCalculations.Business.Tams.Calculations of the maker's calculation library:
// the classical (unfiltered) roughness of a TAMS height map and the PCI rating of its waviness.
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using RilNet = Jalsavo.RilNetCalculations.Business;

namespace Jalsavo.BrariVioCalculations.Business.Tams;

/// <summary>
/// Optical Ra and Rq of a height map, measured on a window of every row, and the PCI of a waviness value.
/// </summary>
public static class Calculations
{
    #region Fields

    /// <summary>The waviness (WU) at which the PCI scale reaches 0.</summary>
    private const double WavinessAtPciZero = 100;

    /// <summary>The top of the PCI scale, a surface without waviness.</summary>
    private const double PciTop = 10;

    #endregion Fields

    #region Public methods

    /// <summary>
    /// The arithmetic mean deviation Ra: in each row, the <paramref name="length"/> heights centred on column
    /// <paramref name="centre"/> (cut at the map's edges) are taken as a profile, its least-squares line is removed
    /// and the mean absolute residual taken; the result is the mean over the rows.
    /// </summary>
    /// <returns>Ra in the heights' unit; NaN when the window holds fewer than two points.</returns>
    public static double RaComputation(double[] heights, int columns, int rows, int centre, int length) =>
        WindowResiduals(heights, columns, rows, centre, length)
            .Select(residuals => RilNet.SurfaceCalculations.RaXProfile(residuals, residuals.Length))
            .DefaultIfEmpty(double.NaN).Mean();

    /// <summary>
    /// The root mean square deviation Rq, over the same row windows as <see cref="RaComputation"/>: the root mean
    /// square of each profile's residuals from its least-squares line, then the mean over the rows.
    /// </summary>
    /// <returns>Rq in the heights' unit; NaN when the window holds fewer than two points.</returns>
    public static double RqComputation(double[] heights, int columns, int rows, int centre, int length) =>
        WindowResiduals(heights, columns, rows, centre, length)
            .Select(residuals => residuals.RootMeanSquare())
            .DefaultIfEmpty(double.NaN).Mean();

    /// <summary>
    /// Rates waviness on the PCI scale from 10 (no waviness) down to 0, linearly over 0–100 WU.
    /// </summary>
    public static double PCICalculation(float waviness) =>
        Math.Clamp(PciTop * (1 - waviness / WavinessAtPciZero), 0, PciTop);

    #endregion Public methods

    #region Private methods

    /// <summary>The residuals from the least-squares line of each row's window; none when the window is under two points.</summary>
    private static IEnumerable<double[]> WindowResiduals(double[] heights, int columns, int rows, int centre, int length)
    {
        var first = Math.Max(0, centre - length / 2);
        var last = Math.Min(columns, first + length);
        if (last - first < 2)
        {
            yield break;
        }

        var positions = Enumerable.Range(0, last - first).Select(i => (double)i).ToArray();
        for (var row = 0; row < rows && (row + 1) * columns <= heights.Length; row++)
        {
            var profile = heights.AsSpan(row * columns + first, last - first).ToArray();
            var (intercept, slope) = Fit.Line(positions, profile);
            yield return profile.Select((h, i) => h - (intercept + slope * i)).ToArray();
        }
    }

    #endregion Private methods
}
