// Stand-in for Jalsavo.Sdk.Devices.Id.Business.MetricCalculations of the maker's device SDK: the ID metrics worked out
// from a 16-bit camera frame. Each sharpness region crosses a bright-to-dark edge of the target seen through the
// sample: its edge spread gives the line spread and the MTF (sharpness), the light just past the edge gives the
// clarity, the light in the haze bands beside the region gives the haze, and the scatter of the edge position along
// the region gives the waviness.
using Jalsavo.Sdk.Devices.Id.Models;

namespace Jalsavo.Sdk.Devices.Id.Business;

/// <summary>The ID metrics worked out from a camera frame.</summary>
public static class MetricCalculations
{
    #region Constants

    /// <summary>Spatial frequency the sharpness is read at [cycles/mm].</summary>
    private const double SharpnessFrequencyPerMm = 3;

    /// <summary>Where the clarity window starts and ends past the edge [mm].</summary>
    private const double ClarityWindowStartMm = 0.25;
    private const double ClarityWindowEndMm = 0.75;

    /// <summary>How far past the edge the haze bands start [mm], leaving out the blurred edge itself.</summary>
    private const double HazeBandOffsetMm = 0.25;

    #endregion

    #region Public methods

    /// <summary>The edge, line-spread and MTF curves of each sharpness region of the device for a frame.</summary>
    /// <param name="frame">The frame, 16 bits per pixel, row by row, as large as the device's camera frame.</param>
    /// <param name="device">The device (regions and camera size).</param>
    /// <returns>The curves, or null when the frame does not match the camera.</returns>
    public static BaseRoiData? GatherBaseRoiData(ushort[] frame, IdDevice device)
    {
        var camera = device.CameraDevice;
        if (frame is null || camera.Width <= 0 || frame.Length < camera.Width * camera.Height)
        {
            return null;
        }

        return GatherBaseRoiData(frame, camera.Width, camera.Height, device.RoiLocations, device.RoiWidth, device.RoiHeight);
    }

    /// <summary>
    /// The two haze bands of each sharpness region: beside the region (above and below a horizontal one, left and right
    /// of a vertical one), on the dark side of the edge, starting <see cref="HazeBandOffsetMm"/> past it.
    /// </summary>
    public static IReadOnlyList<(RoiRect Upper, RoiRect Lower)> GetHazeRoiOverlayBounds(RoiLocation[] roiLocations,
        int roiWidth, int roiHeight, double pixelsPerMm)
    {
        if (roiLocations is null || roiWidth <= 0 || roiHeight <= 0)
        {
            return [];
        }

        var offset = Math.Max(0, (int)Math.Round(HazeBandOffsetMm * pixelsPerMm));
        var bandLength = Math.Max(1, roiWidth / 2 - offset);
        var thickness = Math.Max(1, roiHeight / 2);
        var bands = new List<(RoiRect Upper, RoiRect Lower)>();
        foreach (var roi in roiLocations)
        {
            if (roi is null)
            {
                continue;
            }

            var half = roiWidth / 2;
            bands.Add(roi.Orientation switch
            {
                RoiOrientation.LeftRight => (new RoiRect(roi.X + half + offset, roi.Y - thickness, bandLength, thickness),
                    new RoiRect(roi.X + half + offset, roi.Y + roiHeight, bandLength, thickness)),
                RoiOrientation.RightLeft => (new RoiRect(roi.X - roiWidth, roi.Y - thickness, bandLength, thickness),
                    new RoiRect(roi.X - roiWidth, roi.Y + roiHeight, bandLength, thickness)),
                RoiOrientation.TopBottom => (new RoiRect(roi.X - roiHeight + 1 - thickness, roi.Y + half + offset, thickness, bandLength),
                    new RoiRect(roi.X + 1, roi.Y + half + offset, thickness, bandLength)),
                _ => (new RoiRect(roi.X - thickness, roi.Y - roiWidth + 1, thickness, bandLength),
                    new RoiRect(roi.X + roiHeight, roi.Y - roiWidth + 1, thickness, bandLength))
            });
        }

        return bands;
    }

