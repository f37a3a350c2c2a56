// Part of the stand-in for the maker's device SDK: the live read of a simulated device, which produces a new frame at
// a fixed rate while it runs.
namespace Jalsavo.Sdk.Devices.Business.LiveRead;

/// <summary>Calls a frame producer at a fixed rate while started.</summary>
internal sealed class LiveFrameLoop : IDisposable
{
    #region Fields

    private readonly Action _produceFrame;
    private readonly TimeSpan _interval;
    private readonly Lock _lock = new();
    private Timer? _timer;
    private int _producing;

    #endregion

    #region Constructors

    /// <summary>Makes a loop calling <paramref name="produceFrame"/> every <paramref name="interval"/>.</summary>
    public LiveFrameLoop(Action produceFrame, TimeSpan interval)
    {
        _produceFrame = produceFrame;
        _interval = interval;
    }

    #endregion

    #region Properties

    /// <summary>True while frames are being produced.</summary>
    public bool IsRunning
    {
        get
        {
            lock (_lock)
            {
                return _timer is not null;
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>Starts producing frames (the first one at once).</summary>
    public void Start()
    {
        lock (_lock)
        {
            _timer ??= new Timer(_ => Tick(), null, TimeSpan.Zero, _interval);
        }
    }

    /// <summary>Stops producing frames.</summary>
    public void Stop()
    {
        lock (_lock)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <inheritdoc/>
    public void Dispose() => Stop();

    private void Tick()
    {
        // A slow frame is not overtaken by the next tick.
        if (Interlocked.Exchange(ref _producing, 1) == 1)
        {
            return;
        }

        try
        {
            _produceFrame();
        }
        finally
        {
            Volatile.Write(ref _producing, 0);
        }
    }

    #endregion
}
