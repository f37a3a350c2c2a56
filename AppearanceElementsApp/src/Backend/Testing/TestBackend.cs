using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Backend.Testing;

/// <summary>
/// Stand-in for the Aesthetix kernel (a host program that drives the instrument): while enabled, the device
/// and the modules skip the kernel and take their results from here, so the measurement code runs without
/// an instrument. The values are drawn at random within each metric's usual range.
/// </summary>
public static class TestBackend
{
    #region Fields

    private static readonly Random _random = new();

    #endregion

    /// <summary>Whether the simulated kernel answers in place of the real one.</summary>
    public static bool IsEnabled { get; set; }

    /// <summary>
    /// A simulated result holding a value for each of the requested metrics.
    /// </summary>
    public static AesthetixCompositeResult Take_A_Measurement(AesthetixMetricIds[] metricIds)
    {
        // Each result has its own source id, as the kernel gives it when a measurement starts
        AesthetixCompositeResult result = new() { InstrumentSn = "Aesthetix Test SN", SourceId = Guid.NewGuid().ToString("N") };

        // Ids not handled below leave their value unset. A repeated id overwrites its earlier
        // value with a new draw, and a null array throws.
        foreach (AesthetixMetricIds metricId in metricIds)
        {
            switch (metricId)
            {
                case AesthetixMetricIds.Gloss:
                    result.GlossValue = Next(0, 100);
                    break;
                case AesthetixMetricIds.VisualGloss:
                    result.VisualGlossValue = Next(0, 100);
                    break;
                case AesthetixMetricIds.Haze:
                    // Haze is drawn from 0 to 500, while most other metrics are drawn from 0 to
                    // 100.
                    result.LogHazeValue = Next(0, 500);
                    break;
                case AesthetixMetricIds.ContrastHaze:
                    result.ContrastHazeValue = Next(0, 100);
                    break;
                case AesthetixMetricIds.Sharpness:
                    result.SharpnessValue = Next(0, 100);
                    break;
                case AesthetixMetricIds.VisualContrast:
                    result.VisualContrastValue = Next(0, 100);
                    break;
                case AesthetixMetricIds.CrossCut:
                    result.CrossCutPercent = Next(0, 100);
                    break;
                case AesthetixMetricIds.Roughness:
                    result.RoughnessStd = Next(0, 10);
                    break;
                case AesthetixMetricIds.Waviness:
                    result.Waviness = Next(0, 100);
                    break;
                case AesthetixMetricIds.PciWaviness:
                    result.PciWaviness = Next(0, 10);
                    break;
                case AesthetixMetricIds.Tension:
                    result.Tension = Next(0, 30);
                    break;
                case AesthetixMetricIds.Surface:
                    // One mean per channel: R, G, B.
                    result.SurfaceRgbMean = [Next(0, 255), Next(0, 255), Next(0, 255)];
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Uniform in [min, max), rounded to two decimals, so the rounding can reach max itself. For
    /// example, 99.997 becomes 100.
    /// </summary>
    private static double Next(double min, double max) => Math.Round(min + _random.NextDouble() * (max - min), 2);
}
