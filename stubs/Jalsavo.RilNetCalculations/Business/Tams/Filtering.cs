// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.Filtering of the maker's calculation library:
// Gaussian wavelength filters applied to the 2D spectrum of a height map.
using MathNet.Numerics;

namespace Jalsavo.RilNetCalculations.Business.Tams;

/// <summary>
/// Gaussian filtering of a map's spectrum between cutoff wavelengths. A Gaussian profile filter passes half of the
/// amplitude at its cutoff wavelength λc: the part kept above λc is exp(−π (α λc / λ)²) with α = √(ln 2 / π),
/// the part kept below it is the rest.
/// </summary>
public static class Filtering
{
    #region Fields

    private static readonly double _alpha = Math.Sqrt(Math.Log(2) / Math.PI);

    #endregion Fields

    #region Public methods

    /// <summary>
    /// Fills <paramref name="wavelength"/>[0] with the wavelength (in points) of each x frequency index of an FFT of
    /// <paramref name="dimX"/> points, and [1] likewise for y. Index k above half the length stands for the negative
    /// frequency length − k; index 0 (the mean) has an infinite wavelength.
    /// </summary>
    /// <returns>The array passed in, filled.</returns>
    public static double[][] ComputeWavelengths(double[][] wavelength, int dimX, int dimY)
    {
        FillWavelengths(wavelength[0], dimX);
        FillWavelengths(wavelength[1], dimY);
        return wavelength;
    }

    /// <summary>
    /// Weights the spectrum in place by a Gaussian filter of the given type: "hpf" keeps wavelengths above
    /// <paramref name="lowCutoff"/>, "lpf" keeps those below <paramref name="highCutoff"/>, "bpf" keeps those between.
    /// </summary>
    /// <param name="dataFft">The spectrum, indexed [x, y].</param>
    /// <param name="wavelength">The wavelengths in points from <see cref="ComputeWavelengths"/>.</param>
    /// <param name="dims">The map's size as { dimX, dimY }.</param>
    /// <param name="lowCutoff">The shortest wavelength kept, in the cutoff unit.</param>
    /// <param name="highCutoff">The longest wavelength kept, in the cutoff unit.</param>
    /// <param name="cutOffRatio">Cutoff units per point, i.e. the pixel size (mm).</param>
    /// <param name="filterType">"hpf", "lpf" or "bpf" (any case).</param>
    public static void Field2DGaussFilteringBis(Complex32[,] dataFft, double[][] wavelength, int[] dims,
        double lowCutoff, double highCutoff, double cutOffRatio, string filterType)
    {
        var type = filterType.ToLowerInvariant();
        if (type is not ("hpf" or "lpf" or "bpf"))
        {
            throw new ArgumentException("Unknown filter type: " + filterType, nameof(filterType));
        }

        for (var x = 0; x < dims[0]; x++)
        {
            var fx = 1 / wavelength[0][x];
            for (var y = 0; y < dims[1]; y++)
            {
                var fy = 1 / wavelength[1][y];
                var lambda = cutOffRatio / Math.Sqrt(fx * fx + fy * fy);
                var weight = type switch
                {
                    "hpf" => KeptAbove(lambda, lowCutoff),
                    "lpf" => 1 - KeptAbove(lambda, highCutoff),
                    _ => KeptAbove(lambda, lowCutoff) * (1 - KeptAbove(lambda, highCutoff))
                };
                dataFft[x, y] *= (float)weight;
            }
        }
    }

    /// <summary>Divides every value by <paramref name="count"/>, the scaling an unscaled inverse FFT leaves.</summary>
    public static void NormalizeArray(double[] data, double count)
    {
        for (var i = 0; i < data.Length; i++)
        {
            data[i] /= count;
        }
    }

    #endregion Public methods

    #region Private methods

    private static void FillWavelengths(double[] wavelengths, int length)
    {
        for (var k = 0; k < length; k++)
        {
            var index = Math.Min(k, length - k);
            wavelengths[k] = index == 0 ? double.PositiveInfinity : (double)length / index;
        }
    }

    /// <summary>The part of a wavelength <paramref name="lambda"/> a Gaussian filter keeps above <paramref name="cutoff"/>.</summary>
    private static double KeptAbove(double lambda, double cutoff)
    {
        var ratio = _alpha * cutoff / lambda;
        return Math.Exp(-Math.PI * ratio * ratio);
    }

    #endregion Private methods
}
