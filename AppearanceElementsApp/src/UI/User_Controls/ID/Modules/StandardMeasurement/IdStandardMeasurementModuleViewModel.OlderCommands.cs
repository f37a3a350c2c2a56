/*
 * Provides the ID measurement module's commands: tare, image mouse hooks, cell-edit persistence,
 * export, delete, import, and helpers for the pager and batch tabs. Each of the three export
 * branches and the import shows a process control and opens a cancellation source. The source is
 * cancelled by the user's cancel button or by the TimeoutProvider callback, and the outcome drives
 * a completion or failure notice. Vault identifier, vault service, search predicate and order
 * predicate come from ResultsTableVaultProvider. When explicit IDs are passed, the search
 * predicate is narrowed to those source identifiers. Deletes confirm with the user first, then
 * remove rows from the vault and refresh the pager or the local table.
 */
using static AppearanceElementsApp.Business.Behaviors.MouseEventBehavior;
using AppearanceElementsApp.Business.Clients;
using AppearanceElementsApp.Business.Constants.DeviceFlags;
using AppearanceElementsApp.Business.EventArgs.Device;
using AppearanceElementsApp.Business.Helpers;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Measurements.ID.Implementation.Results.Renderers;
using AppearanceElementsApp.Measurements.ID.Services;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Business.Settings.Devices;
using AppearanceElementsApp.Models.Business.Settings.Devices.Id;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Resources.Helpers;
using AppearanceElementsApp.Resources.Provider;
using AppearanceElementsApp.UI.Dialogs.ModuleProcess;
using AppearanceElementsApp.UI.EventArgs;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PdfExport;
using Jalsavo.Communication.Interfaces;
using Jalsavo.SeltaVex.Extensions;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Device;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.Sdk.Devices.Id.Models;
using SimpleFeedReader;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        // ── Commands ──────────────────────────────────────────────────────────────

        private async Task Tare() =>
            await _idDevice.Tare();

        /// <summary>
        /// The mouse commands are bound but have empty bodies, so image mouse events do nothing
        /// here.
        /// </summary>
        [RelayCommand]
        private void ImageMouseDown(MouseEventArgsWithParameter args) { }

        [RelayCommand]
        private void ImageMouseMove(MouseEventArgsWithParameter args) { }

        [RelayCommand]
        private void ImageMouseUp(MouseEventArgsWithParameter args) { }

        /// <summary>
        /// First saves the edited row's metadata. The internal and external component payloads are
        /// rewritten only when the row's images can be reloaded. A reload failure or any exception
        /// is logged and sets PersistFailed instead of being thrown.
        /// </summary>
        [RelayCommand]
        private async Task TableCellEdited((IdCompositeResult row, string columnHeader) args)
        {
            try
            {
                await _resultsService.UpdatedAllMetaData(args.row);

                if (await EnsureImageLoaded(args.row))
                {
                    await _resultsService.UpdateResultInInternalDb(args.row);
                    await _resultsService.UpdateResultInExternalDb(args.row);
                }
                else
                {
                    // The stored images could not be reloaded, so the component
                    // payloads are left untouched rather than rewritten with
                    // null/default images.
                    RLog.Error(
                        $"Skipped component rewrite for edited row {args.row.SourceId}: the stored measurement could not be reloaded.");
                    PersistFailed = true;
                }
            }
            catch (Exception exception)
            {
                RLog.Error(exception, "Persisting a cell edit failed.");
                // The exception is swallowed here and reported only through the log and the
                // PersistFailed flag.
                PersistFailed = true;
            }
        }

        /// <summary>
        /// Chooses the format from the saved file's extension: the CSV filter, the archive filter,
        /// or otherwise PDF. An empty ids list exports everything matching the current search; a
        /// non-empty list limits the export to those source identifiers.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsNotSaving))]
        private async Task ExportResults(List<string> ids)
        {
            var processControl = _eventBus.Send<IProcessControlReadyEventArgs, ModuleProcessControl>();
            processControl.ReadyForUse();
            processControl.SetTotalSteps();

            var saveFileDialog = _fileDialogService.OpenSaveFileDialog();

            // Continues only when the dialog returned at least one file with a non-empty name; the
            // first file is used.
            if (saveFileDialog is not { Data: [{ FileName: { Length: > 0 } filePath }, ..] }) return;

            // Every path through this CSV branch returns, so the archive check below only runs for
            // other extensions.
            if (System.IO.Path.GetExtension(filePath) == FileDialogFilters.StandardCsvFormat)
            {
                // Closing the configuration dialog without a result cancels the export before the
                // progress control is shown.
                var csvConfiguration = _navigationService.ShowModalView<CsvConfigurationViewModel>().Destination;
                if (csvConfiguration == null) return;

                // The Try results are ignored, so each out value is used exactly as the provider
                // left it.
                _ = ResultsTableVaultProvider.TryGetVaultIdentifier(out var vaultIdentifier);

                _ = ResultsTableVaultProvider.TryGetPagerIndex(out var pagerIndex);

                _ = ResultsTableVaultProvider.TryGetVaultService(out var vaultService);

                _ = ResultsTableVaultProvider.TryGetSearchPredicate(out var searchPredicate);

                _ = ResultsTableVaultProvider.TryGetOrderPredicate(out var orderPredicate);

                IReadOnlyList<string>? passedResultIds;
                // Without explicit IDs, all meta IDs matching the current search are used. With
                // IDs, the predicate is replaced so that only those source identifiers are
                // exported.
                if (ids.Count == 0)
                {
                    passedResultIds = await vaultService.GetMeasurementsMetaIds(vaultIdentifier, searchPredicate);
                }
                else
                {
                    passedResultIds = ids;
                    searchPredicate = meta => meta.SourceIdentifier != null && ids.Contains(meta.SourceIdentifier);
                }

                var cancellationTokenSource = new CancellationTokenSource();

                var timeoutProvider = serviceProvider.GetRequiredService<TimeoutProvider>();

                // The registration lives until the method returns. A timeout cancels the same
                // token the user's cancel button does.
                using var timeoutCallback = timeoutProvider.RegisterCallback(() => cancellationTokenSource.Cancel());

                // Only the first cancel request cancels the token and marks the process cancelled.
                processControl.OnCancel += (_, cancelEvenArgs) =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        cancellationTokenSource.Cancel();
                        cancelEvenArgs.CancelProcess = true;
                    }
                };

                processControl.Show(localizations[LocalizationKeys.ExportingProcessTitleKey]);
                // Export progress is sent to the process control as (percent, step).
                var exportSuccessful = await _exportService.SaveIdResultsToCsv(System.IO.Path.GetDirectoryName(filePath),
                    System.IO.Path.GetFileName(filePath), vaultIdentifier, searchPredicate, orderPredicate,
                    csvConfiguration.ExportWithAttachments,
                    csvConfiguration.Delimiter, csvConfiguration.TimeFormat, csvConfiguration.DecimalSeparator,
                    csvConfiguration.FileEncoding,
                    (progress, step) => { processControl.SetProgress(progress, step); },
                    cancellationTokenSource.Token);

                switch (exportSuccessful)
                    {
                        case true:
                        processControl.NotifyExportComplete(localizations[LocalizationKeys.ExportCompletedKey]);
                        await _notificationService.Notify(localizations[LocalizationKeys.ExportCompletedKey]);
                        // The file is opened only when the user asked for it and it exists.
                        if (csvConfiguration.OpenAfterExport && File.Exists(filePath))
                        {
                            ShellHelper.ExecuteFile(filePath);
                        }

                        processControl.Hide();

                        return;
                    default:
                        processControl.NotifyExportFail(localizations[LocalizationKeys.ExportAbortedKey]);
                        processControl.Hide();
                        return;
                    }
            }

            // Runs only for non-CSV files. Anything that is neither CSV nor an archive falls
            // through to the PDF branch.
            if (System.IO.Path.GetExtension(filePath) == FileDialogFilters.RaeFilesFormat)
            {
                // The PDF information resource must exist even for archive exports; without it the
                // method returns silently.
                var pdfInformation = Application.Current.FindResource(ModuleAdaptingTableControl.PdfInfoKey) as
                    ModuleAdaptingTableControl.PdfInformation;

                if (pdfInformation == null)
                {
                    return;
                }

                _ = ResultsTableVaultProvider.TryGetVaultIdentifier(out var vaultIdentifier);

                _ = ResultsTableVaultProvider.TryGetVaultService(out var vaultService);

                _ = ResultsTableVaultProvider.TryGetSearchPredicate(out var searchPredicate);

                _ = ResultsTableVaultProvider.TryGetOrderPredicate(out var orderPredicate);

                var passedResultIds = string.Empty;
                if (ids.Count <= 0)
                {
                    var measurementResultIds = await vaultService.GetMeasurementsMetaIds(vaultIdentifier, searchPredicate);
                    passedResultIds = string.Join(',', measurementResultIds);
                }
                else
                {
                    passedResultIds = string.Join(',', ids);
                    searchPredicate = meta => meta.SourceIdentifier != null && ids.Contains(meta.SourceIdentifier);
                }

                var cancellationTokenSource = new CancellationTokenSource();

                var timeoutProvider = serviceProvider.GetRequiredService<TimeoutProvider>();

                using var timeoutCallback = timeoutProvider.RegisterCallback(() => cancellationTokenSource.Cancel());

                processControl.OnCancel += (_, cancelEvenArgs) =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        cancellationTokenSource.Cancel();
                        cancelEvenArgs.CancelProcess = true;
                    }
                };

                processControl.Show(localizations[LocalizationKeys.ExportingProcessTitleKey]);

                // The vault identifier and predicates are bundled into a RaeExportContext for the
                // export service.
                var exportSuccessful = await _exportService.ExportRaeArchive(filePath,
                    new RaeExportContext(vaultIdentifier, searchPredicate, orderPredicate),
                    (progress, step) => { processControl.SetProgress(progress, step); }, cancellationTokenSource.Token);

                switch (exportSuccessful)
                    {
                        case true:
                        processControl.NotifyExportComplete(localizations[LocalizationKeys.ExportCompletedKey]);
                        await _notificationService.Notify(localizations[LocalizationKeys.ExportCompletedKey]);
                        // Unlike CSV, the archive is always opened after a successful export if
                        // the file exists.
                        if (File.Exists(filePath))
                        {
                            ShellHelper.ExecuteFile(filePath);
                        }

                        processControl.Hide();
                        return;
                    default:
                        processControl.NotifyExportFail(localizations[LocalizationKeys.ExportAbortedKey]);
                        processControl.Hide();
                        return;
                    }
            }
            else
            {
                var pdfInformation = Application.Current.FindResource(ModuleAdaptingTableControl.PdfInfoKey) as
                    ModuleAdaptingTableControl.PdfInformation;
                if (pdfInformation == null)
                {
                    return;
                }

                // PDF layout options are read from an embedded JSON resource.
                var options = SettingsHelper.DeserializeSettingsFromJSONString<PdfConfig>(Properties.Resources.ExportConfig);
                _ = ResultsTableVaultProvider.TryGetVaultIdentifier(out var vaultIdentifier);

                _ = ResultsTableVaultProvider.TryGetSearchPredicate(out var searchPredicate);

                _ = ResultsTableVaultProvider.TryGetOrderPredicate(out var orderPredicate);

                _ = ResultsTableVaultProvider.TryGetVaultService(out var vaultService);
                // Only explicit IDs narrow the predicate. Otherwise the current table search is
                // used as-is.
                if (ids.Count > 0)
                    searchPredicate = meta => meta.SourceIdentifier != null && ids.Contains(meta.SourceIdentifier);
                var asyncMeasurementTuples =
                    await vaultService.GetMeasurementsWithComponentsMetaAsync(vaultIdentifier, searchPredicate,
                        orderPredicate);
                // The total count lets the PDF generator report progress against the number of
                // measurements.
                var measurementCount = await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);

                var cancellationTokenSource = new CancellationTokenSource();

                var timeoutProvider = serviceProvider.GetRequiredService<TimeoutProvider>();

                using var timeoutCallback = timeoutProvider.RegisterCallback(() => cancellationTokenSource.Cancel());

                processControl.OnCancel += (_, cancelEvenArgs) =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        cancellationTokenSource.Cancel();
                        cancelEvenArgs.CancelProcess = true;
                    }
                };

                processControl.Show(localizations[LocalizationKeys.ExportingProcessTitleKey]);
                // Called synchronously and returns a boolean that drives the same complete-or-fail
                // handling as the other branches.
                var exportSuccessful = PdfExport.PdfExport.Generate(pdfInformation, asyncMeasurementTuples, filePath,
                    options, measurementCount, (progress, step) => { processControl.SetProgress(progress, step); },
                    cancellationTokenSource.Token);

                switch (exportSuccessful)
                    {
                        case true:
                        processControl.NotifyExportComplete(localizations[LocalizationKeys.ExportCompletedKey]);
                        await _notificationService.Notify(localizations[LocalizationKeys.ExportCompletedKey]);
                        if (File.Exists(filePath))
                        {
                            ShellHelper.ExecuteFile(filePath);
                        }

                        processControl.Hide();
                        return;
                    default:
                        processControl.NotifyExportFail(localizations[LocalizationKeys.ExportAbortedKey]);
                        processControl.Hide();
                        return;
                    }
            }
        }

        /// <summary>
        /// Deletes the checked rows of the current page after confirmation. A null table, no
        /// checked rows or a null search predicate ends the command; only the no-selection case
        /// notifies the user. Any exception produces a failure notice.
        /// </summary>
        [RelayCommand]
        private async Task Delete()
        {
            try
            {
                var confirmDialog =
                    ConfirmDialogViewModel.CreateConfirmationDialog(localizations[LocalizationKeys.DeleteConfirmKey]);
                if (_navigationService.ShowModalView<IDialogView>(confirmDialog).Destination?.Data is not true)
                {
                    return;
                }

                var comparedIds = new List<string>();
                if (ResultTable == null)
                    return;

                foreach (var compositeImage in ResultTable.Where(r => r.IsChecked))
                {
                    comparedIds.Add(compositeImage.SourceId);
                }

                if (comparedIds.Count == 0)
                {
                    _ = await _notificationService.Notify(CoreLocalizations.KeyDeleteDontSelectedMeassurements);
                    return;
                }

                _ = ResultsTableVaultProvider.TryGetVaultIdentifier(out var vaultIdentifier);

                _ = ResultsTableVaultProvider.TryGetPagerIndex(out var pagerIndex);

                _ = ResultsTableVaultProvider.TryGetVaultService(out var vaultService);

                _ = ResultsTableVaultProvider.TryGetSearchPredicate(out var searchPredicate);
                if (searchPredicate == null)
                {
                    return;
                }

                var resultIdsToDelete = comparedIds;
                var deleteResultCount =
                    await vaultService.DeleteMeasurements(vaultIdentifier, resultIdsToDelete.ToArray());
                bool currentPageEmpty;
                // Compares the number deleted with the pager link count minus one. With 3 links
                // and 1 deletion, 1 < 2, so the current page is recounted. With 2 or more
                // deletions the page is taken to be empty.
                if (deleteResultCount < PagerLinks.Count - 1)
                {
                    var currentPageCount =
                        await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate, pagerIndex);
                    currentPageEmpty = currentPageCount == 0;
                }
                else
                {
                    currentPageEmpty = true;
                }

                // Reloads the selected page only when it still has rows.
                if (!currentPageEmpty)
                {
                    OnPagerLinkChanged([.. PagerLinks.Where(e => e.IsSelected)]);
                }

                _ = await _notificationService.Notify(string.Format(
                AppearanceElementsApp.Resources.Localizations.KeyRowsDeletedFromVaultNotification, resultIdsToDelete.Count,
                        vaultIdentifier));
            }
            catch (Exception)
            {
                _ = await _notificationService.Notify(CoreLocalizations.KeyDeleteDeviceMeasurementVaultFailed);
            }
        }

        /// <summary>
        /// Deletes the given rows, or the checked rows when none were given, after confirmation.
        /// Rows are then removed locally instead of reloading the table, matching SourceIds without
        /// regard to case. Failures are logged and reported, then rethrown.
        /// </summary>
        [RelayCommand]
        private async Task DeleteRows(List<IdCompositeResult>? rows)
        {
            try
            {
                // When the event supplied no checked rows, fall back to the
                // table's current checked selection.
                rows = rows is { Count: > 0 } ? rows : ResultTable?.Where(r => r.IsChecked).ToList();
                // An empty list becomes null so the no-selection notice below covers both cases.
                var rowsToDelete = rows is { Count: > 0 } ? rows : null;
                if (rowsToDelete == null)
                {
                    _ = await _notificationService.Notify(CoreLocalizations.KeyDeleteDontSelectedMeassurements);
                    return;
                }

                var confirmDialog =
                    ConfirmDialogViewModel.CreateConfirmationDialog(localizations[LocalizationKeys.DeleteConfirmKey]);

                if (_navigationService.ShowModalView<IDialogView>(confirmDialog).Destination?.Data is not true)
                {
                    return;
                }

                _ = ResultsTableVaultProvider.TryGetVaultService(out var vaultService);

                var sourceIds = rowsToDelete.Select(row => row.SourceId).ToArray();

                // Deletes by source IDs alone, without a vault identifier.
                await vaultService.DeleteMeasurements(sourceIds);

                var deletedIdSet = sourceIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Guards the local rebuild when the table was never loaded.
                ResultTable ??= new List<IdCompositeResult>();

                var remainingRows = new List<IdCompositeResult>(ResultTable.Count);
                var deletedFromTableCount = 0;
                foreach (var result in ResultTable)
                {
                    if (deletedIdSet.Contains(result.SourceId))
                    {
                        deletedFromTableCount++;
                        continue;
                    }

                    remainingRows.Add(result);
                }

                ResultTable = remainingRows;
                // Clamped at zero. A total of 10 with 3 rows removed becomes 7.
                TotalRowsCount = Math.Max(0, TotalRowsCount - deletedFromTableCount);

                // Clears the image view when nothing was shown or the shown row was deleted, then
                // redraws the overlay.
                if (ImageDisplaySource == null || ResultTable.All(r => r.SourceId != ImageDisplaySource.IdMetaData.SourceId))
                {
                    ImageDisplaySource = null;
                    RedrawOverlayElements();
                }

                await _notificationService.Notify($"Rows successfully deleted");
            }
            catch (Exception ex)
            {
                RLog.Error(ex, $"FAILED TO DELETE FROM DATABASE");
                _ = await _notificationService.Notify(CoreLocalizations.KeyDeleteDeviceMeasurementVaultFailed);
                throw;
            }
        }

        /// <summary>
        /// Imports one archive file through ImportRaeArchive. Progress is reported at step 0, and
        /// the outcome decides between the completed and aborted notices.
        /// </summary>
        [RelayCommand]
        private async Task ImportResults()
        {
            var processControl = _eventBus.Send<IProcessControlReadyEventArgs, ModuleProcessControl>();
            processControl.ReadyForUse();
            processControl.SetTotalSteps();

            var openFileDialog = _fileDialogService.OpenOpenFileDialog();

            // Accepts exactly one selected file with a non-empty name; zero or several files end
            // the command.
            if (openFileDialog is not
            {
                Data: [{ FileName: { Length: > 0 } filePath }]
            }) return;

            var cancellationTokenSource = new CancellationTokenSource();

            var timeoutProvider = serviceProvider.GetRequiredService<TimeoutProvider>();

            using var timeoutCallback = timeoutProvider.RegisterCallback(() => cancellationTokenSource.Cancel());

            processControl.OnCancel += (_, cancelEvenArgs) =>
            {
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    cancellationTokenSource.Cancel();
                    cancelEvenArgs.CancelProcess = true;
                }
            };

            processControl.Show(localizations[LocalizationKeys.ImportingProcessTitleKey]);
            var importSuccessful = await ImportRaeArchive(filePath, cancellationTokenSource.Token, progress => processControl.SetProgress(progress, 0));

            // Both outcomes notify the user and hide the process control.
            switch (importSuccessful)
                {
                case true:
                    processControl.NotifyExportComplete(localizations[LocalizationKeys.ImportCompletedKey]);
                    await _notificationService.Notify(localizations[LocalizationKeys.ImportCompletedKey]);
                    processControl.Hide();
                    return;
                default:
                    processControl.NotifyExportFail(localizations[LocalizationKeys.ImportAbortedKey]);
                    await _notificationService.Notify(localizations[LocalizationKeys.ImportAbortedKey]);
                    processControl.Hide();
                    return;
                }
        }

        // ── Vault-aware tabs ──────────────────────────────────────────────────────

        private bool MatchesBatchName(TableBatchLink batchLink)
            => string.Equals(batchLink.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A link is the last page when its index equals the page count minus one. With 4 pages,
        /// index 3 is the last.
        /// </summary>
        private bool IsNotLastPageLink(PagerLink pagerLink) =>
            !(pagerLink.Index == _resultsService.MeasurementPageCount - 1);

        /// <summary>
        /// Index 0 is the first page.
        /// </summary>
        private static bool IsNotFirstPageLink(PagerLink pagerLink) =>
            pagerLink.Index != 0;

        // ── Overlay geometry snapshot ─────────────────────────────────────────────

        private sealed record OverlayGeometry(
            RoiLocation[] RoiLocations,
            int[][] TransmissionRoiLocations,
            double[] MeasurementAreaSizeData,
            int RoiWidth,
            int RoiHeight,
            int TransmissionRoiSize,
            double PixelsPerMm);
    }
}
