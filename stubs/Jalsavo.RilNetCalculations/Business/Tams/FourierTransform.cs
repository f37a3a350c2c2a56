// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.FourierTransform of the maker's calculation library:
// the 2D discrete Fourier transform of a height map, done as 1D transforms of MathNet.Numerics along x and y.
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace Jalsavo.RilNetCalculations.Business.Tams;

/// <summary>
/// Unscaled 2D Fourier transforms of maps indexed [x, y]. A forward and an inverse transform in a row
/// multiply the map by its number of points; <see cref="Filtering.NormalizeArray"/> divides it out again.
/// </summary>
public static class FourierTransform
{
    #region Public methods

    /// <summary>Transforms a map of <paramref name="dimX"/> × <paramref name="dimY"/> points into its spectrum.</summary>
    /// <returns>A new array holding the spectrum, indexed [x frequency, y frequency].</returns>
    public static Complex32[,] PerformForward2DFFT(Complex32[,] data, int dimX, int dimY) =>
        Transform2D(data, dimX, dimY, Fourier.Forward);

    /// <summary>Transforms a spectrum of <paramref name="dimX"/> × <paramref name="dimY"/> points back into a map.</summary>
    /// <returns>A new array holding the map (not scaled by 1 / points), indexed [x, y].</returns>
    public static Complex32[,] PerformInverse2DFFT(Complex32[,] data, int dimX, int dimY) =>
        Transform2D(data, dimX, dimY, Fourier.Inverse);

    #endregion Public methods

    #region Private methods

    private static Complex32[,] Transform2D(Complex32[,] data, int dimX, int dimY,
        Action<Complex32[], FourierOptions> transform)
    {
        var result = (Complex32[,])data.Clone();
        TransformLines(result, dimX, dimY, alongX: true, transform);
        TransformLines(result, dimY, dimX, alongX: false, transform);
        return result;
    }

    /// <summary>Transforms each of the <paramref name="count"/> lines of <paramref name="length"/> points along x or y in place.</summary>
    private static void TransformLines(Complex32[,] data, int length, int count, bool alongX,
        Action<Complex32[], FourierOptions> transform)
    {
        var line = new Complex32[length];
        for (var j = 0; j < count; j++)
        {
            for (var i = 0; i < length; i++)
            {
                line[i] = alongX ? data[i, j] : data[j, i];
            }

            transform(line, FourierOptions.NoScaling);
            for (var i = 0; i < length; i++)
            {
                if (alongX)
                {
                    data[i, j] = line[i];
                }
                else
                {
                    data[j, i] = line[i];
                }
            }
        }
    }

    #endregion Private methods
}
