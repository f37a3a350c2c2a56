/*
 * Measurement-run and result-editing commands of the standard measurement view model, each running
 * slow device or storage work through AsyncHelper.RunInThread while the UI thread keeps the busy
 * flags and dialogs. StartMeasurement acts as a toggle: the first call runs a loop of timed
 * measurements on the ID device and persists each reading. A call made while busy cancels that
 * loop through the shared _measurementCts. TareAsync offers measuring again only after the device
 * reports a valid tare.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using AppearanceElementsApp.Business.Managers.Cancel;
using AppearanceElementsApp.Business.Services.Ap3Update;
using AppearanceElementsApp.Business.Services.Lookup;
using AppearanceElementsApp.Business.Services.Results;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Devices.ID;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.Converters;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Options;
using CommunityToolkit.Mvvm.Messaging;

using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;

using AppearanceElementsApp.Core.Extensions;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Win32;
using AppearanceElementsApp.Core.Globals;
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        [RelayCommand]
        private async Task ImportMeasurements()
        {
            // Only a single existing .raa archive can be chosen, and nothing happens if the dialog
            // is dismissed.
            var dialog = new OpenFileDialog { CheckFileExists = true, Multiselect = false, AddExtension = true, Filter = "Northwind Appearance Archive File (*.raa)|*.raa", DefaultExt = ".raa" };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                var filePath = dialog.FileName;
                IsLoading = true;
                var processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Importing"));
                // The progress window is given this source so that it holds a cancellation handle
                // for the import.
                var cancellationTokenSource = new CancellationTokenSource();
                processControl.CancellationTokenSource = cancellationTokenSource;

                try
                {
                    // The import result is true when it completed, and it chooses between the
                    // completion message and the canceled message.
                    var imported = await AsyncHelper.RunInThread(async () =>
                    {
                        return await _resultsService.ImportFromRaa(filePath);
                    }, allowDucking: false);

                    IsLoading = false;
                    processControl.Close();
                    // Clearing the reference stops the finally block from closing the progress
                    // window a second time on the success path.
                    processControl = null;
                    _dialogService.ShowMessageBox("LOC_Information", imported ? "LOC_Import_Complete" : "LOC_Import_Canceled", imported ? MessageBoxImage.Information : MessageBoxImage.Warning);
                }
                catch (Exception ex)
                {
                    RLog.Error(ex, "Importing RAA archive failed.");
                    _dialogService.ShowMessageBox("LOC_Error", "LOC_Import_Canceled", MessageBoxImage.Warning);
                }
                finally
                {
                    // Runs on both paths, so a failed import also hides the progress window and
                    // ends the loading state.
                    IsLoading = false;
                    processControl?.Close();
                }
            }
        }

        [RelayCommand]
        public async Task StartMeasurement()
        {
            // While a run is active the same command becomes Cancel: the first such call sets
            // IsCancelling and cancels the token, and any further calls do nothing until the run
            // ends.
            if (IsBusy)
            {
                var cts = _measurementCts;
                if (cts is not null && !IsCancelling)
                {
                    IsCancelling = true;
                    cts.Cancel();
                }
                return;
            }

            var measurementCount = UserSetMeasurementCount;
            var timeInterval = UserSetTimeInterval;

            // A count of zero or less, or a negative interval in milliseconds, leaves the run
            // unstarted and the busy flag untouched.
            if (measurementCount <= 0 || timeInterval < 0)
            {
                return;
            }

            IsBusy = true;
            // Stored in a field so that a later StartMeasurement call can cancel this run; the
            // finally block disposes it and resets the field to null.
            _measurementCts = new CancellationTokenSource();
            var token = _measurementCts.Token;

            CurrentMeasureCount = 0;
            TimerProgress = 0;

            // The settings are captured once, so every measurement in this run uses the same modes
            // and analysis.
            var measurementSettings = CurrentMeasurementSettings();

            try
            {
                await AsyncHelper.RunInThread(async () =>
                {
                    const double timeTolerance = 0.001;

                    // The interval is counted from the start of each cycle, so it includes the
                    // time spent measuring rather than being added after it.
                    double remainingMs = timeInterval;
                    var st = new Stopwatch();
                    st.Start();

                    bool needsBurstStart = true;

                    while (!token.IsCancellationRequested)
                    {
                        if (needsBurstStart)
                        {
                            // A new burst is started only if the device is not already running.
                            if (!_idDevice!.IRunning)
                            {
                                // The flag is true when exactly one measurement remains, for
                                // example a count of 5 with 4 already done.
                                _idDevice!.StartIdMeasure(measurementSettings, (measurementCount - CurrentMeasureCount == 1));
                            }
                            needsBurstStart = false;
                        }

                        // Waits for the device to finish a work frame, and can be interrupted by
                        // cancellation.
                        int wfComplete = await _idDevice!.WaitWorkFrameComplete(token);

                        if (token.IsCancellationRequested)
                            break;

                        var refreshed = _idDevice.LastLiveData;

                        // Cancellation during this 100 ms pause throws OperationCanceledException,
                        // which the outer catch absorbs without showing an error.
                        await Task.Delay(100, token).ConfigureAwait(false);

                        if (token.IsCancellationRequested)
                            break;

                        // If there is no live data, the loop retries without counting a
                        // measurement or starting a new burst.
                        if (refreshed is null)
                        {
                            continue;
                        }

                        // Demo is assigned first and then read back, and that read-back value is
                        // what gets persisted and remembered as the last measurement.
                        Demo = refreshed;
                        var demoCopy = Demo;

                        // The Refl0 mode value is required here, while Refl45 and ReflSpec may be
                        // null.
                        await _resultsService.PersistMeasurement(
                            measurementResult: demoCopy!,
                            model: new IdMeasureModel(measurementSettings.MeasurementModes[IdMeasurementKey.Refl0]!.Value, measurementSettings.MeasurementModes[IdMeasurementKey.Refl45]?.Value, measurementSettings.MeasurementModes[IdMeasurementKey.ReflSpec]?.Value),
                            analysis: measurementSettings.Analysis);

                        if (demoCopy is not null)
                        {
                            _lastMeasurement = demoCopy;
                        }

                        ++CurrentMeasureCount;

                        // Ends the run right after the final measurement, without waiting for
                        // another interval.
                        if(CurrentMeasureCount == measurementCount)
                        {
                            break;
                        }

                        // Example: with a 5000 ms interval and a cycle that took 1800 ms, the loop
                        // below polls in 50 ms steps for about 3200 ms more.
                        remainingMs = Math.Max(0.0, timeInterval - st.ElapsedMilliseconds);
                        while (remainingMs > timeTolerance)
                        {
                            // A device data error cuts the wait short and moves on to the next
                            // burst right away.
                            if (_idDevice.HasDataError||token.IsCancellationRequested)
                            {
                                break;
                            }
                            await Task.Delay(50, token).ConfigureAwait(false);
                            remainingMs = Math.Max(0.0, timeInterval - st.ElapsedMilliseconds);
                        }

                        if (token.IsCancellationRequested)
                            break;

                        // Restarting the stopwatch and setting needsBurstStart begins the next
                        // cycle's timing and device start.
                        st.Reset();
                        st.Start();
                        needsBurstStart = true;
                    }
                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Measurement run failed.");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Measurement_Error", ex.Message, MessageIcons.Error);
            }
            finally
            {
                // Whatever the outcome, including cancellation or an error, this resets the timer
                // display, the flags and the token source so that a new run can start.
                IsTimerActive = "Idle";
                TimerProgress = 0;
                IsBusy = false;
                IsCancelling = false;
                _measurementCts?.Dispose();
                _measurementCts = null;
            }
        }

        [RelayCommand]
        private async Task RemoveFromBatch()
        {
            // An empty selection produces a warning and nothing is changed.
            var rowsToUntag = BatchActionRows();
            if (rowsToUntag.Count == 0)
            {
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Results_Selected", MessageIcons.Warning);
                return;
            }

            var confirmed = _dialogService.ShowYesNoMessageBox("LOC_Attention", "LOC_Removal_Of_Batches");
            if (!confirmed) return;

            var changed = false;

            foreach (var row in rowsToUntag)
            {
                // Rows without a batch are skipped, so they are neither written back nor counted
                // as changed.
                if (string.IsNullOrEmpty(row.Batch))
                    continue;
                row.Batch = null;
                await _resultsService.UpdatedAllMetaData(row);
                changed = true;
            }

            // A single cascade refresh runs after all rows are saved, and only when at least one
            // row actually lost its batch.
            if (changed)
            {
                await _resultsService.RefreshDataCascade(IdModule.Default);
            }
        }

        /// <summary>
        /// Persists a row after an edit to one of its properties; a null row is ignored.
        /// </summary>
        private async Task SaveEditedRow((IdCompositeResult Row, string PropertyName) args)
        {
            var row = args.Row;
            if (row is null) return;

            var persistFailed = false;

            await AsyncHelper.RunInThread(async () =>
            {
                try
                {
                    await _resultsService.UpdatedAllMetaData(row);
                }
                catch (Exception)
                {
                    // The exception is turned into a flag so that the error dialog is shown after
                    // returning from the worker thread.
                    persistFailed = true;
                }
            });

            if (persistFailed)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageIcons.Error);
                return;
            }

            // Only a change to Batch triggers the cascade refresh; edits to other properties are
            // just saved.
            if (string.Equals(args.PropertyName, "Batch", StringComparison.Ordinal))
            {
                await _resultsService.RefreshDataCascade(IdModule.Default);
            }
        }

        [RelayCommand]
        private async Task TareAsync()
        {
            IsBusy = true;
            IsMeasureAvailable = false;

            try
            {
                // Clearing the flag first means a failed or interrupted tare leaves the device
                // marked as having no valid tare.
                _idDevice!.HasValidTare = false;
                await AsyncHelper.RunInThread(async () =>
                {
                    await _idDevice.Tare();
                });
                _idDevice.HasValidTare = true;
            }
            catch (Exception)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Id_Tare_Failed");
            }
            finally
            {
                IsBusy = false;
                // Measuring is enabled again only after a successful tare; after a failure
                // IsMeasureAvailable stays false.
                if (_idDevice!.HasValidTare)
                {
                    IsMeasureAvailable = true;
                }
            }
        }
    }
}
