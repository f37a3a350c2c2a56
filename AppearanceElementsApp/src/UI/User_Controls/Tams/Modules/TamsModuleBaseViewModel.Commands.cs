/*
 * Implements the commands of a TAMS module view model: taking one measurement or a timed series
 * from the connected device, deleting selected results after confirmation, importing and exporting
 * result archives, and accepting or rejecting a previewed result. A single measurement flows from
 * the device command through the result converter, optional in-app roughness and band
 * calculations, and then into a static task chain that adds results one after another. Series runs
 * use `_multiMeasureActive` as an Idle/Running/Stopping state shared between the toggle command
 * and the worker loop. Because `TakeMeasurement` is static, its `_measuring` guard and `_addTask`
 * chain are shared by every instance of the view model.
 */
using System.Collections;
using System.Diagnostics;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Converters.Tams;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.Help;
using FontAwesome6;
using AppearanceElementsApp.UI.User_Controls;
using CommunityToolkit.Mvvm.Input;
using Database.Files.Disk;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Extensions;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.BrariVioCalculations.Business.Tams;
using Jalsavo.Sdk.Devices.Business.Commands;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Business.DependencyInjection;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.LiveRead;
using AppearanceElementsApp.UI.Stores;
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Commands;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Business.Entities;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Models.Enums;
using PdfExport;
using Syncfusion.Data.Extensions;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IDisposable, IRecipient<TakeMeasurementIntentMessage>
{
    /// <summary>
    /// Measures once with the connected SDK device. It returns without measuring if another
    /// measurement is in progress or no device is connected. Because `_measuring` is read from a
    /// static method, the guard applies across all module view models.
    /// </summary>
    private static async Task TakeMeasurement(TamsDeviceAdaptor device, UserConfiguredTamsModule userConfiguredModule)
    {
        if (_measuring)
        {
            return;
        }

        if (CommsService.Instance.ConnectedDevice is null)
        {
            RLog.Info("No SDK Device.");
            return;
        }

        try
        {
            // Set inside the `try` so that the `finally` clears it on every exit path, including
            // the early return after a failed conversion and any exception from the device.
            _measuring = true;
            RLog.Info($"Taking measurement ({userConfiguredModule.Module?.Name}) with metric IDs: {string.Join(", ", userConfiguredModule.ActiveAlgorithmIds)}...");

            if (CommsService.Instance.Command is not null)
            {
                // The module's surface type is sent before the "measure" command so that the
                // device measures with the settings of the current module.
                await SendSurfaceTypeAsync(userConfiguredModule.Module);
                var measurement = await CommsService.Instance.Command.ExecuteMeasurement(CommsService.Instance.ConnectedDevice, "measure");

                var resultConverter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();
                var compositeResult = new TamsCompositeResult();
                // If the raw components cannot be mapped to a `TamsCompositeResult`, nothing is
                // stored and the LED command below is skipped.
                if (!resultConverter.PopulateResultFromMeasurementComponents(measurement, compositeResult, true, true))
                {
                    RLog.Warning("Could not convert measurement component to a TAMS result.");
                    return;
                }

                // A result without a module id is dropped silently: it is neither stored nor
                // followed by the LED command.
                if (compositeResult.ModuleId != null)
                {
                    // A result is stored only when it has map data or is an "Average" result. An
                    // "Average" result without map data is stored as received and skips the local
                    // calculations.
                    if (compositeResult.MapPlotData != null || compositeResult.ResultType == "Average")
                    {
                        // If we have the raw map data, then we can calculate the classical analysis results in the app.
                        if (compositeResult.MapPlotData != null)
                        {
                            // The height map is widened to doubles because the calculation helpers
                            // take a `double` array. They also take the column count, the row
                            // count and half the column count.
                            var data = Array.ConvertAll(compositeResult.MapPlotData.HeightData!, x => (double)x);
                            compositeResult.OpticalRa = (float)Calculations.RaComputation(data, compositeResult.MapPlotData.Columns, compositeResult.MapPlotData.Rows, compositeResult.MapPlotData.Columns / 2, 350);
                            compositeResult.OpticalRq = (float)Calculations.RqComputation(data, compositeResult.MapPlotData.Columns, compositeResult.MapPlotData.Rows, compositeResult.MapPlotData.Columns / 2, 400);
                            // Requires `Waviness` to have a value whenever map data is present.
                            // Otherwise `.Value` throws and the measurement is lost.
                            compositeResult.PCI = (float)Calculations.PCICalculation(compositeResult.Waviness!.Value);

                            // Bands come from the device adaptor. A null return leaves the result
                            // without bands rather than failing.
                            var calculatedBands = device.CalculateBands(compositeResult);
                            if (calculatedBands is not null)
                            {
                                compositeResult = TamsResultConverter.AddBandsToResult(calculatedBands, compositeResult);
                            }
                        }

                        // Results are added through a chain of tasks. Under the lock, the current
                        // tail is taken and replaced by a continuation that runs
                        // `AddMeasurementTesting` after it. The call then awaits only the previous
                        // tail, not its own add. For example, if measurement A is followed by
                        // measurement B, B's add starts only after A's add completes, and B's
                        // caller resumes once A's add is finished.
                        Task theTask;
                        lock (typeof(TamsModuleBaseViewModel))
                        {
                            theTask = _addTask;
                            _addTask = _addTask.ContinueWith(_ => AddMeasurementTesting(compositeResult, userConfiguredModule)).Unwrap();
                        }
                        await theTask;
                    }
                    else
                    {
                        RLog.Warning("Measurement result received without map data.");
                    }

                    // When live view is active, the LED is switched back on with `state = true`
                    // after the measurement.
                    if (device.LiveViewActive)
                    {
                        var parameters = new List<DeviceOperationParameter>
                        {
                            new()
                            {
                                Key = "state",
                                Value = true
                            }
                        };
                        await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);
                    }
                }
            }
        }
        finally
        {
            _measuring = false;
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task DeleteDrop(DragEventArgs e)
    {
        // Runs only when the drop carries data in the "Export Data" format as a
        // `List<MeasurementMeta>`. The dropped list is not used; `Delete` acts on the table's
        // current selection.
        if (e.Data.GetData("Export Data") is List<MeasurementMeta> measures)
        {
            await Delete(new RoutedEventArgs());
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task Delete(RoutedEventArgs e)
    {
        // A missing table control yields an empty list, which takes the "no measurement selected"
        // warning path.
        var measures = TableControlViewModel?.SelectedResults.OfType<TamsCompositeResult>().ToList() ?? [];

        if (measures.Count == 0)
        {
            _dialogService.ShowMessageBox("LOC_No_Measure", "LOC_No_Measure_Selected", MessageIcons.Warning);
            return;
        }

        // With one result, the prompt names it by `Sample`, or by `SourceId` when `Sample` is
        // null. With several results, a generic confirmation is shown. Declining either prompt
        // deletes nothing.
        switch (measures.Count)
        {
            case 1:
            {
                var userResponse = _dialogService.ShowYesNoMessageBox("LOC_Delete_Measure", "LOC_Measure_Delete_Single", measures.First().Sample ?? measures.First().SourceId, MessageIcons.Question);
                if (!userResponse)
                {
                    return;
                }
                break;
            }
            default:
            {
                var userResponse = _dialogService.ShowYesNoMessageBox("", "LOC_Delete_Multi_Mesasurements");
                if (!userResponse)
                {
                    return;
                }
                break;
            }
        }

        // Results are deleted one at a time, each awaited before the next.
        foreach (var measure in measures)
        {
            await _resultsService.DeleteResult(measure);
        }
    }

    protected bool IsInstrumentConnected()
    {
        // Comparing with `!= true` also treats a null device as not connected, so the warning is
        // shown in that case too.
        if (TamsDevice?.Connected != true)
        {
            RLog.Info("No connected Device.");
            _dialogService.ShowMessageBox("LOC_Warning", "LOC_Please_Connect_Device", "Jalsavo TAMS", MessageIcons.Warning);
            return false;
        }
        return true;
    }

    [RelayCommand]
    [LogCommand]
    private async Task ImportResults()
    {
        await ImportRaeFile();
    }

    [Log]
    private async Task<bool> ImportRaeArchive(string filePath, CancellationToken cancellationToken, Action<double>? progressCallback)
    {
        // Each imported meta/component pair is added to the internal database under the results
        // service's current module. Progress is forwarded only when a callback was supplied.
        return await _exportService.ImportRaeArchive(filePath,
            (meta, component) => _resultsService.AddExternalResultToInternalDb(meta, component, _resultsService.CurrentModule),
            progress => progressCallback?.Invoke(progress), cancellationToken);
    }

    [Log]
    private async Task<bool> ExportRaeArchive(string filePath, string vaultIdentifier, Expression<Func<MeasurementMeta, bool>>? searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate, Action<double, int> progressUpdate, CancellationToken cancellationToken)
    {
        // Bundles the vault identifier and the filter and sort expressions into a
        // `RaeExportContext` for the export service.
        return await _exportService.ExportRaeArchive(filePath, new RaeExportContext(vaultIdentifier, searchPredicate, orderPredicate), progressUpdate, cancellationToken);
    }

    [RelayCommand]
    [LogCommand]
    private async Task OpenOmetrix(RoutedEventArgs e)
    {
        await AddStandaloneResult();
    }

    /// <summary>
    /// Maps the grid's non-hidden columns to database location ids. With no current module, an
    /// empty `Columns` is used and the result is an empty array.
    /// </summary>
    private string[] GetVisibleMetricIds()
    {
        var visibleMetricIds = (CurrentUserConfiguredTamsModule?.VisibleColumns ?? new Columns())
            .Where(column => !column.IsHidden)
            .Select(column => column.MappingName)
            .ToArray();

        var metricIds = new List<string>();

        var dbInfos = TamsCompositeResult.GetDbInfos();
        var dbParentLinks = TamsCompositeResult.GetDbParentLinks();

        foreach (var visibleMetricId in visibleMetricIds)
        {
            // A column with its own database entry maps to its `DbLocationId`. A column linked to
            // an indexed parent maps to the parent's location with the index, so a parent location
            // "L" with index 2 gives "L[2]". Columns matching neither entry are left out.
            if (dbInfos.TryGetValue(visibleMetricId, out var dbInfo))
            {
                metricIds.Add(dbInfo.DbLocationId);
            }
            else if (dbParentLinks.TryGetValue(visibleMetricId, out var dbParentLink) && dbInfos.TryGetValue(dbParentLink.DbParentProperty, out var parentDbInfo))
            {
                metricIds.Add($"{parentDbInfo.DbLocationId}[{dbParentLink.Index}]");
            }
        }

        return [.. metricIds];
    }

    [RelayCommand]
    [LogCommand]
    private void ImportDeviceDatabase()
    {
        if (TamsDevice is not null)
        {
            AsyncHelper.RunAndForget(TamsDevice.ImportDatabase());
        }
    }

    [RelayCommand]
    [LogCommand]
    private void TakeMultipleMeasurements()
    {
        // Does nothing without a logged-in user or a configured module.
        if (AppearanceElementsApp.Business.Services.App.UserService.Instance.CurrentUser is null)
        {
            return;
        }

        if (CurrentUserConfiguredTamsModule is null)
        {
            return;
        }
        RLog.Info($"Measure active: {_multiMeasureActive}");
        // Acts as a start/stop toggle. From Idle it checks the module licence and starts the
        // series on a separate thread. From Running it only requests Stopping, which the worker
        // loop picks up. While the state is Stopping, further presses are ignored.
        switch (_multiMeasureActive)
        {
            case MultiMeasureStates.Idle:
                if (!CheckForLicense(CurrentUserConfiguredTamsModule.Module))
                {
                    return;
                }
                AsyncHelper.RunInThread(PerformMultipleMeasurements);
                break;

            case MultiMeasureStates.Running:
                _multiMeasureActive = MultiMeasureStates.Stopping;
                break;
        }
    }

    private async Task PerformMultipleMeasurements()
    {
        // This second flag guards against overlapping series even if the toggle is invoked again
        // before the worker has set the state to Running.
        if (_multipleMeasurementsActive)
        {
            RLog.Info("Already measuring, skipped.");
            return;
        }

        int currentMeasurement = 1;
        if (TamsDevice is null)
        {
            return;
        }

        if (this.CurrentUserConfiguredTamsModule is null)
        {
            return;
        }

        if (!IsInstrumentConnected())
        {
            return;
        }

        try
        {
            _multipleMeasurementsActive = true;
            _multiMeasureActive = MultiMeasureStates.Running;

            // Takes up to `UserSetMeasurementCount` measurements and stops early when a stop is
            // requested. For example, with a count of 3 and an interval of 500 the sequence is:
            // measure, wait, measure, wait, measure. No wait follows the last measurement.
            while (_multiMeasureActive == MultiMeasureStates.Running && currentMeasurement <= UserSetMeasurementCount)
            {
                MultiMeasureCount = currentMeasurement.ToString();
                // The device is marked busy around the measurement and through the wait. It is
                // released only after the interval has elapsed.
                TamsDevice!.DeviceBusy = true;
                await TakeMeasurement(TamsDevice, CurrentUserConfiguredTamsModule);
                TamsDevice!.DeviceBusy = true;
                TimerActive = "Running";

                var sleepMs = 0;
                // Polls every 10 ms so a stop request is noticed quickly. The wait is skipped when
                // the interval is 0. Because the loop runs while `sleepMs <= interval`, an
                // interval of 1000 waits about 1010 ms.
                while (_multiMeasureActive == MultiMeasureStates.Running && UserSetTimerInterval != 0 && sleepMs <= UserSetTimerInterval && currentMeasurement + 1 <= UserSetMeasurementCount)
                {
                    Thread.Sleep(10);

                    sleepMs += 10;

                    try
                    {
                        // Progress is reported as a percentage of the interval; for example, 250
                        // ms into a 1000 ms interval gives 25.
                        TimerProgress = ((float)sleepMs / (float)UserSetTimerInterval) * 100.0f;
                    }
                    catch
                    {
                        TimerProgress = 100;
                    }
                }

                TimerActive = "Idle";
                TamsDevice!.DeviceBusy = false;

                // A stop request ends the series after the current wait, before the next
                // measurement is taken.
                if (_multiMeasureActive == MultiMeasureStates.Stopping)
                {
                    break;
                }

                currentMeasurement += 1;
            }
        }
        finally
        {
            // The state is always reset to Idle and the counter display cleared, even if a
            // measurement throws, so the toggle can start a new series.
            _multiMeasureActive = MultiMeasureStates.Idle;
            MultiMeasureCount = "";
            _multipleMeasurementsActive = false;

            RLog.Info("Measurement process stopped.");
        }
    }

    protected bool IsInstrumentBusy()
    {
        // A null device counts as not busy, so no warning is shown.
        if (TamsDevice?.DeviceBusy == true)
        {
            RLog.Info("Device Busy.");
            _dialogService.ShowMessageBox("LOC_Warning", "LOC_Device_Is_Busy", icon: MessageIcons.Warning);
            return true;
        }
        return false;
    }

    private bool CheckForLicense(TamsModule? module)
    {
        // Without a licence for the module's GUID, the not-licensed message is shown and the
        // caller aborts. The message uses "-" as the name when the module is null.
        if (!_licenceService.HasLicense(module?.Guid.ToString() ?? string.Empty))
        {
            LicenceMessages.ShowModuleNotLicensed(_dialogService, _licenceService, module?.Guid.ToString(), module?.DisplayName ?? "-");
            return false;
        }
        return true;
    }

    [RelayCommand]
    [LogCommand]
    private void ShowMeasureHelp()
    {
        Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HTamsMeasureHelp);
    }

    [RelayCommand]
    [LogCommand]
    private void AcceptMeasurement()
    {
        // The preview is copied into a local before it is cleared, so the background add still
        // holds the result. The preview is cleared at once, without waiting for the store to
        // finish.
        if (PreviewResult is not null)
        {
            var result = PreviewResult;
            AsyncHelper.RunAndForget(_resultsService.AddResultInternally(result, _resultsService.CurrentModule));
            PreviewResult = null;
        }
    }

    [RelayCommand]
    [LogCommand]
    private void RejectMeasurement()
    {
        // Discards the preview without storing it.
        PreviewResult = null;
    }
}
