// Stand-in for AForge.Video.DirectShow.VideoCaptureDevice: a capture device opened by moniker. Its worker
// looks the moniker up among the video input devices; none exist here, so it reports the device as not
// found through VideoSourceError and stops.
using AForge.Video;

namespace AForge.Video.DirectShow;

/// <summary>
/// Captures frames from a video input device.
/// </summary>
public class VideoCaptureDevice(string deviceMoniker)
{
    #region Fields

    private CancellationTokenSource? _stop;
    private Task? _worker;

    #endregion

    #region Events

    /// <summary>Raised for every captured frame.</summary>
    public event NewFrameEventHandler? NewFrame;

    /// <summary>Raised when the device fails.</summary>
    public event VideoSourceErrorEventHandler? VideoSourceError;

    #endregion

    /// <summary>Gets whether the capture worker runs.</summary>
    public bool IsRunning => _worker is { IsCompleted: false };

    #region Methods

    /// <summary>Starts capturing on a worker thread.</summary>
    public void Start()
    {
        if (IsRunning)
        {
            return;
        }

        _stop = new CancellationTokenSource();
        CancellationToken token = _stop.Token;
        _worker = Task.Run(() => Capture(token));
    }

    /// <summary>Asks the worker to stop, without waiting.</summary>
    public void SignalToStop() => _stop?.Cancel();

    /// <summary>Waits until the worker has stopped.</summary>
    public void WaitForStop() => _worker?.Wait();

    /// <summary>Stops the worker and waits for it.</summary>
    public void Stop()
    {
        SignalToStop();
        WaitForStop();
    }

    private void Capture(CancellationToken token)
    {
        bool found = new FilterInfoCollection(FilterCategory.VideoInputDevice).Any(device => device.MonikerString == deviceMoniker);
        if (!found && !token.IsCancellationRequested)
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("The system cannot find the path specified."));
        }
    }

    #endregion
}
