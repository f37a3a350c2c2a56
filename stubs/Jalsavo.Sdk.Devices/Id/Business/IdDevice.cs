// Stand-in for Jalsavo.Sdk.Devices.Id.Business.IdDevice of the maker's device SDK: an ID device (inline, mini or mock),
// simulated. Its camera sees a simulated sample (IdSampleSimulator); "tare" records the picture without a sample,
// "measure" works out sharpness, clarity, transmission, haze and waviness per region (MetricCalculations), and the
// live view streams the camera picture.
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Commands;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Imaging;
using Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies;
using Jalsavo.Sdk.Devices.Id.Business.Configuration;
using Jalsavo.Sdk.Devices.Id.Business.Converters;
using Jalsavo.Sdk.Devices.Id.Models;
using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Id.Business;

/// <summary>A simulated ID device.</summary>
public sealed class IdDevice : Device
{
    #region Constants

    private const string DefaultSource = "default";
    private const double TargetExposureLevel = 0.85 * IdSampleSimulator.FullScale;
    private const int TareMtfPoints = 10;

    #endregion

    #region Fields

    private readonly IdSampleSimulator _simulator = new();
    private readonly IdMeasurementComponentToResultConverter _converter = new();
    private IdDeviceConfiguration _configuration = new();
    private RoiLocation[] _roiLocations;
    private double _exposure = 1;
    private IdTare? _tare;
    private int _measurementIndex;

    #endregion

    #region Constructors

    /// <summary>Makes a device with the default geometry; the SDK connects it.</summary>
    public IdDevice()
    {
        _roiLocations = _configuration.RoiLocations.Select(RoiLocation.FromRow).ToArray();
        CameraDevice.Width = IdSampleSimulator.Width;
        CameraDevice.Height = IdSampleSimulator.Height;
    }

    #endregion

    #region Properties

    /// <summary>The device's camera.</summary>
    public CameraDevice CameraDevice { get; } = new();

    /// <summary>The sharpness regions (the horizontal ones first).</summary>
    public RoiLocation[] RoiLocations => _roiLocations;

    /// <summary>The transmission regions: X, Y; the last one is the dark reference.</summary>
    public int[][] TransmissionRoiLocations => _configuration.TransmissionRoiLocations;

    /// <summary>The measurement area: X, Y, width, height [px].</summary>
    public double[] MeasurementAreaSizeData => _configuration.MeasurementAreaSizeData;

    /// <summary>Length of a sharpness region along its scan [px].</summary>
    public int RoiWidth => _configuration.RoiWidth;

    /// <summary>Width of a sharpness region across its scan [px].</summary>
    public int RoiHeight => _configuration.RoiHeight;

    /// <summary>Side of a transmission region [px].</summary>
    public int TransmissionRoiSize => _configuration.TransmissionRoiSize;

    /// <summary>Image scale [px/mm].</summary>
    public double PixelsPerMm => _configuration.PixelsPerMm;

    #endregion

    #region Device

