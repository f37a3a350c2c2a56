// Stand-in for RIL_Calculations_Wrapper.Calculation_Wrapper, the maker's native calculations wrapper: reduces a height
// map (row after row, x fastest) to its Sa, its curvature or its texture in a wavelength band.
using Jalsavo.RilNetCalculations.Business;
using Jalsavo.RilNetCalculations.Business.Tams;
using Jalsavo.RilNetCalculations.Business.Tams.Factories;
using MathNet.Numerics.LinearAlgebra;

namespace RIL_Calculations_Wrapper;

/// <summary>
/// Surface values of a height map handed over as a pointer to <c>columns × rows</c> doubles, row after row.
/// </summary>
/// <remarks>
/// The native calls pass no sampling distance, so distances are in points: the curvature is per point², and the
/// texture bands, whose cutoffs RilNet gives in millimetres, are applied at a fixed pitch of
/// <see cref="SamplePitchMm"/> millimetres per point.
/// </remarks>
public static unsafe class Calculation_Wrapper
{
    #region Types

    /// <summary>The wavelength band a texture is taken in; <see cref="NoFilter"/> takes the map as it is.</summary>
    public enum Bands
    {
        NoFilter,
        A,
        B,
        C,
        D,
        E,
        SW
    }

    #endregion Types

    #region Fields

    /// <summary>The distance between two points (mm) at which the texture bands' cutoffs are applied.</summary>
    public const double SamplePitchMm = 0.05;

    #endregion Fields

    #region Public methods

    /// <summary>The arithmetic mean height Sa: the mean absolute deviation of the heights from their mean.</summary>
    /// <returns>Sa in the heights' unit; NaN for an empty map.</returns>
    public static double SA_Calculation(double* data, int columns, int rows)
    {
        var heights = Copy(data, columns, rows);
        return SurfaceCalculations.RaXProfile(heights, heights.Length);
    }

    /// <summary>
    /// The mean curvature of the map's form: the quadratic z = a + b x + c y + d x² + e x y + f y² is fitted by least
    /// squares (x and y in points from the map's centre), and the mean curvature of that surface at the centre is
    /// returned, ((1 + c²) 2d − 2 b c e + (1 + b²) 2f) / (2 (1 + b² + c²)^1.5).
    /// </summary>
    /// <returns>The curvature in height units per point² (positive for a valley); NaN when the map has fewer than
    /// 3 × 3 points.</returns>
    public static double Curvature_Calculation(double* data, int columns, int rows)
    {
        if (columns < 3 || rows < 3)
        {
            return double.NaN;
        }

        // Normal equations of the fit, summed point by point so that large maps need no design matrix.
        var normal = Matrix<double>.Build.Dense(6, 6);
        var right = Vector<double>.Build.Dense(6);
        var terms = new double[6];
        for (var row = 0; row < rows; row++)
        {
            var y = row - (rows - 1) / 2.0;
            for (var column = 0; column < columns; column++)
            {
                var x = column - (columns - 1) / 2.0;
                var z = data[row * columns + column];
                (terms[0], terms[1], terms[2], terms[3], terms[4], terms[5]) = (1, x, y, x * x, x * y, y * y);
                for (var i = 0; i < 6; i++)
                {
                    right[i] += terms[i] * z;
                    for (var j = 0; j < 6; j++)
                    {
                        normal[i, j] += terms[i] * terms[j];
                    }
                }
            }
        }

        var fit = normal.Solve(right);
        var (b, c, d, e, f) = (fit[1], fit[2], fit[3], fit[4], fit[5]);
        return ((1 + c * c) * 2 * d - 2 * b * c * e + (1 + b * b) * 2 * f) / (2 * Math.Pow(1 + b * b + c * c, 1.5));
    }

    /// <summary>
    /// The texture of the map in a band: the map is filtered by RilNet into the band of the same letter among its
    /// wave-scan bands (<see cref="Bands.SW"/> is its short-wave band), and the Sa of what remains is returned.
    /// </summary>
    /// <returns>The band's Sa in the heights' unit; NaN for an empty map.</returns>
    public static double Texture_Calculation(double* data, int columns, int rows, Bands band)
    {
        if (band == Bands.NoFilter)
        {
            return SA_Calculation(data, columns, rows);
        }

        var bandName = band == Bands.SW ? "Band Shortwave" : "Band " + band;
        var bandStructure = BandConfigurations.WavescanBands().Single(b => b.Name == bandName);
        var results = new BandCalculation(Copy(data, columns, rows), columns, rows, [bandStructure], SamplePitchMm)
            .CalculateResults();
        return results.TryGetValue(bandName, out var result) ? result.Sa : double.NaN;
    }

    #endregion Public methods

    #region Private methods

    /// <summary>The map's <c>columns × rows</c> heights as an array (none when a size is not positive).</summary>
    private static double[] Copy(double* data, int columns, int rows)
    {
        var heights = new double[Math.Max(0, columns) * Math.Max(0, rows)];
        new ReadOnlySpan<double>(data, heights.Length).CopyTo(heights);
        return heights;
    }

    #endregion Private methods
}
