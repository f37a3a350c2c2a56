// Stand-in for AForge.Video's frame and error events of a video source.
using System.Drawing;

namespace AForge.Video;

/// <summary>A new frame from a video source.</summary>
public class NewFrameEventArgs(Bitmap frame) : EventArgs
{
    public Bitmap Frame { get; } = frame;
}

/// <summary>An error of a video source.</summary>
public class VideoSourceErrorEventArgs(string description) : EventArgs
{
    public string Description { get; } = description;
}

public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);
