// Stand-in for Jalsavo.RilNetCalculations.Business.SurfaceCalculations of the maker's calculation library:
// roughness values of height profiles.
using MathNet.Numerics.Statistics;

namespace Jalsavo.RilNetCalculations.Business;

/// <summary>
/// Roughness of profiles held one after another in one array, as the rows of a map are: each run of
/// <c>columns</c> values is one profile along x.
/// </summary>
public static class SurfaceCalculations
{
    #region Public methods

    /// <summary>
    /// The arithmetic mean deviation Ra along x: for each of the <paramref name="rows"/> profiles of
    /// <paramref name="columns"/> heights, the mean absolute deviation from the profile's mean line; then their mean.
    /// </summary>
    /// <returns>Ra in the heights' unit; NaN when there is no height.</returns>
    public static double RaXProfile(double[] heights, int columns, int rows = 1) =>
        Profiles(heights, columns, rows).Select(profile =>
        {
            var mean = profile.Mean();
            return profile.Select(h => Math.Abs(h - mean)).Mean();
        }).DefaultIfEmpty(double.NaN).Mean();

    /// <summary>
    /// The mean peak-to-valley height Rz: the heights are cut into <paramref name="segments"/> equal sampling
    /// lengths, and the mean of their (highest − lowest) is returned. One segment gives the total height Rt.
    /// </summary>
    /// <returns>Rz in the heights' unit; NaN when there is no height.</returns>
    public static double RzProfile(double[] heights, int segments = 1) =>
        Profiles(heights, segments > 0 ? heights.Length / segments : 0, segments)
            .Select(profile => profile.Maximum() - profile.Minimum())
            .DefaultIfEmpty(double.NaN).Mean();

    #endregion Public methods

    #region Private methods

    /// <summary>The non-empty profiles of <paramref name="columns"/> heights, at most <paramref name="rows"/> of them.</summary>
    private static IEnumerable<ArraySegment<double>> Profiles(double[] heights, int columns, int rows)
    {
        if (columns <= 0)
        {
            yield break;
        }

        for (var row = 0; row < rows && (row + 1) * columns <= heights.Length; row++)
        {
            yield return new ArraySegment<double>(heights, row * columns, columns);
        }
    }

    #endregion Private methods
}
