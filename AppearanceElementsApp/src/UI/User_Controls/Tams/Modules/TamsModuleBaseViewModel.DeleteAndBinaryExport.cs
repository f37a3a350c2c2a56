/*
 * Deletes chosen measurement results from both the internal vault and the in-memory results list,
 * and exports the measurements matched by the current search into one archive file. Both delete
 * paths follow the same order: ask the user to confirm, resolve the vault service, delete each
 * result's measurement from the internal vault when its metadata is found, remove it from the
 * results service, adjust paging and expansion, then run one cascade refresh for the current
 * module. OnExportMeasurements picks a folder, opens a cancellable progress window and passes a
 * progress callback to ExportMeasurementComponentsToBinaryAsync. That method reads the matching
 * metadata, loads two components per measurement, writes images and analysis results into the
 * archive and ends with aggregated statistics.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Logger;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Localization;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Channels;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using System.IO;
using Jalsavo.Sdk.Porter;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using AppearanceElementsApp.Business.Services.Vault;
using Database;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.Sdk.Porter.Business;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Tams;
using Jalsavo.SeltaVex.Services.Ioc;
using LiteDB;
using Ometrix;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules
{
    public abstract partial class TamsModuleBaseViewModel: ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
    {
        #region Methods


        /// <summary>
        /// Handles deleting the selected results from the ModuleAdaptingTableControl
        /// </summary>
        private async Task OnDeleteSelectedResultsCmdAsync()
        {
            // OfType keeps only TamsCompositeResult entries and drops any other selection items; a
            // null TableControlViewModel makes the whole chain null.
            var selectedResults = TableControlViewModel?.SelectedResults
                .OfType<TamsCompositeResult>()
                .ToList();
            
            // A null or empty selection only shows a warning and returns before any confirmation
            // prompt.
            if(selectedResults == null || selectedResults.Count == 0)
            {
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Results_Selected");
                return;
            }

            // The plural prompt receives the count as a format argument, so three selected rows
            // pass 3; a single row uses the singular message without a count.
            var confirmationMessage = selectedResults.Count > 1
                ? _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Results_Confirmation", selectedResults.Count)
                : _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Result_Confirmation");
            if(!confirmationMessage)
            {
                return;
            }

            try
            {
                var vaultService = Ioc.Resolve<IVaultService>();
                // The internal vault may come back null; the loop then skips vault deletion but
                // still removes the results from the list.
                var currentVault = await vaultService.GetInternalVault();

                foreach(var result in selectedResults)
                {
                    // Without a vault identifier the measurement stays in the vault while it still
                    // disappears from the displayed results.
                    if(currentVault?.Identifier != null)
                    {
                        // The lookup uses the result's SourceId; when no metadata matches, there
                        // is nothing to delete in the vault and the loop moves on to list removal.
                        var measurementMeta = await vaultService.GetMeasurementMetaBySourceIdentifier(currentVault.Identifier, result.SourceId);
                        if(measurementMeta != null)
                        {
                            await vaultService.DeleteMeasurement(currentVault.Identifier, measurementMeta);
                        }
                    }

                    // RemoveItem reports whether the item was in the list, so page variables are
                    // recomputed only when something was actually removed.
                    var isRemoved = _resultsService.RemoveItem(result);
                    if(isRemoved)
                    {
                        _resultsService.UpdatePageVariables(direction: Pagination.PageDirection.Refresh);
                    }

                    // The comparison runs after removal and uses SourceId, so it still matches the
                    // deleted result; ExpandResult is then called with no argument.
                    if(_resultsService.ExpandedResult?.SourceId == result.SourceId)
                    {
                        _resultsService.ExpandResult();
                    }
                }

                // The cascade refresh runs once after all deletions instead of once per result.
                await _resultsService.RefreshDataCascade(_resultsService.CurrentModule);
            }
            catch(Exception ex)
            {
                // Deletions that finished before the failing result are not rolled back; the error
                // is shown and then rethrown so the caller still sees it.
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement", ex.Message, MessageIcons.Error);

                throw;
            }
        }

        /// <summary>
        /// A drop is handled only when the data carries both the "SourceDataGrid" and "Records"
        /// formats and the grid entry is an SfDataGrid; otherwise nothing happens.
        /// </summary>
        private async Task OnDropOnTrash(DragEventArgs e)
        {
            if(
                e.Data.GetDataPresent("SourceDataGrid") &&
                e.Data.GetDataPresent("Records") &&
                e.Data.GetData("SourceDataGrid") is Syncfusion.UI.Xaml.Grid.SfDataGrid grid)
            {
                var records = e.Data.GetData("Records");

                // Records must be an ObservableCollection<object>; any other payload returns
                // silently without a prompt.
                if(records is ObservableCollection<object> draggedRows)
                {
                    // The count shown includes every dragged row, also rows that are not
                    // TamsCompositeResult and are skipped by the loop below.
                    var confirmationMessage = draggedRows.Count > 1
                        ? _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Results_Confirmation", draggedRows.Count)
                        : _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Result_Confirmation");
                    if(!confirmationMessage)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                
                try
                {
                    var vaultService = Ioc.Resolve<IVaultService>();
                    var currentVault = await vaultService.GetInternalVault();

                    // The cast cannot fail here because records already matched the pattern above.
                    foreach(var record in (ObservableCollection<object>)records)
                    {
                        // Rows of other types are skipped without a message.
                        if(record is TamsCompositeResult result)
                        {
                            if(currentVault?.Identifier != null)
                            {
                                var measurementMeta = await vaultService.GetMeasurementMetaBySourceIdentifier(currentVault.Identifier, result.SourceId);
                                if(measurementMeta != null)
                                {
                                    await vaultService.DeleteMeasurement(currentVault.Identifier, measurementMeta);
                                }
                            }

                            var isRemoved = _resultsService.RemoveItem(result);
                            if(isRemoved)
                            {
                                _resultsService.UpdatePageVariables(direction: Pagination.PageDirection.Refresh);
                            }

                            if(_resultsService.ExpandedResult?.SourceId == result.SourceId)
                            {
                                _resultsService.ExpandResult();
                            }
                        }
                    }

                    await _resultsService.RefreshDataCascade(_resultsService.CurrentModule);
                }
                catch(Exception ex)
                {
                    _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement", ex.Message, MessageIcons.Error);

                    throw;
                }
            }
        }

        /// <summary>
        /// Exports the measurement component 
        /// </summary>
        private async Task<bool> ExportMeasurementComponentsToBinaryAsync(string filePath, CancellationToken cancellationToken,
            string vaultIdentifier,
            Expression<Func<MeasurementMeta, bool>> searchPredicate, 
            Expression<Func<MeasurementMeta, object>> orderPredicate, Action<double, int> progressUpdate)
        {
            try
            {
                // The writer is disposed by await using when the try block exits, including on
                // exceptions, so it is already closed before the catch deletes the file.
                await using var archive = await RaaArchiveWriter.CreateAsync(filePath);
                var successHcStrengths = new List<string>();
                var vaultService = Ioc.Resolve<IVaultService>();
                // The count serves both as the take size and as the progress total; with 50
                // matches the data is read from skip 0 taking 50, and progress runs from 1 of 50
                // to 50 of 50.
                var count = await vaultService.GetSearchCountUsingMetaV3(vaultIdentifier, searchPredicate, cancellationToken);
                var currentVault = await vaultService.GetInternalVault(vaultIdentifier);
                var measurementMetas = await vaultService.GetData(vaultIdentifier, searchPredicate, orderPredicate, cancellationToken, skip: 0, take: count);
                var readCount = 0;

                // The metadata is walked with an explicit enumerator, so the loop can stop
                // mid-sequence on cancellation.
                using var measurementEnumerator = measurementMetas.GetEnumerator();
                while(measurementEnumerator.MoveNext())
                {
                    var measurement = measurementEnumerator.Current;

                    // Measurement Components are are saved as 'MC_M_0.raa' etc so use this instead
                    var measurementComponentMeta1 = new MeasurementComponentMetaTuple(measurement.identifier, 1);
                    // Component 2 is looked up together with component 1 for every measurement;
                    // which one is used is decided after both reads.
                    var measurementComponentMeta2 = new MeasurementComponentMetaTuple(measurement.identifier, 2);

                    // Both components are fetched before the branch below, even when component 1
                    // alone would be used.
                    var measurementComponent1 = await vaultService.GetVaultMeasurementComponent(vaultIdentifier, measurementComponentMeta1, cancellationToken);
                    var measurementComponent2 = await vaultService.GetVaultMeasurementComponent(vaultIdentifier, measurementComponentMeta2, cancellationToken);

                    /* If a measurement has a result inside, export it together with the image.
                     * Otherwise store the original measurement (intent or image) untouched. */
                    var hasResult = measurementComponent1 != null && measurementComponent1.HeaderBytes != null && measurementComponent1.DataBytes != null;
                    // Both branches assign component and summaryTuple, so the code after the
                    // branch always sees a value from one path or the other.
                    MeasurementComponent? component;
                    DataBankComponentBinaryTuple summaryTuple;
                    // The analysis branch needs component 1 with both header and data bytes; the
                    // results service then combines both components into one component and its
                    // summary.
                    if(hasResult)
                    {
                        (component, summaryTuple) = await _tamsService.LoadAnalysisMeasurementComponent(
                            measurementComponent1!, measurementComponent2!, vaultService, vaultIdentifier, cancellationToken);
                    }
                    else
                    {
                        // Component 1 is preferred. Example: component 1 exists but has no
                        // DataBytes, so it is stored as is and its own summary is used; component
                        // 2 is used only when component 1 is null.
                        component = measurementComponent1 ?? measurementComponent2;
                        summaryTuple = measurementComponent1 == null && measurementComponent2 != null
                            ? MeasurementComponentMetaTuple.GetSummaryTuple(measurementComponent2)
                            : MeasurementComponentMetaTuple.GetSummaryTuple(measurementComponent1!);
                    }

                    /* Advance the progress bar once per measurement, not once per component, so the moment
                     * the readout count is reported matches the moment the data is actually read. */
                    progressUpdate?.Invoke(++readCount, count);

                    /* Images and results share the vault but carry different header types, so each
                     * kind is written via its own Save overload. */
                    if(component != null)
                    {
                        // The image is written on its own; analysis results need the header as a
                        // TamsHeader.
                        var image = component.GetImage();
                        // A header of any other type casts to null, and then no analysis result is
                        // written for this measurement.
                        var header = component.Header as TamsHeader;

                        // Null or zero-length images are not written.
                        if(image is { Length: > 0 })
                        {
                            await archive.SaveImageComponent(image, cancellationToken);
                        }

                        // The PNG setting is read anew for each measurement, so a change during
                        // the export applies to later measurements.
                        var includePng = Ioc.Resolve<ISettingsService>().XyzExportSettings.IncludePngImageResult;
                        if(header != null)
                        {
                            // The model key comes from the summary when present, otherwise from
                            // the measurement's sample name.
                            await archive.SaveAnalysisResult(
                                header,
                                summaryTuple?.ModelKey ?? measurement.sampleName,
                                includeImage: includePng,
                                cancellationToken: cancellationToken);
                        }
                    }

                    // Cancellation is checked after the current measurement has been written, so
                    // it is stored in full, but its SuccessfulHCs are not added because the break
                    // comes first.
                    if(cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // A summary without SuccessfulHCs adds nothing to the statistics.
                    if(summaryTuple?.SuccessfulHCs != null)
                    {
                        successHcStrengths.AddRange(summaryTuple.SuccessfulHCs);
                    }
                }

                // The statistics hold every successful entry gathered across all measurements,
                // duplicates included, because a plain list is used.
                var metaData = new VaultStatsMetaData { SuccessfulHCs = successHcStrengths };
                // After a cancellation break, execution still reaches this write, with the token
                // that is already cancelled.
                await archive.SaveVaultStats(metaData, cancellationToken);

                // The ImageBank entry is written in the background; the dialog opens once it exists.
                // Small archives finish inside the wait window and the dialog is skipped entirely.
                var imageBankPath = await archive.ImageBankArchivedAsync(TimeSpan.FromSeconds(2));
                // A true result from the dialog means the user cancelled the export, so the method
                // reports false instead of success.
                if(imageBankPath != null && _dialogService.DisplayImageBankDialog(filePath, imageBankPath))
                {
                    return false; // user chose to cancel the export
                }

                return true;

            }
            catch(Exception exception)
            {
                // The partly written file is removed after logging, so a failed export leaves no
                // archive behind.
                RLog.Error(exception, "Store Measurement Components to Binary failed.");
                try
                {
                    if(File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch(Exception deleteException)
                {
                    // A failed delete is only logged, so the original exception is still the one
                    // that is rethrown.
                    RLog.Error(deleteException, "Failed to delete binary file after error occurred.");
                }
                // A bare throw keeps the original exception and its stack for the caller.
                throw;
            }
        }

        /// <summary>
        /// Collect the results for each measurement and store these along with the
        /// images into a single binary file.
        /// </summary>
        private async Task OnExportMeasurements()
        {
            // Declared outside the try so the finally block can close the window whatever the
            // outcome.
            IProcessControl processControl = null;
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Multiselect = false,
                };

                // Dismissing the folder dialog ends the method without exporting or showing a
                // message.
                if(dialog.ShowDialog() is true)
                {
                    // The file name is built from the local time formatted as year, month and day,
                    // then hour, minute and second.
                    string filePath = Path.Combine(dialog.FolderName, $"Export_{DateTime.Now:yyyyMMdd_HHmmss}.raa");
                    var exportSuccessful = false;
                    processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"));
                    var cts = new CancellationTokenSource();
                    // The worker reads the token back from the progress control, so cancellation
                    // comes from whatever source the control holds.
                    processControl.CancellationTokenSource = cts;
                    processControl.SetSteps(
                    [
                        "LOC_Export_Xyz_Step1",
                        "LOC_Export_Res_Step1",
                    ]);

                    // BandPlotData is captured before the export body runs; it supplies the vault
                    // identifier and the search and order predicates used for the export.
                    var data = _resultsService.BandPlotData;
                    // The export body runs through AsyncHelper.RunInThread, and its completion is
                    // awaited before the window is closed.
                    await AsyncHelper.RunInThread(async () =>
                    {
                        try
                        {
                            exportSuccessful = await ExportMeasurementComponentsToBinaryAsync(filePath, processControl.CancellationTokenSource.Token,
                                data.Service.VaultIdentifier,
                                data.Service.SearchPredicateMeta, data.Service.OrderPredicateMeta,
                                (x, count) =>
                                {
                                    // The callback gets the running readout count as a double.
                                    // Example: the third of 40 measurements gives progress 0.075
                                    // and "Readout 3 of 40". With zero matches the loop never
                                    // runs, so the callback never divides by zero.
                                    var step = (int)x; // current readout;
                                    var totalSteps = count; //total as the counter is only updated once per measurement, regardless of files
                                    var progress = (double)x / count;
                                    processControl.SetProgress(new ProcessControlProgressUpdateEventArgs(progress, $"Readout {step} of {totalSteps}", step));
                                });
                        }
                        catch(Exception exception)
                        {
                            // Only the message carries over into the new exception, which the
                            // outer catch logs and reports as a save error.
                            throw new Exception(exception.Message);
                        }
                    });
                    
                    // The normal path resets IsSaving and closes the window here; the finally
                    // block repeats both steps.
                    IsSaving = false;

                    processControl.Close();

                    // False comes only from the image bank dialog choice, so the user gets a
                    // cancellation notice instead of an error.
                    if(!exportSuccessful)
                    {
                        _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure, including one raised inside the worker, ends here with a log entry
                // and a generic save error message.
                RLog.Error(e, "exporting measurement components to binary failed!");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageBoxImage.Warning);
            }
            finally
            {
                // Runs on every exit, so IsSaving is reset and the window is closed even when the
                // export throws.
                IsSaving = false;
                processControl?.Close();
            }
        }

        #endregion
    }
}
