/*
 * Extends the toast so that a click starts a countdown instead of dismissing at once, and nothing
 * counts until StartTimer is called. A 50 ms timer adds to an elapsed count, publishes it in
 * TimerProgress as a percentage of TimeoutMs, and dismisses the toast once the timeout is reached.
 */
using System.Timers;
using CommunityToolkit.Mvvm.ComponentModel;
using Timer = System.Timers.Timer;

namespace AppearanceElementsApp.Models.Toasts;

public partial class ToastTimed : ToastBase
{
    [ObservableProperty]
    private int _timeoutMs;

    private Timer _timer;
    private int _elapsedMs = 0;
    
    [ObservableProperty]
    private int _timerProgress;
    
    public ToastTimed(int timeoutMs, string headerKey, string descriptionKey) : base(headerKey, descriptionKey)
    {
        TimeoutMs = timeoutMs;
    }
    public ToastTimed(int timeoutMs, string headerKey, string descriptionKey, object[] args) : base(headerKey, descriptionKey, args)
    {
        TimeoutMs = timeoutMs;
    }

    protected override void OnClicked()
    {
        StartTimer();
    }

    public void StartTimer()
    {
        // A second click restarts from zero instead of leaving an older timer ticking alongside
        // the new one.
        _timer?.Stop();
        _timer?.Dispose();

        _elapsedMs = 0;
        TimerProgress = 0;

        _timer = new Timer(50);
        _timer.AutoReset = true;
        _timer.Elapsed += (_, _) =>
        {
            _elapsedMs += 50;
            // With TimeoutMs 3000, after 20 ticks the elapsed 1000 ms gives 33.
            int percent = (int)((double)_elapsedMs / TimeoutMs * 100.0);
            if (percent > 100) 
                percent = 100;

            TimerProgress = percent;

            if (_elapsedMs >= TimeoutMs)
            {
                _timer?.Stop();
                Dismiss();
            }
        };
        _timer.Start();
    }
}
