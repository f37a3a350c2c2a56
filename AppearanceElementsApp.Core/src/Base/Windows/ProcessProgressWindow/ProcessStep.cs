/*
 * Tracks one step of a progress display: progress comes in as a fraction and is shown as a
 * percentage with an estimated time left. The estimate extrapolates from the time since the step
 * last reported zero progress, and the view model's timer lowers it between reports.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;

public partial class ProcessStep : ObservableObject
{
    #region public methods

    public void SetProgress(double value)
    {
        // Input is a fraction, so 0.25 becomes 25 for display.
        this.Value = value * 100;

        if (value <= 0)
        {
            // A zero or negative report marks the start of the step for later estimates.
            _startTime = DateTimeOffset.UtcNow;
            this.ShowEstimatedTimeLeft = false;
        }
        else if (value < 1)
        {
            TimeSpan elapsed = DateTimeOffset.UtcNow - _startTime;
            // Example: 10 seconds elapsed at 0.25 gives a 40-second total and 30 seconds left; the
            // floor of one second keeps the estimate positive.
            int estimatedTotalTimeInSeconds = (int)Math.Ceiling(elapsed.TotalSeconds / value);
            int remainingTimeInSeconds = Math.Max(1, estimatedTotalTimeInSeconds - (int)elapsed.TotalSeconds);

            this.EstimatedTimeLeft = TimeSpan.FromSeconds(remainingTimeInSeconds);

            this.ShowEstimatedTimeLeft = true;
        }
        else
        {
            this.ShowEstimatedTimeLeft = false;
        }
    }

    #endregion

    #region binding properties

    [ObservableProperty]
    private string _title = "";

    [ObservableProperty]
    private double _value;

    [ObservableProperty]
    private TimeSpan _estimatedTimeLeft;

    [ObservableProperty]
    private bool _showEstimatedTimeLeft;
    #endregion

    #region private properties
    /// <summary>
    /// Until a zero is reported, estimates measure from when the step was created.
    /// </summary>
    private DateTimeOffset _startTime = DateTimeOffset.UtcNow;
    #endregion
}