    /// <inheritdoc/>
    internal override Task Connect(IReadOnlyList<DeviceOperationParameter> parameters)
    {
        CameraDevice.ConnectionType = CommandParameters.GetOrDefault(parameters, "connectionType", "connect", CameraConnectionType.Unknown);
        CameraDevice.Status = CameraDevice.Open;
        IsConnected = true;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public override Task Disconnect()
    {
        IsConnected = false;
        CameraDevice.Status = CameraDevice.Closed;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    internal override Task ExecuteCommand(string command, IReadOnlyList<DeviceOperationParameter> parameters) =>
        throw new NotSupportedException($"An ID device has no command '{command}'.");

    /// <summary>
    /// "tare": records the picture without a sample (haze, MTF, edges and transmission per region) and returns it;
    /// "measure": measures the sample in the light path. Arguments of "measure": includeAttachments (keep the camera
    /// picture), align (centre the regions on the edges), expose (set the exposure first), imagesPerSample (frames
    /// averaged).
    /// </summary>
    public override Task<MeasurementComponent> ExecuteMeasurement(string measurement,
        IReadOnlyList<DeviceOperationParameter>? parameters = null)
    {
        EnsureConnected();
        return measurement switch
        {
            "tare" => Task.Run(Tare),
            "measure" => Task.Run(() => Measure(parameters)),
            _ => throw new NotSupportedException($"An ID device has no measurement '{measurement}'.")
        };
    }

    #endregion

    #region Camera

    /// <summary>Takes one frame: 16 bits per pixel, little-endian, row by row.</summary>
    /// <param name="sourceKey">The image source ("default").</param>
    /// <param name="region">Optional crop: X, Y, width, height [px].</param>
    /// <param name="exposureScale">Exposure relative to the device's current exposure.</param>
    public Task<(byte[] RawData, DateTimeOffset CapturedAt)> GetImage(string sourceKey = DefaultSource, int[]? region = null,
        double exposureScale = 1.0)
    {
        EnsureConnected();
        EnsureSource(sourceKey);
        int x = 0, y = 0, width = IdSampleSimulator.Width, height = IdSampleSimulator.Height;
        if (region is not null)
        {
            if (region.Length != 4 || region[0] < 0 || region[1] < 0 || region[2] <= 0 || region[3] <= 0 ||
                region[0] + region[2] > width || region[1] + region[3] > height)
            {
                throw new ArgumentException("The crop must be X, Y, width, height inside the frame.", nameof(region));
            }

            (x, y, width, height) = (region[0], region[1], region[2], region[3]);
        }

        return Task.Run(() =>
        {
            var frame = _simulator.Render(_simulator.Current, _exposure * exposureScale, 1);
            var raw = new byte[width * height * 2];
            for (var row = 0; row < height; row++)
            {
                for (var column = 0; column < width; column++)
                {
                    BinaryPrimitives.WriteUInt16LittleEndian(raw.AsSpan((row * width + column) * 2),
                        frame[(y + row) * IdSampleSimulator.Width + x + column]);
                }
            }

            return (raw, DateTimeOffset.Now);
        });
    }

    /// <summary>Streams the camera picture (8-bit grey BMP files) about ten times a second until cancelled or disconnected.</summary>
    public async IAsyncEnumerable<(byte[] EncodedImage, int Width, int Height)> StreamImages(string sourceKey = DefaultSource,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        EnsureConnected();
        EnsureSource(sourceKey);
        while (IsConnected)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var frame = await Task.Run(() => _simulator.Render(_simulator.Current, _exposure, 1), cancellationToken);
            yield return (GreyBitmap.Encode(To8Bit(frame), IdSampleSimulator.Width, IdSampleSimulator.Height),
                IdSampleSimulator.Width, IdSampleSimulator.Height);
            await Task.Delay(100, cancellationToken);
        }
    }

    #endregion

    #region Configuration

    /// <summary>Writes the device's geometry to a JSON file.</summary>
    public Task ExportConfigurationAsync(string path) =>
        File.WriteAllTextAsync(path, JsonConvert.SerializeObject(_configuration, Formatting.Indented));

    /// <summary>Reads the device's geometry from a JSON file written by <see cref="ExportConfigurationAsync"/>.</summary>
    /// <exception cref="InvalidDataException">The file holds no valid geometry.</exception>
    public async Task ImportConfigurationAsync(string path)
    {
        IdDeviceConfiguration? configuration;
        try
        {
            configuration = JsonConvert.DeserializeObject<IdDeviceConfiguration>(await File.ReadAllTextAsync(path));
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException($"'{path}' is not an ID configuration: {exception.Message}", exception);
        }

        if (configuration is null)
        {
            throw new InvalidDataException($"'{path}' is empty.");
        }

        configuration.Validate(IdSampleSimulator.Width, IdSampleSimulator.Height);
        _configuration = configuration;
        _roiLocations = configuration.RoiLocations.Select(RoiLocation.FromRow).ToArray();
        _tare = null;
    }

    #endregion

    #region Measurements

    private MeasurementComponent Tare()
    {
        var frame = _simulator.Render(IdSample.None, _exposure, 1);
        var regions = MeasureRegions(frame, _roiLocations);
        _tare = new IdTare(
            Haze: regions.Select(r => r.Metrics.Haze).ToArray(),
            Mtf: regions.Select(r => r.Mtf.Take(TareMtfPoints).ToArray()).ToArray(),
            Edges: regions.Select(r => r.Metrics.EdgePositions).ToArray(),
            Transmission: TransmissionMeans(frame),
            Exposure: _exposure);

        var dto = NewResult();
        FillGeometry(dto, _roiLocations);
        return ToComponent(dto);
    }

    private MeasurementComponent Measure(IReadOnlyList<DeviceOperationParameter>? parameters)
    {
        var includeAttachments = CommandParameters.GetOrDefault(parameters, "includeAttachments", "measure", false);
        var align = CommandParameters.GetOrDefault(parameters, "align", "measure", false);
        var expose = CommandParameters.GetOrDefault(parameters, "expose", "measure", false);
        var imagesPerSample = Math.Max(1, CommandParameters.GetOrDefault(parameters, "imagesPerSample", "measure", 1));

        var sample = _simulator.Current;
        if (expose)
        {
            _exposure = AutoExposure(sample);
        }

        var frame = _simulator.Render(sample, _exposure, imagesPerSample);
        var rois = align ? Align(frame, _roiLocations) : _roiLocations;
        var regions = MeasureRegions(frame, rois);
        var haze = regions.Select((r, i) => Math.Max(0, r.Metrics.Haze - (_tare?.Haze.ElementAtOrDefault(i) ?? 0))).ToList();
        var sharpness = regions.Select(r => r.Metrics.Sharpness).ToList();
        var clarity = regions.Select(r => r.Metrics.Clarity).ToList();
        var waviness = regions.Select(r => r.Metrics.Waviness).ToList();
        var horizontal = rois.Select(r => r.Orientation is RoiOrientation.LeftRight or RoiOrientation.RightLeft).ToList();
        var transmissions = Transmissions(frame);
        var total = transmissions.Count > 0 ? transmissions.Average() : 0;
        var diffuse = total * haze.DefaultIfEmpty(0).Average() / 100;

        var dto = NewResult();
        (dto.Sharpness, dto.Sh, dto.Sv) = Means(sharpness, horizontal);
        dto.RoiSharpnessValues = sharpness;
        (dto.Clarity, dto.Ch, dto.Cv) = Means(clarity, horizontal);
        dto.RoiClarityValues = clarity;
        (dto.Haze, dto.Hh, dto.Hv) = Means(haze, horizontal);
        dto.RoiHazeValues = haze;
        (dto.Waviness, dto.Wh, dto.Wv) = Means(waviness, horizontal);
        dto.RoiWavinessValues = waviness;
        dto.TotalTransmission = total;
        dto.DiffuseTransmission = diffuse;
        dto.VisualTransmission = total - diffuse;
        dto.RoiTransmissionValues = transmissions;
        dto.AutoExposure = expose;
        dto.AutoAlignment = align;
        FillGeometry(dto, rois);
        if (includeAttachments)
        {
            dto.Image = GreyBitmap.Encode(To8Bit(frame), IdSampleSimulator.Width, IdSampleSimulator.Height);
        }

        _simulator.NextSample();
        return ToComponent(dto);
    }

    private List<(RegionMetrics Metrics, double[] Mtf)> MeasureRegions(ushort[] frame, RoiLocation[] rois)
    {
        const int width = IdSampleSimulator.Width, height = IdSampleSimulator.Height;
        var curves = MetricCalculations.GatherBaseRoiData(frame, width, height, rois, RoiWidth, RoiHeight);
        var bands = MetricCalculations.GetHazeRoiOverlayBounds(rois, RoiWidth, RoiHeight, PixelsPerMm);
        return rois.Select((_, i) =>
        {
            var hazeMean = (MetricCalculations.MeanOf(frame, width, height, bands[i].Upper) +
                            MetricCalculations.MeanOf(frame, width, height, bands[i].Lower)) / 2;
            var mtf = curves.RoiMtfDataList[i].Data;
            return (MetricCalculations.MeasureRegion(curves.RoiEsfDataList[i].Data, mtf, hazeMean,
                IdSampleSimulator.DarkValue, PixelsPerMm), mtf);
        }).ToList();
    }

    /// <summary>Moves each region along its scan so that the edge sits in its middle.</summary>
    private RoiLocation[] Align(ushort[] frame, RoiLocation[] rois)
    {
        var regions = MeasureRegions(frame, rois);
        return rois.Select((roi, i) =>
        {
            var shift = (int)Math.Round(regions[i].Metrics.MeanEdge - RoiWidth / 2.0);
            return roi.Orientation switch
            {
                RoiOrientation.LeftRight => new RoiLocation { X = roi.X + shift, Y = roi.Y, Orientation = roi.Orientation },
                RoiOrientation.RightLeft => new RoiLocation { X = roi.X - shift, Y = roi.Y, Orientation = roi.Orientation },
                RoiOrientation.TopBottom => new RoiLocation { X = roi.X, Y = roi.Y + shift, Orientation = roi.Orientation },
                _ => new RoiLocation { X = roi.X, Y = roi.Y - shift, Orientation = roi.Orientation }
            };
        }).ToArray();
    }

    /// <summary>The exposure that brings the bright field of the sample to <see cref="TargetExposureLevel"/>.</summary>
    private double AutoExposure(IdSample sample)
    {
        var level = TransmissionMeans(_simulator.Render(sample, _exposure, 1)).FirstOrDefault();
        var signal = level - IdSampleSimulator.DarkValue;
        return signal <= 0
            ? _exposure
            : Math.Clamp(_exposure * (TargetExposureLevel - IdSampleSimulator.DarkValue) / signal, 0.1, 10);
    }

    /// <summary>Mean grey value of each transmission region but the last (the dark reference).</summary>
    private double[] TransmissionMeans(ushort[] frame) => TransmissionRoiLocations.SkipLast(1)
        .Select(row => MetricCalculations.MeanOf(frame, IdSampleSimulator.Width, IdSampleSimulator.Height,
            new RoiRect(row[0], row[1], TransmissionRoiSize, TransmissionRoiSize)))
        .ToArray();

    /// <summary>Transmission per region [%], against the tare (or the nominal light level without one).</summary>
    private List<double> Transmissions(ushort[] frame) => TransmissionMeans(frame).Select((mean, i) =>
    {
        var reference = _tare is { } tare && i < tare.Transmission.Length
            ? (tare.Transmission[i] - IdSampleSimulator.DarkValue) * _exposure / tare.Exposure
            : IdSampleSimulator.SourceLevel * _exposure;
        return reference <= 0 ? 0 : 100 * (mean - IdSampleSimulator.DarkValue) / reference;
    }).ToList();

    private IdCompositeResultDto NewResult() => new()
    {
        InstrumentSn = SerialNumber,
        DateCreated = DateTime.Now,
        MeasurementIndex = Interlocked.Increment(ref _measurementIndex)
    };

    private void FillGeometry(IdCompositeResultDto dto, RoiLocation[] rois)
    {
        dto.RoiLocations = rois.Select(r => r.ToRow()).ToArray();
        dto.TransmissionRoiLocations = TransmissionRoiLocations.Select(row => row.ToArray()).ToArray();
        dto.MeasurementAreaSizeData = [.. MeasurementAreaSizeData];
        dto.ImageCropData = [0, 0, IdSampleSimulator.Width, IdSampleSimulator.Height];
        dto.RoiHeight = RoiHeight;
        dto.TransmissionRoiSize = TransmissionRoiSize;
        dto.PixelsPerMm = PixelsPerMm;
        dto.DarkValue = IdSampleSimulator.DarkValue;
        if (_tare is { } tare)
        {
            dto.RoiHazeTareData = tare.Haze;
            dto.RoiSharpnessTareData = tare.Mtf;
            dto.RoiWavinessTareData = tare.Edges;
            dto.RoiTransmissionTareData = tare.Transmission;
        }
    }

    private MeasurementComponent ToComponent(IdCompositeResultDto dto)
    {
        var component = _converter.ConvertToMeasurementComponent(dto);
        component.Source = new MeasurementSource { DeviceIdentifier = SerialNumber };
        return component;
    }

    /// <summary>The mean over all regions, over the horizontal ones and over the vertical ones.</summary>
    private static (double? All, double? Horizontal, double? Vertical) Means(List<double> values, List<bool> horizontal)
    {
        static double? Mean(IEnumerable<double> part) => part.Any() ? part.Average() : null;
        return (Mean(values), Mean(values.Where((_, i) => horizontal[i])), Mean(values.Where((_, i) => !horizontal[i])));
    }

    private static byte[] To8Bit(ushort[] frame) => frame.Select(v => (byte)(v >> 4)).ToArray();

    private static void EnsureSource(string sourceKey)
    {
        if (!string.Equals(sourceKey, DefaultSource, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"An ID device has no image source '{sourceKey}'.", nameof(sourceKey));
        }
    }

    #endregion

    #region Nested types

    /// <summary>What a tare recorded.</summary>
    private sealed record IdTare(double[] Haze, double[][] Mtf, double[][] Edges, double[] Transmission, double Exposure);

    #endregion
}
