// Stand-in for SharpGL.WPF.OpenGLControl: a WPF control that owns an OpenGL context and raises
// OpenGLInitialized once loaded and OpenGLDraw for every frame (on DoRender, or on a timer when the
// render trigger is timer based). With no GL context here, the drawn frames are not shown.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SharpGL.WPF;

/// <summary>When the control renders.</summary>
public enum RenderTrigger
{
    /// <summary>On a timer, at the control's frame rate.</summary>
    TimerBased,

    /// <summary>Only when DoRender is called.</summary>
    Manual
}

/// <summary>Arguments of OpenGLInitialized and OpenGLDraw: the context to draw with.</summary>
public class OpenGLRoutedEventArgs(RoutedEvent routedEvent, OpenGL openGL) : RoutedEventArgs(routedEvent)
{
    public OpenGL OpenGL { get; } = openGL;
}

public delegate void OpenGLRoutedEventHandler(object sender, OpenGLRoutedEventArgs args);

/// <summary>
/// A control that renders with OpenGL.
/// </summary>
public class OpenGLControl : UserControl
{
    #region Routed events

    public static readonly RoutedEvent OpenGLInitializedEvent = EventManager.RegisterRoutedEvent(
        nameof(OpenGLInitialized), RoutingStrategy.Direct, typeof(OpenGLRoutedEventHandler), typeof(OpenGLControl));

    public static readonly RoutedEvent OpenGLDrawEvent = EventManager.RegisterRoutedEvent(
        nameof(OpenGLDraw), RoutingStrategy.Direct, typeof(OpenGLRoutedEventHandler), typeof(OpenGLControl));

    #endregion

    #region Fields

    private readonly DispatcherTimer _timer;
    private RenderTrigger _renderTrigger = RenderTrigger.TimerBased;

    #endregion

    public OpenGLControl()
    {
        _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000.0 / 30), DispatcherPriority.Render, (_, _) => DoRender(), Dispatcher);
        _timer.Stop();
        Loaded += OnLoaded;
        Unloaded += (_, _) => _timer.Stop();
    }

    #region Events

    public event OpenGLRoutedEventHandler OpenGLInitialized
    {
        add => AddHandler(OpenGLInitializedEvent, value);
        remove => RemoveHandler(OpenGLInitializedEvent, value);
    }

    public event OpenGLRoutedEventHandler OpenGLDraw
    {
        add => AddHandler(OpenGLDrawEvent, value);
        remove => RemoveHandler(OpenGLDrawEvent, value);
    }

    #endregion

    #region Properties

    /// <summary>Gets the control's OpenGL context.</summary>
    public OpenGL OpenGL { get; } = new();

    /// <summary>Gets or sets whether the frame rate is drawn over the frame.</summary>
    public bool DrawFPS { get; set; }

    /// <summary>Gets or sets when the control renders.</summary>
    public RenderTrigger RenderTrigger
    {
        get => _renderTrigger;
        set
        {
            _renderTrigger = value;
            _timer.IsEnabled = value == RenderTrigger.TimerBased && IsLoaded;
        }
    }

    #endregion

    /// <summary>Renders one frame: raises OpenGLDraw.</summary>
    public void DoRender()
    {
        OpenGL.MakeCurrent();
        RaiseEvent(new OpenGLRoutedEventArgs(OpenGLDrawEvent, OpenGL));
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        OpenGL.Create((int)ActualWidth, (int)ActualHeight);
        OpenGL.MakeCurrent();
        RaiseEvent(new OpenGLRoutedEventArgs(OpenGLInitializedEvent, OpenGL));
        _timer.IsEnabled = RenderTrigger == RenderTrigger.TimerBased;
    }
}
