/*
 * Adds the table actions of the TAMS module view model: recalculating selected results from stored
 * measurement data, uploading dropped records, and uploading selected cached results when a
 * take-measurement intent arrives. Recalculation reads the selection from TableControlViewModel,
 * reloads each result's measurement from the internal vault, converts it back into the result, and
 * saves it through _resultsService once TamsDevice has added bands. Both upload paths pass each
 * record to UploadMeasurementComponent.
 */
using System.Windows;
using AppearanceElementsApp.Business.Converters.Tams;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Quartz.Impl.Triggers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Extensions;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.RilNetCalculations.Business.Tams.Models;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules
{
    public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
    {
        #region Recalculate
        [RelayCommand]
        private async Task RecalculateSelected()
        {
            // Null when there is no table view model; Cast throws if any selected item is not a
            // TamsCompositeResult.
            var records = TableControlViewModel?.SelectedResults.Cast<TamsCompositeResult>().ToList();
            if (records == null || records.Count == 0)
            {
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Results_Selected", MessageIcons.Warning);
                return;
            }
            // The selection count is passed to the confirmation prompt, and nothing is
            // recalculated unless the user answers yes.
            if (_dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Recalculate_Selected", records.Count))
            {
                foreach (var compositeResult in records)
                {
                    // Only results whose files are not loaded yet are rebuilt; the others are
                    // skipped.
                    if (!compositeResult.FilesLoaded)
                    {
                        // The vault service and internal vault are resolved again for each record;
                        // without an internal vault identifier the record is left unchanged.
                        var vaultService = Ioc.Resolve<IVaultService>();
                        var internalVault = await vaultService.GetInternalVault();
                        if (internalVault?.Identifier != null)
                        {
                            MeasurementMeta? meta = await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, compositeResult.SourceId);
                            if (meta?.MeasurementIdentifier != null)
                            {
                                // The measurement fetch and the conversion below run on the thread
                                // pool, so the UI thread is not blocked while awaiting them.
                                MeasurementComponent? component = await Task.Run(() =>
                                   vaultService.GetMeasurement(internalVault.Identifier, meta.MeasurementIdentifier, true));
                                if (component != null)
                                {
                                    var resultsConverter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();
                                    await Task.Run(() =>
                                    {
                                        resultsConverter.ConvertToResult(meta,
                                            component,
                                            compositeResult!);
                                    });
                                    // Bands are calculated only when the conversion produced map
                                    // plot data, and the result is written to the internal
                                    // database only when the device returned band results.
                                    if (compositeResult.MapPlotData != null)
                                    {
                                        var bandResults = TamsDevice?.CalculateBands(compositeResult);
                                        if (bandResults != null)
                                        {
                                            var updatedResult = TamsResultConverter.AddBandsToResult(bandResults, compositeResult);
                                            await _resultsService.UpdateResultInInternalDb(updatedResult);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Recalculate
        #region Drag and Drop
        /// <summary>
        /// Uploads the records carried by the drag data one after another in their order; if none
        /// can be extracted, the drop does nothing.
        /// </summary>
        public static async Task Table_Drop(object sender, DragEventArgs e, TamsModuleBaseViewModel viewModel)
        {
            var records = ExtractRecordsFromDragEventArgs(e);
            if (records != null)
            {
                foreach (var record in records)
                {
                    await UploadMeasurementComponent(record);
                }
            }
        }
        #endregion Drag and Drop
        #region Take measurement intent
        /// <summary>
        /// Uploads every cached result marked as selected, with at most three uploads running at
        /// once; completion order is not fixed.
        /// </summary>
        public async Task OnTakeMeasurementIntent()
        {
            var selectedResults = _resultsService
                   .CachedCompositeResults
                   .Where(r => r.IsSelected)
                   .ToList();
            if (selectedResults.Count > 0)
            {
                await Parallel.ForEachAsync(
                    selectedResults,
                    new ParallelOptions { MaxDegreeOfParallelism = 3 },
                    async (result, _) =>
                    {
                        await UploadMeasurementComponent(result);
                    });
            }
        }
        #endregion Take measurement intent
    }
}
