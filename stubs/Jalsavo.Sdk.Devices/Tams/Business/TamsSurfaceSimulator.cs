// Part of the stand-in for the maker's device SDK: the height map a simulated TAMS device measures (long and short
// waves, fine roughness and a tilt, drawn at random for each measurement) and the waviness and roughness worked out
// from it.
namespace Jalsavo.Sdk.Devices.Tams.Business;

/// <summary>A measured height map and what was worked out from it.</summary>
/// <param name="Heights">The levelled heights, row by row [µm].</param>
/// <param name="Size">Columns and rows of the map.</param>
/// <param name="PixelSizeMm">Size of a pixel [mm].</param>
/// <param name="Sq">RMS height of the levelled map [µm].</param>
/// <param name="SqRaw">RMS height before levelling [µm].</param>
/// <param name="Sa">Mean absolute height of the levelled map [µm].</param>
/// <param name="RaX">Mean Ra of the rows [µm].</param>
/// <param name="RaY">Mean Ra of the columns [µm].</param>
/// <param name="Rsm">Mean spacing of the profile elements of the rows [mm].</param>
/// <param name="LongWave">RMS of the map smoothed over about 1 mm [µm].</param>
/// <param name="ShortWave">RMS of what the smoothing removed [µm].</param>
internal sealed record TamsSurface(float[] Heights, int Size, double PixelSizeMm, double Sq, double SqRaw, double Sa,
    double RaX, double RaY, double Rsm, double LongWave, double ShortWave);

/// <summary>Measures simulated TAMS surfaces.</summary>
internal sealed class TamsSurfaceSimulator
{
    #region Constants

    public const int Size = 512;
    public const double PixelSizeMm = 0.037;
    private const int SmoothingWindow = 27;

    #endregion

    #region Fields

    private readonly Random _random = new();
    private readonly Lock _lock = new();

    #endregion

    #region Methods

    /// <summary>Measures the next surface.</summary>
    public TamsSurface Measure()
    {
        double[] raw;
        lock (_lock)
        {
            raw = DrawSurface();
        }

        var rawMean = raw.Average();
        var levelled = Level(raw);
        var smoothed = Smooth(levelled);
        var rows = Enumerable.Range(0, Size).Select(r => levelled.AsSpan(r * Size, Size).ToArray()).ToList();
        var columns = Enumerable.Range(0, Size).Select(c => Enumerable.Range(0, Size).Select(r => levelled[r * Size + c]).ToArray()).ToList();

        return new TamsSurface(
            Heights: levelled.Select(v => (float)v).ToArray(),
            Size: Size,
            PixelSizeMm: PixelSizeMm,
            Sq: Rms(levelled),
            SqRaw: Rms(raw.Select(v => v - rawMean).ToArray()),
            Sa: levelled.Average(Math.Abs),
            RaX: rows.Average(Ra),
            RaY: columns.Average(Ra),
            Rsm: rows.Average(MeanSpacing),
            LongWave: Rms(smoothed),
            ShortWave: Rms(levelled.Select((v, i) => v - smoothed[i]).ToArray()));
    }

    private double[] DrawSurface()
    {
        var waves = Enumerable.Range(0, 8).Select(i =>
        {
            var isLong = i < 4;
            var wavelengthPx = (isLong ? 1.2 + 8.8 * _random.NextDouble() : 0.3 + 0.9 * _random.NextDouble()) / PixelSizeMm;
            var direction = Math.PI * _random.NextDouble();
            return (Amplitude: isLong ? 0.3 + 0.7 * _random.NextDouble() : 0.1 + 0.3 * _random.NextDouble(),
                Kx: Math.Cos(direction) / wavelengthPx, Ky: Math.Sin(direction) / wavelengthPx,
                Phase: 2 * Math.PI * _random.NextDouble());
        }).ToArray();
        double tiltX = 0.004 * (_random.NextDouble() - 0.5), tiltY = 0.004 * (_random.NextDouble() - 0.5);

        var heights = new double[Size * Size];
        for (var y = 0; y < Size; y++)
        {
            for (var x = 0; x < Size; x++)
            {
                var z = tiltX * x + tiltY * y + 0.03 * (_random.NextDouble() - 0.5);
                foreach (var wave in waves)
                {
                    z += wave.Amplitude * Math.Sin(2 * Math.PI * (wave.Kx * x + wave.Ky * y) + wave.Phase);
                }

                heights[y * Size + x] = z;
            }
        }

        return heights;
    }

    /// <summary>Removes the least-squares plane.</summary>
    private static double[] Level(double[] heights)
    {
        var centre = (Size - 1) / 2.0;
        var mean = heights.Average();
        double sumX = 0, sumY = 0, sumSquares = 0;
        for (var y = 0; y < Size; y++)
        {
            for (var x = 0; x < Size; x++)
            {
                var z = heights[y * Size + x] - mean;
                sumX += (x - centre) * z;
                sumY += (y - centre) * z;
            }
        }

        for (var i = 0; i < Size; i++)
        {
            sumSquares += (i - centre) * (i - centre) * Size;
        }

        double slopeX = sumX / sumSquares, slopeY = sumY / sumSquares;
        var levelled = new double[heights.Length];
        for (var y = 0; y < Size; y++)
        {
            for (var x = 0; x < Size; x++)
            {
                levelled[y * Size + x] = heights[y * Size + x] - mean - slopeX * (x - centre) - slopeY * (y - centre);
            }
        }

        return levelled;
    }

    /// <summary>A moving average over <see cref="SmoothingWindow"/> pixels along the rows, then along the columns.</summary>
    private static double[] Smooth(double[] heights)
    {
        var alongRows = new double[heights.Length];
        var result = new double[heights.Length];
        for (var line = 0; line < Size; line++)
        {
            SmoothLine(heights, alongRows, line * Size, 1);
        }

        for (var column = 0; column < Size; column++)
        {
            SmoothLine(alongRows, result, column, Size);
        }

        return result;
    }

    private static void SmoothLine(double[] source, double[] target, int start, int step)
    {
        const int half = SmoothingWindow / 2;
        for (var i = 0; i < Size; i++)
        {
            int from = Math.Max(0, i - half), to = Math.Min(Size - 1, i + half);
            double sum = 0;
            for (var j = from; j <= to; j++)
            {
                sum += source[start + j * step];
            }

            target[start + i * step] = sum / (to - from + 1);
        }
    }

    private static double Rms(double[] values) => Math.Sqrt(values.Average(v => v * v));

    private static double Ra(double[] profile)
    {
        var mean = profile.Average();
        return profile.Average(v => Math.Abs(v - mean));
    }

    /// <summary>Profile length divided by the number of upward crossings of the mean line [mm].</summary>
    private static double MeanSpacing(double[] profile)
    {
        var mean = profile.Average();
        var crossings = 0;
        for (var i = 1; i < profile.Length; i++)
        {
            if (profile[i - 1] < mean && profile[i] >= mean)
            {
                crossings++;
            }
        }

        return profile.Length * PixelSizeMm / Math.Max(1, crossings);
    }

    #endregion
}
