/*
 * Holds the state of a progress window and is the handler that running work uses to report titles,
 * steps and progress. Every public update is passed to DispatcherHelper with the dispatcher given
 * in Initialize, so Initialize must be called first. A one-second timer counts the current step's
 * estimated time down between progress reports, and Close stops that timer before asking the
 * window to close.
 */
using AppearanceElementsApp.Core.Base.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Localization;
using System.Windows.Threading;
using System.Timers;

namespace AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;

public partial class ProcessProgressViewModel : ObservableObject, IProcessProgressHandler
{
    /// <summary>
    /// The window refuses to close while this is false; only Close sets it.
    /// </summary>
    [ObservableProperty]
    private bool _canClose;

    /// <summary>
    /// When set, a close attempt by the user cancels this source instead of closing.
    /// </summary>
    [ObservableProperty]
    private CancellationTokenSource? _cancellationTokenSource;

    private Action? _closeAction;
    private ILocalizationService? _localizationService;
    private Dispatcher? _dispatcher;
    /// <summary>
    /// Index of the step last reported, which the timer counts down.
    /// </summary>
    private int _lastStep;

    public void Initialize(ILocalizationService? localizationService, Action? closeAction, Dispatcher dispatcher)
    {
        _localizationService = localizationService;
        _closeAction = closeAction;
        _dispatcher = dispatcher;
        // Each call adds another subscription, so calling Initialize twice makes each tick count
        // down twice.
        _reduceTimeTimer.Elapsed += ReduceTimeTimerElapsed;
    }

    private void ReduceTimeTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // Runs on the timer's thread, hence the dispatcher hop; _lastStep must still be a
            // valid index if Steps was replaced.
            var step = Steps[_lastStep];
            double seconds = step.EstimatedTimeLeft.TotalSeconds;
            // Counts down by one second per tick but stops at one second, so the display never
            // reaches zero before the next report.
            if (step.ShowEstimatedTimeLeft && seconds > 1)
            {
                seconds--;
                step.EstimatedTimeLeft = TimeSpan.FromSeconds(seconds);
            }
        });
    }

    public void SetProgress(double progress, int step = 0)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            Steps[step].SetProgress(progress);

            _lastStep = step;

            // Resetting later steps to 0 also restarts their clocks, so stepping back clears
            // progress shown ahead of it.
            if(step < Steps.Count - 1)
            for(int i = step + 1; i< Steps.Count;i++)
            {
                Steps[i].SetProgress(0);
            }

            // The countdown starts with the first progress report and keeps running until Close.
            if (!_reduceTimeTimer.Enabled)
            {
                _reduceTimeTimer.Start();
            }
        });
    }

    public void SetTitle(string title)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // Titles starting with "LOC" are treated as localization keys; a null title or a
            // missing service gives an empty title.
            Title = (title?.StartsWith("LOC") == true ? _localizationService?.GetStringFromKey(title) : title) ?? "";
        });
    }

    public void Close()
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // Must be set before the close action runs, otherwise WindowClosing would cancel the
            // close.
            CanClose = true;
            _reduceTimeTimer.Stop();
            _reduceTimeTimer.Dispose();
            _closeAction?.Invoke();
        });
    }

    public void SetSteps(IEnumerable<string> stepTitles)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // A new collection replaces the old one rather than editing it, so bindings see a
            // single Steps change.
            ObservableCollection<ProcessStep> steps = [];
            foreach(var t in stepTitles)
            {
                steps.Add(new ProcessStep
                {
                    Title = t.StartsWith("LOC") ? _localizationService?.GetStringFromKey(t) ?? "" : t
                });
            }
            Steps = steps;
        });
    }

    #region binding properties

    [ObservableProperty]
    private string _title = "";

    /// <summary>
    /// Starts with one untitled step so progress for step 0 can be reported before SetSteps.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ProcessStep> _steps = [new ProcessStep()];

    #endregion

    #region private properties

    private readonly System.Timers.Timer _reduceTimeTimer = new System.Timers.Timer(1000);
    #endregion
}
