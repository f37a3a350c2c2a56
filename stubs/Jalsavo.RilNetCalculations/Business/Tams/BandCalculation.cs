// Stand-in for Jalsavo.RilNetCalculations.Business.Tams.BandCalculation of the maker's calculation library:
// filters a TAMS height map into wavelength bands and measures the roughness of each.
using Jalsavo.RilNetCalculations.Business.Tams.Models;
using MathNet.Numerics;
using MathNet.Numerics.Statistics;

namespace Jalsavo.RilNetCalculations.Business.Tams;

/// <summary>
/// Computes the <see cref="BandResult"/> of each band of a height map: the map's spectrum is taken once, weighted by
/// each band's Gaussian filter and transformed back; Sa, RaX, RaY and RSm are then measured on the filtered map.
/// </summary>
/// <param name="heights">The heights, row after row (x fastest).</param>
/// <param name="columns">Points along x.</param>
/// <param name="rows">Points along y.</param>
/// <param name="bands">The bands to compute.</param>
/// <param name="pixelSize">The distance between points (mm), the unit of the bands' cutoffs.</param>
public class BandCalculation(double[] heights, int columns, int rows, List<BandStructure> bands, double pixelSize)
{
    #region Fields

    /// <summary>A profile element must rise this share of the profile's peak-to-valley height above and below its mean line.</summary>
    private const double HeightDiscrimination = 0.1;

    #endregion Fields

    #region Public methods

    /// <summary>Filters the map into each band and measures it.</summary>
    /// <returns>The results keyed by band name (a later band of the same name replaces an earlier one).</returns>
    public Dictionary<string, BandResult> CalculateResults()
    {
        var results = new Dictionary<string, BandResult>();
        if (columns <= 0 || rows <= 0 || heights.Length < columns * rows)
        {
            return results;
        }

        var map = new Complex32[columns, rows];
        for (var y = 0; y < rows; y++)
        {
            for (var x = 0; x < columns; x++)
            {
                map[x, y] = new Complex32((float)heights[y * columns + x], 0);
            }
        }

        var spectrum = FourierTransform.PerformForward2DFFT(map, columns, rows);
        var wavelength = Filtering.ComputeWavelengths([new double[columns], new double[rows]], columns, rows);

        foreach (var band in bands)
        {
            var bandSpectrum = (Complex32[,])spectrum.Clone();
            Filtering.Field2DGaussFilteringBis(bandSpectrum, wavelength, [columns, rows],
                band.LowCutoff, band.HighCutoff, pixelSize, band.FilterType);
            var filtered = FourierTransform.PerformInverse2DFFT(bandSpectrum, columns, rows);

            var data = new double[columns * rows];
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < columns; x++)
                {
                    data[y * columns + x] = filtered[x, y].Real;
                }
            }

            Filtering.NormalizeArray(data, data.Length);
            results[band.Name] = Measure(data, band);
        }

        return results;
    }

    #endregion Public methods

    #region Private methods

    private BandResult Measure(double[] data, BandStructure band)
    {
        var mean = data.Mean();
        return new BandResult
        {
            Sa = data.Select(h => Math.Abs(h - mean)).Mean(),
            RaX = band.RaX ? SurfaceCalculations.RaXProfile(data, columns, rows) : null,
            RaY = band.RaY ? SurfaceCalculations.RaXProfile(Transpose(data), rows, columns) : null,
            Rsm = band.RSM ? MeanElementSpacing(data) : null
        };
    }

    /// <summary>The map with x and y swapped, so that its columns become rows.</summary>
    private double[] Transpose(double[] data)
    {
        var transposed = new double[data.Length];
        for (var y = 0; y < rows; y++)
        {
            for (var x = 0; x < columns; x++)
            {
                transposed[x * rows + y] = data[y * columns + x];
            }
        }

        return transposed;
    }

    /// <summary>
    /// RSm along x: the mean distance (mm) between the starts of successive profile elements in the rows. An element
    /// starts where the profile crosses its mean line upwards and must reach a peak above and a valley below the line
    /// by <see cref="HeightDiscrimination"/> of the row's peak-to-valley height; null when no row holds two starts.
    /// </summary>
    private double? MeanElementSpacing(double[] data)
    {
        var spacings = new List<double>();
        for (var y = 0; y < rows; y++)
        {
            var profile = new ArraySegment<double>(data, y * columns, columns);
            var mean = profile.Mean();
            var threshold = HeightDiscrimination * (profile.Maximum() - profile.Minimum());

            int? lastStart = null;
            var upCrossing = -1;
            var wasHigh = false;
            var wasLow = false;
            for (var x = 0; x < columns; x++)
            {
                var height = profile[x] - mean;
                if (x > 0 && profile[x - 1] - mean < 0 && height >= 0)
                {
                    upCrossing = x;
                }

                if (height >= threshold && !wasHigh && wasLow && upCrossing >= 0)
                {
                    if (lastStart is { } start)
                    {
                        spacings.Add((upCrossing - start) * pixelSize);
                    }

                    lastStart = upCrossing;
                }

                if (height >= threshold)
                {
                    (wasHigh, wasLow) = (true, false);
                }
                else if (height <= -threshold)
                {
                    (wasHigh, wasLow) = (false, true);
                }
            }
        }

        return spacings.Count > 0 ? spacings.Mean() : null;
    }

    #endregion Private methods
}
