/*
 * Opens or closes a measurement result's detail view and reassigns results to batches from grid
 * actions. ToggleResultDetailsAsync collapses whichever result ResultsService currently marks as
 * expanded. On first opening it loads the result's files from the internal vault on background
 * tasks. It then marks the new result as expanded and refreshes the module-specific plots. Each
 * toggle takes a new cancellation source, and the busy indicator is cleared only by the call whose
 * source is still current. DeleteResultsAsync and OnDropGridRow change the Batch value of results
 * and then save their metadata through ResultsService.
 */
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services;
using Ioc = Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Converters;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl
{
    public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
    {
        #region --- Details Open/Close ---

        private async Task ToggleResultDetailsAsync(AesthetixCompositeResult result)
        {
            // Results still being persisted are ignored, so their details are not loaded or
            // released while a save runs.
            if (result == null || result.PersistenceStatus == DataPersistenceStatus.InProgress)
            {
                return;
            }

            CancellationTokenSource cancellationTokenSource = StartDetailsLoad();
            CancellationToken loadToken = cancellationTokenSource.Token;

            try
            {
                AesthetixCompositeResult previousResult = ResultsService.ExpandedResult;
                // Matching SourceIds mean the already expanded result was clicked again, so the
                // else branch collapses it. A null previous result always takes the expand path
                // unless the SourceId is also null.
                if (result.SourceId != previousResult?.SourceId)
                {
                    if (previousResult != null)
                    {
                        previousResult.IsDetailsOpen = false;
                        ResultsService.ReleaseResultResources(previousResult);
                    }

                    if (!result.FilesLoaded)
                    {
                        ShowBusyIndicator = true;
                        Dispatcher uiDispatcher = Application.Current.Dispatcher;
                        IVaultService vaultService = Ioc.Ioc.Resolve<IVaultService>();
                        Vault internalVault = await vaultService.GetInternalVault();
                        // Without a vault identifier nothing is loaded, but expansion still
                        // continues below with whatever data the result already holds.
                        if (internalVault?.Identifier != null)
                        {
                            MeasurementMeta meta = await Task.Run(async () => await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, result.SourceId), loadToken);

                            // Checked after each awaited step so that a newer toggle stops this
                            // load before it writes into the result.
                            loadToken.ThrowIfCancellationRequested();

                            if (meta != null)
                            {
                                if (meta.MeasurementIdentifier != null)
                                {
                                    MeasurementComponent component = await Task.Run(async () => await vaultService.GetMeasurement(internalVault.Identifier!, meta.MeasurementIdentifier!, true), loadToken);

                                    loadToken.ThrowIfCancellationRequested();

                                    IMeasurementResultConverter<AesthetixCompositeResult> converter = Ioc.Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>();
                                    await Task.Run(() => converter.ConvertFiles(component, result), loadToken);
                                }

                                // Runs whenever meta exists, even when it has no measurement
                                // identifier and no files were converted.
                                await Task.Run(result.ApplyMetaToSelf, loadToken);

                                loadToken.ThrowIfCancellationRequested();

                                // FilesLoaded becomes true only on this path, so a result whose
                                // meta was not found is fetched again on its next expansion.
                                await uiDispatcher.InvokeAsync(() => result.FilesLoaded = true);
                            }
                        }
                    }

                    loadToken.ThrowIfCancellationRequested();

                    GlossIndicatorCoord = result.ComPixelCoord;

                    ResultsService.ExpandResult(result);

                    if (result.ModuleId == _moduleService.GetModuleByName("SurfaceBrilliance")?.Guid.ToString())
                    {
                        UpdateHdrImage();
                        UpdateGlossProfile();
                    }
                    else if (result.ModuleId == _moduleService.GetModuleByName("Texture")?.Guid.ToString())
                    {
                        // Places the cell indicator at the centre of the 3D cell plot, for example
                        // (320, 240) for a 640 by 480 plot, or (0, 0) when no plot data exists.
                        CellIndicatorCoord = new Point(result.CellPlotImageData3D?.Width / 2 ?? 0, result.CellPlotImageData3D?.Height / 2 ?? 0);
                        UpdateTextureProfile();
                        CalculateTextureProfileValues();
                    }

                    result.IsDetailsOpen = true;
                }
                else
                {
                    // Collapsing cancels any pending load before the result's resources are
                    // released and the expanded result is cleared.
                    CancelDetailsLoad();
                    ResultsService.ReleaseResultResources(result);
                    ResultsService.ExpandResult(null);
                    result.IsDetailsOpen = false;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled load frees only this result's resources and leaves the expanded
                // state and IsDetailsOpen as they are.
                ResultsService.ReleaseResultResources(result);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Error expanding result details.");
                ResultsService.ReleaseResultResources(result);
                ResultsService.ExpandResult(null);
                result.IsDetailsOpen = false;
            }
            finally
            {
                // A newer toggle replaces the current cancellation source, so an older call
                // finishing late must not hide the busy indicator that the newer load is showing.
                if (_detailsLoadCancellation is null || ReferenceEquals(_detailsLoadCancellation, cancellationTokenSource))
                {
                    ShowBusyIndicator = false;
                }
            }
        }

        #endregion

        #region --- Grid Events ---

        /// <summary>
        /// This method does not remove records. After a yes/no confirmation it clears the Batch of
        /// every selected row, saves each row's metadata, and then refreshes the data once.
        /// </summary>
        public async Task DeleteResultsAsync(object obj)
        {
            if (obj is GridRecordContextMenuInfo menu)
            {
                var grid = menu.DataGrid;

                /// Prompt User
                if (_dialogService.ShowYesNoMessageBox("LOC_Attention", "LOC_Removal_Of_Batches"))
                {
                    /// Update changed results
                    foreach (var result in grid.SelectedItems.ToList().Cast<AesthetixCompositeResult>())
                    {
                        // The selection is copied with ToList before the loop, so the awaited
                        // updates walk a fixed list. Cast throws if a selected item is not an
                        // AesthetixCompositeResult.
                        result.Batch = null;
                        await ResultsService.UpdatedAllMetaData(result);
                    }

                    /// Update All Sessions
                    await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, true, false, false);
                }
            }
        }

        /// <summary>
        /// Expects at least two parameters: the drop event arguments and the grid. Dragged results
        /// take the batch of the group or row they are dropped on.
        /// </summary>
        public async Task OnDropGridRow(List<object> parameters)
        {
            if (parameters[0] is GridRowDropEventArgs args && parameters[1] is SfDataGrid grid)
            {
                if (args.TargetRecord is int targetIndex)
                {
                    List<AesthetixCompositeResult>? draggingRecords = args.DraggingRecords?
                        .Where(item => item is AesthetixCompositeResult)
                        .Cast<AesthetixCompositeResult>()
                        .ToList();

                    if (draggingRecords != null && draggingRecords.Count > 0)
                    {
                        // The drop target is converted from a row index to a record index. When
                        // grouping is active, that index points into DisplayElements, which holds
                        // both group headers and records; otherwise it points into Records.
                        var rowIndex = GridIndexResolver.ResolveToRowIndex(grid, targetIndex);
                        if (rowIndex >= 0)
                        {
                            NodeEntry node = grid.View.TopLevelGroup != null ? grid.View.TopLevelGroup.DisplayElements[(GridIndexResolver.ResolveToRecordIndex(grid, rowIndex))] : 
                                grid.View.Records[(GridIndexResolver.ResolveToRecordIndex(grid, rowIndex))];

                            if (node.IsGroups)
                            {
                                foreach (var item in draggingRecords)
                                {
                                    // Dropping on a group header assigns the group key as the
                                    // batch, which requires the key to be a string.
                                    item.Batch = (string)((Group)node).Key;
                                    await ResultsService.UpdatedAllMetaData(item);
                                }
                            }
                            else if (node.IsRecords)
                            {
                                AesthetixCompositeResult? result = ((RecordEntry)node).Data as AesthetixCompositeResult;
                                foreach (AesthetixCompositeResult item in draggingRecords)
                                {
                                    // Dropping on a row copies that row's batch. If the row is not
                                    // a composite result, the dragged items get a null batch.
                                    item.Batch = result?.Batch;
                                    await ResultsService.UpdatedAllMetaData(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
