using System;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Models.ID;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// The measurement series of the ID page: <see cref="UserSetMeasurementCount"/> measurements,
/// <see cref="UserSetTimeInterval"/> milliseconds apart, each stored through the results service.
/// </summary>
public partial class IdStandardMeasurementModuleViewModel
{
    #region Constants

    /// <summary>The view that shows the results table (see <see cref="IdStandardMeasurementViewTemplateSelector"/>).</summary>
    private const int MeasurementViewIndex = 1;

    /// <summary>How often the progress of the wait between two measurements is updated [ms].</summary>
    private const int IntervalTickMilliseconds = 50;

    #endregion

    #region Measurement series

    /// <summary>
    /// Shows the results table, where the measurements appear as they are taken.
    /// </summary>
    private void OpenMeasurementView()
    {
        SelectedViewIndex = MeasurementViewIndex;
    }

    /// <summary>
    /// Takes the series of measurements with the given settings. Called again while a series runs, it stops that
    /// series after the measurement in progress.
    /// </summary>
    /// <param name="settings">The settings every measurement of the series is taken with.</param>
    /// <exception cref="InvalidOperationException">The device is not connected.</exception>
    private async Task RunMeasurements(IdMeasurementSettings settings)
    {
        // A call during a series acts as a stop request and returns without waiting. IsCancelling
        // keeps repeated calls from cancelling twice.
        if (IsBusy)
        {
            if (_measurementCts is { } running && !IsCancelling)
            {
                IsCancelling = true;
                running.Cancel();
            }

            return;
        }

        // The count, interval and batch are read once, so changing them during a series has no
        // effect on it.
        var measurementCount = UserSetMeasurementCount;
        var timeInterval = UserSetTimeInterval;
        var batchName = _resultsService.SelectedBatchLink?.Name;
        // The default batch (any letter case) is stored as no batch.
        if (string.Equals(batchName, _resultsService.DefaultBatchName, StringComparison.OrdinalIgnoreCase))
        {
            batchName = null;
        }

        IsBusy = true;
        CurrentMeasureCount = 0;
        TimerProgress = 0;
        _measurementCts = new CancellationTokenSource();
        var token = _measurementCts.Token;

        try
        {
            while (CurrentMeasureCount < measurementCount && !token.IsCancellationRequested)
            {
                var measurement = _idDevice.Measure(settings);
                _measurementTask = measurement;
                // A null task from Measure means the device is not connected. The exception ends
                // the series and propagates, and finally still resets the state.
                var result = await measurement
                             ?? throw new InvalidOperationException($"The ID device {_idDevice.SerialNumber} is not connected.");

                CapResultValues(result);
                result.ModuleId = IdModule.Default.Guid.ToString();
                result.Batch = batchName;
                await _resultsService.AddResultInternally(result, IdModule.Default);
                // The counter only advances after the result has been stored.
                CurrentMeasureCount++;

                // No wait follows the last measurement.
                if (CurrentMeasureCount < measurementCount)
                {
                    await WaitForNextMeasurement(timeInterval, token);
                }
            }
        }
        finally
        {
            IsTimerActive = "Idle";
            TimerProgress = 0;
            IsBusy = false;
            IsCancelling = false;
            _measurementTask = null;
            _measurementCts.Dispose();
            _measurementCts = null;
        }
    }

    /// <summary>
    /// Waits the interval between two measurements, showing its progress in <see cref="TimerProgress"/> [%].
    /// </summary>
    private async Task WaitForNextMeasurement(int intervalMilliseconds, CancellationToken token)
    {
        // A zero or negative interval starts the next measurement immediately.
        if (intervalMilliseconds <= 0)
        {
            return;
        }

        IsTimerActive = "Running";
        var started = DateTime.UtcNow;
        double elapsed;
        // Progress follows elapsed wall time, not the tick count: 250 ms into a 1000 ms interval
        // gives 25 %.
        while ((elapsed = (DateTime.UtcNow - started).TotalMilliseconds) < intervalMilliseconds)
        {
            TimerProgress = elapsed / intervalMilliseconds * 100;
            try
            {
                await Task.Delay(IntervalTickMilliseconds, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // On cancellation the wait ends early. The caller's loop condition then stops the
                // series.
                return;
            }
        }

        // Not reached after a cancellation. RunMeasurements resets both values in its finally.
        TimerProgress = 100;
        IsTimerActive = "Idle";
    }

    #endregion
}
