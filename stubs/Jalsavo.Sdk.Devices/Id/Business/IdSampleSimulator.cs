// Part of the stand-in for the maker's device SDK: the simulated camera picture of an ID device. The camera looks
// through the sample at a bright field with a dark square target; the sample blurs and shifts the target's edges,
// makes them wavy, scatters light into the dark square (haze) and dims the field (transmission).
namespace Jalsavo.Sdk.Devices.Id.Business;

/// <summary>What the simulated sample does to the picture.</summary>
/// <param name="BlurSigma">Blur of the edges [px].</param>
/// <param name="Haze">Share of the light scattered into the dark square.</param>
/// <param name="Transmission">Share of the light passing the sample.</param>
/// <param name="EdgeWaviness">Amplitude of the edge waviness [px].</param>
/// <param name="OffsetX">Shift of the target [px].</param>
/// <param name="OffsetY">Shift of the target [px].</param>
internal readonly record struct IdSample(double BlurSigma, double Haze, double Transmission, double EdgeWaviness,
    double OffsetX, double OffsetY)
{
    /// <summary>No sample in the light path: what a tare sees.</summary>
    public static IdSample None => new(1.0, 0, 1, 0, 0, 0);
}

/// <summary>Renders the 16-bit camera frames of a simulated ID device.</summary>
internal sealed class IdSampleSimulator
{
    #region Constants

    public const int Width = 1600;
    public const int Height = 1200;
    public const int FullScale = 4095;
    public const int DarkValue = 64;

    /// <summary>Grey level of the bright field without a sample at exposure 1.</summary>
    public const double SourceLevel = 3600;

    private const int TargetLeft = 534;
    private const int TargetTop = 334;
    private const int TargetSize = 532;
    private const double ScatterLength = 120;
    private const double WavePeriod = 150;
    private const double NoiseSigma = 6;

    #endregion

    #region Fields

    private readonly Random _random = new();
    private readonly Lock _lock = new();

    #endregion

    #region Properties

    /// <summary>The sample in the light path now.</summary>
    public IdSample Current { get; private set; }

    #endregion

    #region Constructors

    public IdSampleSimulator()
    {
        NextSample();
    }

    #endregion

    #region Methods

    /// <summary>Puts the next (random) sample into the light path.</summary>
    public void NextSample()
    {
        lock (_lock)
        {
            Current = new IdSample(
                BlurSigma: 1.5 + 2.5 * _random.NextDouble(),
                Haze: 0.01 + 0.07 * _random.NextDouble(),
                Transmission: 0.6 + 0.35 * _random.NextDouble(),
                EdgeWaviness: 2.5 * _random.NextDouble(),
                OffsetX: _random.Next(-15, 16),
                OffsetY: _random.Next(-15, 16));
        }
    }

    /// <summary>Renders a frame (16 bits per pixel, row by row).</summary>
    /// <param name="sample">The sample in the light path.</param>
    /// <param name="exposure">Exposure, 1 being nominal.</param>
    /// <param name="averagedFrames">Number of frames averaged (lowers the noise).</param>
    public ushort[] Render(IdSample sample, double exposure, int averagedFrames)
    {
        var frame = new ushort[Width * Height];
        var bright = SourceLevel * sample.Transmission * exposure;
        var scale = Math.Max(0.05, sample.BlurSigma / 1.81);
        var noise = NoiseSigma / Math.Sqrt(Math.Max(1, averagedFrames));
        double left = TargetLeft + sample.OffsetX, top = TargetTop + sample.OffsetY;
        double right = left + TargetSize, bottom = top + TargetSize;
        var columnWaves = Enumerable.Range(0, Width)
            .Select(x => sample.EdgeWaviness * Math.Sin(2 * Math.PI * x / WavePeriod + 1)).ToArray();

        lock (_lock)
        {
            for (var y = 0; y < Height; y++)
            {
                var wave = sample.EdgeWaviness * Math.Sin(2 * Math.PI * y / WavePeriod);
                double rowLeft = left + wave, rowRight = right + wave;
                for (var x = 0; x < Width; x++)
                {
                    double columnTop = top + columnWaves[x], columnBottom = bottom + columnWaves[x];
                    var inside = Step((x - rowLeft) / scale) * Step((rowRight - x) / scale) *
                                 Step((y - columnTop) / scale) * Step((columnBottom - y) / scale);
                    var depth = Math.Max(0, Math.Min(Math.Min(x - rowLeft, rowRight - x), Math.Min(y - columnTop, columnBottom - y)));
                    var scatter = sample.Haze * bright * Math.Exp(-depth / ScatterLength);
                    var value = DarkValue + bright * (1 - inside) + scatter * inside + noise * Gaussian();
                    frame[y * Width + x] = (ushort)Math.Clamp(Math.Round(value), 0, FullScale);
                }
            }
        }

        return frame;
    }

    /// <summary>A smooth step from 0 to 1 around t = 0 (logistic).</summary>
    private static double Step(double t) => t switch
    {
        > 30 => 1,
        < -30 => 0,
        _ => 1 / (1 + Math.Exp(-t))
    };

    private double Gaussian()
    {
        var u1 = 1 - _random.NextDouble();
        var u2 = _random.NextDouble();
        return Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
    }

    #endregion
}
