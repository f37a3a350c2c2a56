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
            _measuring = true;
            RLog.Info($"Taking measurement ({userConfiguredModule.Module?.Name}) with metric IDs: {string.Join(", ", userConfiguredModule.ActiveAlgorithmIds)}...");

            if (CommsService.Instance.Command is not null)
            {
                var measurement = await CommsService.Instance.Command.ExecuteMeasurement(CommsService.Instance.ConnectedDevice, "measure");

                var resultConverter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();
                var compositeResult = new TamsCompositeResult();
                if (!resultConverter.PopulateResultFromMeasurementComponents(measurement, compositeResult, true, true))
                {
                    RLog.Warning("Could not convert measurement component to a TAMS result.");
                    return;
                }

                if (compositeResult.ModuleId != null)
                {
                    if (compositeResult.MapPlotData != null || compositeResult.ResultType == "Average")
                    {
                        // If we have the raw map data, then we can calculate the classical analysis results in the app.
                        if (compositeResult.MapPlotData != null)
                        {
                            var data = Array.ConvertAll(compositeResult.MapPlotData.HeightData!, x => (double)x);
                            compositeResult.OpticalRa = (float)Calculations.RaComputation(data, compositeResult.MapPlotData.Columns, compositeResult.MapPlotData.Rows, compositeResult.MapPlotData.Columns / 2, 350);
                            compositeResult.OpticalRq = (float)Calculations.RqComputation(data, compositeResult.MapPlotData.Columns, compositeResult.MapPlotData.Rows, compositeResult.MapPlotData.Columns / 2, 400);
                            compositeResult.PCI = (float)Calculations.PCICalculation(compositeResult.Waviness!.Value);

                            var calculatedBands = device.CalculateBands(compositeResult);
                            if (calculatedBands is not null)
                            {
                                compositeResult = TamsResultConverter.AddBandsToResult(calculatedBands, compositeResult);
                            }
                        }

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
        if (e.Data.GetData("Export Data") is List<MeasurementMeta> measures)
        {
            await Delete(new RoutedEventArgs());
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task Delete(RoutedEventArgs e)
    {
        var measures = _resultsService.CurrentModule.VisibleContents.Any() ?
            _resultsService.CurrentModule.VisibleContents.OfType<MeasurementMeta>().Where(x => x.IsSelected).ToList() :
            _resultsService.CurrentModule.Contents.OfType<MeasurementMeta>().Where(x => x.IsSelected).ToList();

        if (measures.Count == 0)
        {
            await _dialogService.ShowMessageBox("LOC_No_Measure", "LOC_No_Measure_Selected", MessageDialogType.Notification, MessageIcons.Warning);
            return;
        }

        switch (measures.Count)
        {
            case 1:
            {
                var userResponse = await _dialogService.ShowMessageBox("LOC_Delete_Measure", "LOC_Measure_Delete_Single", "LOC_Identiyer_Generic".Localized(measures.First()), MessageDialogType.YesNoCancel, MessageIcons.Question);
                if (userResponse != ModernWpf.Controls.ContentDialogResult.Primary)
                {
                    return;
                }
                break;
            }
            default:
            {
                var userResponse = await _dialogService.ShowMessageBox("", "LOC_Delete_Multi_Mesasurements", MessageDialogType.YesNoCancel);
                if (userResponse != ModernWpf.Controls.ContentDialogResult.Primary)
                {
                    return;
                }
                break;
            }
        }

        foreach (var measure in measures)
        {
            await _resultsService.DeleteResult(measure);
        }
    }

    protected bool IsInstrumentConnected()
    {
        if (TamsDevice?.Connected != true)
        {
            RLog.Info("No connected Device.");
            _ = _dialogService.ShowMessageBox("LOC_Warning", "LOC_Please_Connect_Device", "Jalsavo TAMS", MessageIcons.Warning);
            return false;
        }
        return true;
    }

    [RelayCommand]
    [LogCommand]
    private async Task ImportResults()
    {
        List<TamsCompositeResult>? csv = null;
        OpenFileDialog dialog = new()
        {
            Title = ResourceService.Instance.ImportResults,
            DefaultExt = KnownFileDialogs.Filters.ResultFileExtension,
            Filter = KnownFileDialogs.Filters.ResultFiles,
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = dialog.FileName;
        RLog.Info("FilePath: " + filePath);

        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return;
        }

        var newResults = await Task.Run(() => ImportRaeArchive(filePath, CancellationToken.None, progress => Application.Current.Dispatcher.Invoke(() => _resultsService.CurrentModule.ProgressBarValue = (int)progress)));

        if (Path.GetExtension(filePath) == KnownFileDialogs.Filters.ResultFileExtension)
        {
            using (ZipArchive archive = ZipFile.OpenRead(filePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (Path.GetExtension(entry.Name) == KnownFileDialogs.Filters.ResultsDataExtension)
                    {
                        using StreamReader reader = new(entry.Open());
                        List<TamsCompositeResult> resultsCsv = CSVImportUtil.ReadMeasurementsFromCSV<TamsCompositeResult>(reader);
                        csv = resultsCsv;
                        break;
                    }
                }
            }
        }

        if (newResults && csv != null && csv.ToList().Count > 0)
        {
            var resultList = await _resultsService.GetVisibleMeasurementsAsync();
            var comxResults = _resultsService.AddCsvResults(resultList, csv);
            _resultsService.CurrentModule.ProgressBarValue = 0;
            if (comxResults == null)
            {
                await _dialogService.ShowMessageBox(ResourceService.Instance.ComxImported, "The file contains invalid data");
            }
            else
            {
                await _dialogService.ShowMessageBox(ResourceService.Instance.ComxImported, ResourceService.Instance.YouWillNeedToRefreshImportedResults);
            }
        }
        else if (newResults)
        {
            PersistenceServices.OnOpenFile = filePath;
            await _resultsService.CurrentVault.LoadData<TamsCompositeResult>();
            await _resultsService.CurrentVault.LoadData<TamsModuleData>();
            await GraphDataService.RebuildMeasurementImages<TamsCompositeResult>();

            var resultList = await _resultsService.GetVisibleMeasurementsAsync();
            var tamsResults = _resultsService.AddRaeResults(resultList);

            _resultsService.CurrentModule.ProgressBarValue = 0;

            if (tamsResults != null)
            {
                await _dialogService.ShowMessageBox(ResourceService.Instance.ImportSuccess, ResourceService.Instance.YouWillNeedToRefreshImportedResults);
            }
            else
            {
                await _dialogService.ShowMessageBox(ResourceService.Instance.DataImportResults, ResourceService.Instance.FailedToImport);
            }
        }
        else
        {
            await _dialogService.ShowMessageBox(
                "Import Failed",
                "Failed to import selected data file.");
        }
    }

    [Log]
    private async Task<bool> ImportRaeArchive(string filePath, CancellationToken cancellationToken, Action<double>? progressCallback)
    {
        return await Task.Run(async () =>
        {
            Stopwatch sw = Stopwatch.StartNew();
            RLog.Info("Begin Import");

            var results = RaeArchive.Instance.ExtractFile(filePath, "Result_*.json");

            List<TamsCompositeResult> newResults = [];


            for (int i = 0; i < results.Count; i++)
            {
                var (name, stream) = results[i];

                await using (stream)
                {
                    var result = JsonHandler.Instance.ReadJson<TamsCompositeResult>(stream);

                    if (result != null)
                    {
                        result.MeasurementMeta ??= new MeasurementMeta();
                        result.MeasurementMeta.Guid = Guid.NewGuid();

                        newResults.Add(result);
                    }
                }

                await Task.Delay(50, cancellationToken);

                double percent = ((i + 1) / (double)results.Count) * 100;
                progressCallback?.Invoke(percent);
            }

            RLog.Info($"Import Completed. ({sw.ElapsedMilliseconds}ms");

            await AppDataModelService.AddEntities(newResults);

            return true;
        });
    }

    private static async IAsyncEnumerable<string> GetAttachmentsFromPdf(string pdfPath)
    {
        foreach (var item in PDFutils.ReadAesthetixPdfAttachments(pdfPath))
        {
            yield return item;
        }
    }

    [Log]
    private async Task<bool> ExportRaeArchive(string filePath, string vaultIdentifier, Expression<Func<MeasurementMeta, bool>>? searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate, Action<double, int> progressUpdate, CancellationToken cancellationToken)
    {
        Stopwatch sw = Stopwatch.StartNew();
        RLog.Info("Begin Export");

        List<string> contentIdentifiers = [];

        if (searchPredicate != null)
        {
            var measurementMeta = await AppDataModelService.FilterMetaData(searchPredicate, orderPredicate);

            contentIdentifiers = measurementMeta
                .Select(x => x.ContentIdentifier)
                .ToList();
        }

        bool allExport = false;
        JalsavoArchive rae = new JalsavoArchive();
        rae.Create(filePath);
        var results = new List<TamsCompositeResult>();
        IList items = new List<object>();
        if (string.IsNullOrWhiteSpace(vaultIdentifier)
            && contentIdentifiers.Count > 1)
        {
            lock (typeof(TamsModuleBaseViewModel))
            {
                if (_resultsService.SelectedModule.VisibleContents.Any())
                {
                    var results1 = _resultsService.SelectedModule.VisibleContents.OfType<MeasurementMeta>().Where(x => x.IsChecked).ToList();
                    items = results1.Select(x => _resultsService.CurrentVault.GetContentData(x.ContentIdentifier, true)).ToList();
                }
                else
                {
                    items = _resultsService.CurrentVault.Data;
                    AppDataModelService.Instance.QueryOnDiskPerVaultAsync((IDbContext dbContext, TamsModuleData module, IEnumerable<TamsModuleData> list) =>
                    {
                        items = _resultsService.CurrentVault.GetResults<TamsModuleData, TamsCompositeResult>(list, dbContext).ToList();
                        for (int i = 0; i < items.Count; i++)
                        {
                            var resitem = (TamsCompositeResult)items[i];
                            resitem.LoadGraphImages();
                        }
                        return ValueTask.CompletedTask;
                    }, _resultsService.CurrentVault).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }
        else if (string.IsNullOrWhiteSpace(vaultIdentifier))
        {
            allExport = true;
            RLog.Info("vaultIdentifier is null - will export all results");
            await AppDataModelService.Instance.QueryOnDiskPerVaultAsync(async (IDbContext dbContext, TamsModuleData module, IEnumerable<TamsModuleData> list) =>
            {
                items = _resultsService.CurrentVault.GetResults<TamsModuleData, TamsCompositeResult>(list, dbContext).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    var resitem = (TamsCompositeResult)items[i];
                    resitem.LoadGraphImages();
                    string json = JsonHandler.Instance.WriteJson(resitem);
                    await SaveJsonToArchive(rae, items.Count, resitem, json, progressUpdate, cancellationToken, i);
                }

            }, _resultsService.CurrentVault).ConfigureAwait(false);
        }
        else
        {
            items = await _resultsService.CurrentVault.GetContentData(vaultIdentifier);
            for (int i = 0; i < items.Count; i++)
            {
                var resitem = (TamsCompositeResult)items[i];
                resitem.LoadGraphImages();
            }

        }

        if (!allExport)
        {
            foreach (var item in items)
            {
                if (item is TamsCompositeResult result)
                {
                    string json = JsonHandler.Instance.WriteJson(result);

                    await SaveJsonToArchive(rae, items.Count, result, json, progressUpdate, cancellationToken);
                    RLog.Info($"Export Completed. ({sw.ElapsedMilliseconds}ms");
                }
            }
        }
        return true;
    }

    [RelayCommand]
    [LogCommand]
    private async Task OpenOmetrix(RoutedEventArgs e)
    {
        var service = _resultsService;
        var options = GetVisibleMetricIds().Select(x => (x, service.CurrentHeaderMappings[x])).ToList();

        WeakReferenceMessenger.Default.Send(new ComxMessage(service.SelectedMeasurements, options));
    }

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
        if (AppearanceElementsApp.Business.Services.App.UserService.Instance.CurrentUser is null)
        {
            return;
        }

        if (CurrentUserConfiguredTamsModule is null)
        {
            return;
        }
        RLog.Info($"Measure active: {_multiMeasureActive}");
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

            while (_multiMeasureActive == MultiMeasureStates.Running && currentMeasurement <= UserSetMeasurementCount)
            {
                MultiMeasureCount = currentMeasurement.ToString();
                TamsDevice!.DeviceBusy = true;
                await TakeMeasurement(TamsDevice, CurrentUserConfiguredTamsModule);
                TamsDevice!.DeviceBusy = true;
                TimerActive = "Running";

                var sleepMs = 0;
                while (_multiMeasureActive == MultiMeasureStates.Running && UserSetTimerInterval != 0 && sleepMs <= UserSetTimerInterval && currentMeasurement + 1 <= UserSetMeasurementCount)
                {
                    Thread.Sleep(10);

                    sleepMs += 10;

                    try
                    {
                        TimerProgress = ((float)sleepMs / (float)UserSetTimerInterval) * 100.0f;
                    }
                    catch
                    {
                        TimerProgress = 100;
                    }
                }

                TimerActive = "Idle";
                TamsDevice!.DeviceBusy = false;

                if (_multiMeasureActive == MultiMeasureStates.Stopping)
                {
                    break;
                }

                currentMeasurement += 1;
            }
        }
        finally
        {
            _multiMeasureActive = MultiMeasureStates.Idle;
            MultiMeasureCount = "";
            _multipleMeasurementsActive = false;

            RLog.Info("Measurement process stopped.");
        }
    }

    protected bool IsInstrumentBusy()
    {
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
        PreviewResult = null;
    }
}