    #endregion

    #region Internal methods

    /// <summary>The curves of the given regions for a frame of <paramref name="width"/> × <paramref name="height"/>.</summary>
    internal static BaseRoiData GatherBaseRoiData(ushort[] frame, int width, int height, IReadOnlyList<RoiLocation> rois,
        int roiWidth, int roiHeight)
    {
        var data = new BaseRoiData();
        foreach (var roi in rois)
        {
            var esf = SampleRegion(frame, width, height, roi, roiWidth, roiHeight);
            var lsf = LineSpread(MeanProfile(esf));
            data.RoiEsfDataList.Add(new RoiData<double[,]>(esf));
            data.RoiLsfDataList.Add(new RoiData<double[]>(lsf));
            data.RoiMtfDataList.Add(new RoiData<double[]>(Mtf(lsf)));
        }

        return data;
    }

    /// <summary>The metrics of one region from its edge spread and MTF.</summary>
    /// <param name="esf">The region's edge spread.</param>
    /// <param name="mtf">The region's MTF.</param>
    /// <param name="hazeBandMean">Mean grey value of the region's haze bands.</param>
    /// <param name="darkValue">The camera's dark level.</param>
    /// <param name="pixelsPerMm">The image scale.</param>
    internal static RegionMetrics MeasureRegion(double[,] esf, double[] mtf, double hazeBandMean, double darkValue, double pixelsPerMm)
    {
        var profile = MeanProfile(esf);
        var plateau = Math.Max(3, profile.Length * 15 / 100);
        var bright = profile.Take(plateau).Average();
        var dark = profile.Skip(profile.Length - plateau).Average();
        var range = Math.Max(1e-9, bright - darkValue);

        var edges = EdgePositions(esf, (bright + dark) / 2);
        var meanEdge = edges.Length > 0 ? edges.Average() : profile.Length / 2.0;
        var clarityFrom = (int)Math.Round(meanEdge + ClarityWindowStartMm * pixelsPerMm);
        var clarityTo = (int)Math.Round(meanEdge + ClarityWindowEndMm * pixelsPerMm);
        var tail = Enumerable.Range(clarityFrom, Math.Max(1, clarityTo - clarityFrom))
            .Select(i => profile[Math.Clamp(i, 0, profile.Length - 1)]).Average();

        var frequencyIndex = (int)Math.Round(SharpnessFrequencyPerMm * (profile.Length - 1) / pixelsPerMm);
        var sharpness = mtf.Length == 0 ? 0 : 100 * mtf[Math.Clamp(frequencyIndex, 0, mtf.Length - 1)];

        return new RegionMetrics(
            Sharpness: sharpness,
            Clarity: 100 * (1 - Math.Clamp((tail - darkValue) / range, 0, 1)),
            Haze: 100 * Math.Max(0, hazeBandMean - darkValue) / range,
            Waviness: StandardDeviation(edges) * 1000 / pixelsPerMm,
            MeanEdge: meanEdge,
            EdgePositions: edges);
    }

    /// <summary>The mean grey value of a rectangle of a frame (clamped to the frame).</summary>
    internal static double MeanOf(ushort[] frame, int width, int height, RoiRect rect)
    {
        var x0 = Math.Clamp((int)rect.X, 0, width);
        var y0 = Math.Clamp((int)rect.Y, 0, height);
        var x1 = Math.Clamp((int)(rect.X + rect.Width), 0, width);
        var y1 = Math.Clamp((int)(rect.Y + rect.Height), 0, height);
        double sum = 0;
        long count = 0;
        for (var y = y0; y < y1; y++)
        {
            for (var x = x0; x < x1; x++)
            {
                sum += frame[y * width + x];
                count++;
            }
        }

        return count == 0 ? 0 : sum / count;
    }

