// Stand-in for Jalsavo.BrariVioCalculations.Business.SurfaceCalculations of the maker's calculation library:
// profile roughness, the same calculation as the RilNet library's, to which it hands on.
using RilNet = Jalsavo.RilNetCalculations.Business;

namespace Jalsavo.BrariVioCalculations.Business;

/// <summary>Roughness of height profiles held one after another in one array.</summary>
public static class SurfaceCalculations
{
    #region Public methods

    /// <summary>The arithmetic mean deviation Ra along x of <paramref name="rows"/> profiles of <paramref name="columns"/> heights.</summary>
    /// <returns>Ra in the heights' unit; NaN when there is no height.</returns>
    public static double RaXProfile(double[] heights, int columns, int rows = 1) =>
        RilNet.SurfaceCalculations.RaXProfile(heights, columns, rows);

    /// <summary>The mean peak-to-valley height Rz over <paramref name="segments"/> equal sampling lengths.</summary>
    /// <returns>Rz in the heights' unit; NaN when there is no height.</returns>
    public static double RzProfile(double[] heights, int segments = 1) =>
        RilNet.SurfaceCalculations.RzProfile(heights, segments);

    #endregion Public methods
}
