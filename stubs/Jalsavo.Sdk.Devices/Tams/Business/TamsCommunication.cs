// Stand-in for Jalsavo.Sdk.Devices.Tams.Business.TamsCommunication of the maker's device SDK: the link to a TAMS device
// and its live picture. Simulated: while the LED and the live view are on, a grey 8-bit frame (with the selected fringe
// pattern) is produced ten times a second and announced by ImageUpdated.
using Jalsavo.Sdk.Devices.Business.LiveRead;
using Jalsavo.Sdk.Devices.Tams.Entities;

namespace Jalsavo.Sdk.Devices.Tams.Business;

/// <summary>The link to a TAMS device and its live picture.</summary>
public sealed class TamsCommunication : IDisposable
{
    #region Nested types

    /// <summary>What the camera focuses on (the "focus" and "fringe" commands).</summary>
    public enum SUBTYPE
    {
        surface,
        screen
    }

    #endregion

    #region Constants

    private const int FrameWidth = 640;
    private const int FrameHeight = 480;
    private const double Reflectivity = 0.7;
    private const double LevelPerMillisecond = 18.3;
    private const double TargetLevel = 128;
    private const byte DarkLevel = 6;

    #endregion

    #region Fields

    private readonly LiveFrameLoop _liveRead;
    private readonly Lock _lock = new();
    private bool _ledOn;
    private double _exposureMilliseconds = 4;
    private SUBTYPE _focus = SUBTYPE.surface;
    private int _fringePattern;

    #endregion

    #region Constructors

    internal TamsCommunication()
    {
        _liveRead = new LiveFrameLoop(ProduceFrame, TimeSpan.FromMilliseconds(100));
    }

    #endregion

    #region Events

    /// <summary>A new live frame is in <see cref="ImageLastFrame"/>.</summary>
    public event EventHandler? ImageUpdated;

    #endregion

    #region Properties

    /// <summary>The last live frame: 8-bit grey, row by row; null before the first one.</summary>
    public byte[]? ImageLastFrame { get; private set; }

    /// <summary>The size of the live frames.</summary>
    public TamsImageProperties TamsImageProperties { get; } = new() { ImageWidth = FrameWidth, ImageHeight = FrameHeight };

    #endregion

    #region Internal methods

    /// <summary>Switches the LED.</summary>
    internal void SetLed(bool on)
    {
        lock (_lock)
        {
            _ledOn = on;
        }
    }

    /// <summary>Starts or stops the live view.</summary>
    internal void SetLiveView(bool on)
    {
        if (on)
        {
            _liveRead.Start();
        }
        else
        {
            _liveRead.Stop();
        }
    }

    /// <summary>Sets what the camera focuses on.</summary>
    internal void SetFocus(SUBTYPE focus)
    {
        lock (_lock)
        {
            _focus = focus;
        }
    }

    /// <summary>Selects a fringe pattern: 0 none, 1–8 OTF, 10–11 waviness, 14–17 vertical, 18–21 horizontal.</summary>
    /// <exception cref="ArgumentOutOfRangeException">No such pattern.</exception>
    internal void SetFringePattern(int pattern)
    {
        if (pattern is < 0 or > 21)
        {
            throw new ArgumentOutOfRangeException(nameof(pattern), pattern, "TAMS fringe patterns run from 0 to 21.");
        }

        lock (_lock)
        {
            _fringePattern = pattern;
        }
    }

    /// <summary>Sets the exposure that brings the lit panel to mid grey (the LED is switched on for it).</summary>
    internal void AutoExpose()
    {
        lock (_lock)
        {
            _ledOn = true;
            var level = Math.Min(255, Reflectivity * _exposureMilliseconds * LevelPerMillisecond);
            _exposureMilliseconds = Math.Clamp(_exposureMilliseconds * (TargetLevel - DarkLevel) / Math.Max(1, level - DarkLevel), 0.1, 100);
        }
    }

    /// <inheritdoc/>
    public void Dispose() => _liveRead.Dispose();

    #endregion

    #region Private methods

    private void ProduceFrame()
    {
        bool ledOn;
        double exposure;
        SUBTYPE focus;
        int pattern;
        lock (_lock)
        {
            (ledOn, exposure, focus, pattern) = (_ledOn, _exposureMilliseconds, _focus, _fringePattern);
        }

        var level = ledOn ? Math.Clamp(Reflectivity * exposure * LevelPerMillisecond, DarkLevel, 255) : DarkLevel;
        var (period, vertical) = pattern switch
        {
            >= 1 and <= 8 => (4.0 * (9 - pattern), true),
            10 or 11 => (80.0 / (pattern - 9), false),
            >= 14 and <= 17 => (8.0 * (1 << (pattern - 14)), true),
            >= 18 and <= 21 => (8.0 * (1 << (pattern - 18)), false),
            _ => (0.0, true)
        };
        var contrast = !ledOn || period == 0 ? 0 : focus == SUBTYPE.screen ? 1.0 : 0.3;

        var frame = new byte[FrameWidth * FrameHeight];
        for (var y = 0; y < FrameHeight; y++)
        {
            for (var x = 0; x < FrameWidth; x++)
            {
                var stripe = contrast == 0 ? 1 : 1 - contrast * (0.5 - 0.5 * Math.Cos(2 * Math.PI * (vertical ? x : y) / period));
                frame[y * FrameWidth + x] = (byte)Math.Round(DarkLevel + (level - DarkLevel) * stripe);
            }
        }

        ImageLastFrame = frame;
        ImageUpdated?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