    #endregion

    #region Private methods

    /// <summary>The region's grey values: [line across the region, pixel along the scan].</summary>
    private static double[,] SampleRegion(ushort[] frame, int width, int height, RoiLocation roi, int roiWidth, int roiHeight)
    {
        var esf = new double[roiHeight, roiWidth];
        for (var line = 0; line < roiHeight; line++)
        {
            for (var step = 0; step < roiWidth; step++)
            {
                var (x, y) = roi.Orientation switch
                {
                    RoiOrientation.LeftRight => (roi.X + step, roi.Y + line),
                    RoiOrientation.RightLeft => (roi.X - 1 - step, roi.Y + line),
                    RoiOrientation.TopBottom => (roi.X - line, roi.Y + step),
                    _ => (roi.X + line, roi.Y - step)
                };
                esf[line, step] = frame[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
            }
        }

        return esf;
    }

    private static double[] MeanProfile(double[,] esf)
    {
        var lines = esf.GetLength(0);
        var profile = new double[esf.GetLength(1)];
        for (var step = 0; step < profile.Length; step++)
        {
            for (var line = 0; line < lines; line++)
            {
                profile[step] += esf[line, step];
            }

            profile[step] /= Math.Max(1, lines);
        }

        return profile;
    }

    /// <summary>The fall of the profile from pixel to pixel (the edge runs from bright to dark).</summary>
    private static double[] LineSpread(double[] profile)
    {
        var lsf = new double[Math.Max(0, profile.Length - 1)];
        for (var i = 0; i < lsf.Length; i++)
        {
            lsf[i] = profile[i] - profile[i + 1];
        }

        return lsf;
    }

    /// <summary>The magnitude of the line spread's discrete Fourier transform, normalised to 1 at zero frequency.</summary>
    private static double[] Mtf(double[] lsf)
    {
        var count = lsf.Length;
        var total = lsf.Sum();
        var mtf = new double[count / 2 + 1];
        if (count == 0 || Math.Abs(total) < 1e-12)
        {
            return mtf;
        }

        for (var k = 0; k < mtf.Length; k++)
        {
            double re = 0, im = 0;
            for (var n = 0; n < count; n++)
            {
                var angle = -2 * Math.PI * k * n / count;
                re += lsf[n] * Math.Cos(angle);
                im += lsf[n] * Math.Sin(angle);
            }

            mtf[k] = Math.Sqrt(re * re + im * im) / Math.Abs(total);
        }

        return mtf;
    }

    /// <summary>Where each line first falls through <paramref name="level"/> (interpolated) [px along the scan].</summary>
    private static double[] EdgePositions(double[,] esf, double level)
    {
        var edges = new List<double>();
        for (var line = 0; line < esf.GetLength(0); line++)
        {
            for (var step = 0; step < esf.GetLength(1) - 1; step++)
            {
                double a = esf[line, step], b = esf[line, step + 1];
                if (a >= level && b < level)
                {
                    edges.Add(step + (a - level) / (a - b));
                    break;
                }
            }
        }

        return [.. edges];
    }

    private static double StandardDeviation(double[] values)
    {
        if (values.Length < 2)
        {
            return 0;
        }

        var mean = values.Average();
        return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1));
    }

    #endregion
}

/// <summary>The metrics of one sharpness region.</summary>
/// <param name="Sharpness">MTF at the sharpness frequency [%].</param>
/// <param name="Clarity">Contrast kept just past the edge [%].</param>
/// <param name="Haze">Light scattered into the haze bands, relative to the bright side [%].</param>
/// <param name="Waviness">Scatter of the edge position along the region [µm].</param>
/// <param name="MeanEdge">Mean edge position along the scan [px].</param>
/// <param name="EdgePositions">The edge position of each line [px].</param>
internal sealed record RegionMetrics(double Sharpness, double Clarity, double Haze, double Waviness, double MeanEdge,
    double[] EdgePositions);
