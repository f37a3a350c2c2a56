// Stand-in for Jalsavo.Sdk.Devices.Tams.Business.TamsDevice of the maker's device SDK: a TAMS device (reached at
// <serial>.local:26000), simulated. It takes the commands the app sends (led, liveview, autoexpose, database,
// calibration, surfacetype, focus, fringe), the calibrations "surface", "screen" and "gloss", and the measurement
// "measure", which measures a simulated surface (TamsSurfaceSimulator).
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Commands;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Imaging;
using Jalsavo.Sdk.Devices.Business.Models;
using Jalsavo.Sdk.Devices.Tams.Business.Converters;
using Jalsavo.Sdk.Devices.Tams.Models;

namespace Jalsavo.Sdk.Devices.Tams.Business;

/// <summary>A simulated TAMS device.</summary>
public sealed class TamsDevice : Device
{
    #region Constants

    /// <summary>The port a TAMS device listens on.</summary>
    internal const int Port = 26000;

    private static readonly string[] _calibrations = ["surface", "screen", "gloss"];

    #endregion

    #region Fields

    private readonly TamsSurfaceSimulator _surfaces = new();
    private readonly TamsMeasurementComponentToResultConverter _converter = new();
    private readonly Dictionary<string, DateTimeOffset> _calibrationDates = new(StringComparer.OrdinalIgnoreCase);
    private string _surfaceType = "HighGloss";
    private int _measurementIndex;

    #endregion

    #region Properties

    /// <summary>The link to the device and its live picture.</summary>
    public TamsCommunication TamsCommunications { get; } = new();

    /// <summary>When each calibration step was last run, as the device reported it on the last "calibration" command.</summary>
    internal IReadOnlyDictionary<string, DateTimeOffset> CalibrationDates { get; private set; } = new Dictionary<string, DateTimeOffset>();

    /// <summary>When the device's measurement database was last read ("database" command).</summary>
    internal DateTimeOffset? DatabaseReadAt { get; private set; }

    #endregion

    #region Device

    /// <inheritdoc/>
    internal override Task Connect(IReadOnlyList<DeviceOperationParameter> parameters)
    {
        if (!TamsDeviceScanner.IsTamsSerialNumber(SerialNumber))
        {
            throw new InvalidOperationException($"'{SerialNumber}' is not a TAMS serial number (RTS and 7 digits).");
        }

        IsConnected = true;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public override Task Disconnect()
    {
        TamsCommunications.SetLiveView(false);
        TamsCommunications.SetLed(false);
        IsConnected = false;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    internal override Task ExecuteCommand(string command, IReadOnlyList<DeviceOperationParameter> parameters)
    {
        EnsureConnected();
        switch (command)
        {
            case "led":
                TamsCommunications.SetLed(CommandParameters.Get<bool>(parameters, "state", command));
                break;
            case "liveview":
                TamsCommunications.SetLiveView(CommandParameters.Get<bool>(parameters, "state", command));
                break;
            case "autoexpose":
                TamsCommunications.AutoExpose();
                break;
            case "database":
                DatabaseReadAt = DateTimeOffset.Now;
                break;
            case "calibration":
                lock (_calibrationDates)
                {
                    CalibrationDates = new Dictionary<string, DateTimeOffset>(_calibrationDates, StringComparer.OrdinalIgnoreCase);
                }

                break;
            case "surfacetype":
                _surfaceType = CommandParameters.Get<string>(parameters, "state", command);
                break;
            case "focus":
                TamsCommunications.SetFocus(CommandParameters.Get<TamsCommunication.SUBTYPE>(parameters, "state", command));
                break;
            case "fringe":
                TamsCommunications.SetFringePattern(CommandParameters.Get<int>(parameters, "state", command));
                break;
            default:
                throw new NotSupportedException($"A TAMS device has no command '{command}'.");
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    internal override Task ExecuteCalibration(string state)
    {
        EnsureConnected();
        if (!_calibrations.Contains(state, StringComparer.OrdinalIgnoreCase))
        {
            throw new NotSupportedException($"A TAMS device has no calibration '{state}'.");
        }

        lock (_calibrationDates)
        {
            _calibrationDates[state] = DateTimeOffset.Now;
        }

        return Task.CompletedTask;
    }

    /// <summary>"measure": measures the surface under the device and returns the TAMS result as a component tree.</summary>
    public override Task<MeasurementComponent> ExecuteMeasurement(string measurement,
        IReadOnlyList<DeviceOperationParameter>? parameters = null)
    {
        EnsureConnected();
        if (measurement != "measure")
        {
            throw new NotSupportedException($"A TAMS device has no measurement '{measurement}'.");
        }

        return Task.Run(Measure);
    }

    #endregion

    #region Private methods

    private MeasurementComponent Measure()
    {
        var surface = _surfaces.Measure();
        var heights = surface.Heights;
        var dto = new TamsCompositeResultDto
        {
            ModuleId = _surfaceType,
            ResultType = "Single",
            InstrumentSn = SerialNumber,
            DateCreated = DateTime.Now,
            MeasurementIndex = Interlocked.Increment(ref _measurementIndex),
            Waviness = (float)surface.Sq,
            Waviness_Raw = (float)surface.SqRaw,
            LongWave = (float)surface.LongWave,
            ShortWave = (float)surface.ShortWave,
            Sa_E = (float)surface.Sa,
            RaX_E = (float)surface.RaX,
            RaY_E = (float)surface.RaY,
            RSM_E = (float)surface.Rsm,
            MapPlotData = new _3DPlotData(heights)
            {
                Columns = surface.Size,
                Rows = surface.Size,
                PixelSizeX = surface.PixelSizeMm,
                PixelSizeY = surface.PixelSizeMm,
                MinValue = heights.Min(),
                MaxValue = heights.Max(),
                DataUnit = 1,
                NumericType = 0,
                AlgoType = 0,
                CropOccured = false
            },
            SurfaceImage = GreyBitmap.Encode(GreyBitmap.ToGrey(heights.Select(h => (double)h).ToArray()), surface.Size, surface.Size)
        };

        var component = _converter.ConvertToMeasurementComponent(dto);
        component.Source = new MeasurementSource { DeviceIdentifier = SerialNumber, LocationName = $"{SerialNumber}.local:{Port}" };
        return component;
    }

    #endregion
}
