/*
 * Handles batch assignment and pager navigation for the measurement results table, with every
 * command working through the shared ResultsService. Batch commands set each result's Batch,
 * persist it with UpdatedAllMetaData, then call RefreshDataCascade. Results in the default batch
 * are stored with an empty Batch. One name dialog serves both adding and renaming, and the two
 * modes differ only by _isEditingBatch and _batchNameToEdit. Pager commands shift
 * CurrentPageButtonsOffset and pass a signed page delta to UpdatePageButtons. Activation registers
 * this instance with the messenger, and deactivation unregisters it and detaches the collection
 * and item handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Dialog;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl
{
    public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
    {
        #region Commands

        /// <summary>
        /// Saves a result's metadata on a background thread. A Batch equal to the default name in
        /// any case is stored as empty text. If the saved Batch differs from the selected batch
        /// link's name, the result is removed from the current view and the data is refreshed. A
        /// result whose Batch is null is saved but not removed.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void UpdateDbMeasurementMeta(AesthetixCompositeResult compositeResult)
        {
            var result = compositeResult;
            if ((result.Batch?.ToLowerInvariant() ?? "").Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase))
                result.Batch = "";
            AsyncHelper.RunInThread(async () =>
            {
                await ResultsService.UpdatedAllMetaData(result);

                if (result.Batch == null)
                    return;
                if (!string.Equals(result.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    ResultsService.RemoveItem(result);
                    await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, true, false, false);
                }
            });
        }

        /// <summary>
        /// Copies a result's measurement meta and component from the internal vault into the local
        /// vault. Results that are already Local or InProgress are skipped, and marking the result
        /// InProgress first makes repeated calls return early.
        /// </summary>
        private async Task UploadMeasurementComponent(AesthetixCompositeResult aesthetixResult)
        {
            //Check if already uploading or local
            if (aesthetixResult.PersistenceStatus is DataPersistenceStatus.Local or DataPersistenceStatus.InProgress) return;

            try
            {
                var previousStatus = aesthetixResult.PersistenceStatus;
                aesthetixResult.PersistenceStatus = DataPersistenceStatus.InProgress;
                var vaultService = Ioc.Resolve<IVaultService>();
                var defaultVault = await vaultService.GetInternalVault();

                if (defaultVault?.Identifier != null)
                {
                    var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(defaultVault.Identifier, aesthetixResult.SourceId);
                    var component = await vaultService.GetMeasurementBySourceIdentifier(defaultVault.Identifier, aesthetixResult.SourceId, true);

                    if (meta != null && component != null)
                    {
                        var localVault = await vaultService.GetLocalVault();
                        if (localVault?.Identifier != null)
                        {
                            await vaultService.AddComponentMeasurement(localVault.Identifier, meta, component);

                            aesthetixResult.PersistenceStatus = DataPersistenceStatus.Local;
                            // Tells messenger listeners that a new database entry exists for this
                            // result.
                            StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Create, aesthetixResult)));
                        }
                    }
                }

                // When any vault, meta or component lookup returns null, the status is still
                // InProgress at this point, so the status from before the call is restored.
                if (aesthetixResult.PersistenceStatus == DataPersistenceStatus.InProgress)
                    aesthetixResult.PersistenceStatus = previousStatus;
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Failed to create database entry.");
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
                // Any exception leaves the result marked Error and sends a log file without
                // waiting for it to finish.
                aesthetixResult.PersistenceStatus = DataPersistenceStatus.Error;
            }
        }

        /// <summary>
        /// Records when the batch was last used and makes it the selected batch. Listeners are then
        /// notified to update the batch links.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void SelectBatch(TableBatchLink link)
        {
            link.LastAccessedTime = DateTime.Now;
            ResultsService.SelectedBatchLink = link;
            ResultsService.OnBatchLinksUpdated();
        }

        /// <summary>
        /// Flips the lock flag and notifies listeners so the batch link display reflects it.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void ToggleBatchProtection()
        {
            BatchesLocked = !BatchesLocked;
            ResultsService.OnBatchLinksUpdated();
        }

        /// <summary>
        /// Closes the shared name dialog, either creating a batch from the selected results or
        /// renaming the batch chosen in EditBatch. Blank or whitespace input acts like Cancel. A
        /// name matching any existing link case-insensitively keeps the dialog open and shows a
        /// warning. When editing, a new name that differs only in case from the old one, such as
        /// "Run1" to "RUN1", also matches the batch itself.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async void ConfirmBatchName()
        {
            var batchName = BatchNameInput?.Trim();
            if (string.IsNullOrEmpty(batchName))
            {
                IsBatchNameDialogOpen = false;
                BatchNameInput = string.Empty;
                return;
            }

            if (ResultsService.BatchLinks.Any(link => string.Equals(link.Name, batchName, StringComparison.InvariantCultureIgnoreCase)))
            {
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_Batch_Name_Exists_Error", MessageIcons.Warning);
                return;
            }

            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;

            if (_isEditingBatch)
            {
                var linkToEdit = ResultsService.BatchLinks.FirstOrDefault(item =>
                    string.Equals(item.Name, _batchNameToEdit, StringComparison.InvariantCultureIgnoreCase));
                if (linkToEdit != null)
                {
                    var oldName = linkToEdit.Name;
                    // The matching results are copied into a list first, so the loop works over a
                    // fixed set while each Batch and its metadata are rewritten.
                    var itemsToUpdate = ResultsService.CachedCompositeResults
                        .Where(r => string.Equals(r.Batch, oldName, StringComparison.InvariantCultureIgnoreCase))
                        .ToList();
                    foreach (var result in itemsToUpdate)
                    {
                        result.Batch = batchName;
                        await ResultsService.UpdatedAllMetaData(result);
                    }
                }
            }
            else
            {
                // In add mode only results marked IsSelected receive the new name. With none
                // selected, only the notification and refresh below run.
                var items = ResultsService.CachedCompositeResults.Where(e => e.IsSelected).ToList();
                if (items.Any())
                {
                    await ApplyBatch(batchName, items);
                    AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
                }
            }

            // Runs in both modes so the batch link list and the table reflect the new or renamed
            // batch. The edit target is then cleared.
            ResultsService.OnBatchLinksUpdated();
            await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, forceBatchRefresh: true);
            _batchNameToEdit = string.Empty;
        }

        [RelayCommand]
        [LogCommand]
        private void CancelBatchName()
        {
            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;
        }

        /// <summary>
        /// Clearing the edit flag makes ConfirmBatchName take the path that applies the name to the
        /// selected results.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void AddNewBatch()
        {
            _isEditingBatch = false;
            IsBatchNameDialogOpen = true;
        }

        /// <summary>
        /// Stores the old name so ConfirmBatchName can find the link and its results, and pre-fills
        /// the input with it.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void EditBatch(TableBatchLink batch)
        {
            _isEditingBatch = true;
            _batchNameToEdit = batch.Name ?? string.Empty;
            BatchNameInput = batch.Name ?? string.Empty;
            IsBatchNameDialogOpen = true;
        }

        /// <summary>
        /// Deletes the batch for the current module and refreshes the table. The method is async
        /// void, so failures are caught and logged here rather than surfacing to a caller.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async void DeleteBatch(TableBatchLink batch)
        {
            try
            {
                await ResultsService.DeleteBatch(batch.Name, CurrentUserConfiguredModule?.Module);
                await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module);
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Failed to delete batch.");
            }
        }

        /// <summary>
        /// Puts one result into the selected batch. With no selected batch it goes into the default
        /// batch, which ApplyBatch stores as empty text.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task AddToBatch(object obj)
        {
            if (obj != null)
            {
                await ApplyBatch(ResultsService.SelectedBatchLink?.Name ?? ResultsService.DefaultBatchName, [(AesthetixCompositeResult)obj]);
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
            }
        }

        /// <summary>
        /// Assigns a batch to each item and persists only the items whose Batch actually changes.
        /// It refreshes once at the end, and only if something changed.
        /// </summary>
        public async Task ApplyBatch(string batchName, IEnumerable<AesthetixCompositeResult> items)
        {
            // Passing the default name in any case stores an empty Batch, so default-batch results
            // all carry "".
            string targetBatchName = batchName.Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase) ? "" : batchName;
            bool changed = false;
            foreach (AesthetixCompositeResult result in items)
            {
                // This comparison is ordinal and case-sensitive, so "run1" to "Run1" counts as a
                // change and is saved.
                if (result.Batch != targetBatchName)
                {
                    result.Batch = targetBatchName;
                    await AesthetixResultService.Instance.UpdatedAllMetaData(result);
                    changed = true;
                }
            }
            if (changed)
                await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, true, false, false);
        }

        /// <summary>
        /// Moves one result back to the default batch.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task RemoveFromBatch(object obj)
        {
            string defaultBatchName = ResultsService.DefaultBatchName;

            if (obj != null)
            {
                AesthetixCompositeResult result = obj as AesthetixCompositeResult;
                // After this line Batch holds the default name rather than "". ApplyBatch
                // therefore always sees a difference and writes "" and refreshes.
                result.Batch = defaultBatchName;
                await ApplyBatch(defaultBatchName, [result]);
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
            }
        }

        /// <summary>
        /// Advances one page unless the current page is the last one. If the next page has no
        /// button in the visible window, the window slides forward by one before the page buttons
        /// update.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void IncrementPage()
        {
            if (ResultsService.CurrentPage.Index + 1 < ResultsService.MeasurementPageCount)
            {
                if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index + 1) == null
                && ResultsService.CurrentPageButtonsOffset < ResultsService.MeasurementPageCount)
                {
                    ResultsService.CurrentPageButtonsOffset++;
                }

                ResultsService.UpdatePageButtons(1);
            }
        }

        /// <summary>
        /// Jumps forward to the next multiple of the pager limit. For example, with limit 5, offset
        /// 3 and 20 pages, remainder is 2 and the offset becomes 5. If that jump would pass
        /// pageCount minus limit, the offset is clamped there instead. With limit 5, offset 12 and
        /// 17 pages, the offset stays 12, while UpdatePageButtons still receives 3.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void IncrementByPageLimit()
        {
            int remainder = ResultsService.PagerButtonLimit - (ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit);
            if (ResultsService.CurrentPageButtonsOffset < ResultsService.MeasurementPageCount - remainder)
            {
                if (ResultsService.CurrentPageButtonsOffset + remainder > ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit)
                {
                    ResultsService.CurrentPageButtonsOffset = ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit;
                }
                else
                {
                    ResultsService.CurrentPageButtonsOffset += remainder;
                }
                ResultsService.UpdatePageButtons(remainder);
            }
        }

        /// <summary>
        /// Jumps back to the previous multiple of the limit. With limit 5 and offset 7, remainder
        /// is first 3 and then becomes 2, giving offset 5. With offset 10, remainder stays 5,
        /// giving offset 5.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void DecrementByPageLimit()
        {
            int remainder = ResultsService.PagerButtonLimit - (ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit);
            if (remainder < ResultsService.PagerButtonLimit)
            {
                remainder = ResultsService.PagerButtonLimit - remainder;
            }
            if (ResultsService.CurrentPageButtonsOffset > 0)
            {
                if (ResultsService.CurrentPageButtonsOffset - remainder < 0)
                {
                    ResultsService.CurrentPageButtonsOffset = 0;
                }
                else
                {
                    ResultsService.CurrentPageButtonsOffset -= remainder;
                }
                ResultsService.UpdatePageButtons(-remainder);
            }
        }

        /// <summary>
        /// Moves back one page unless already on page 0. If the previous page has no visible
        /// button, the window slides back by one.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void DecrementPage()
        {
            if (ResultsService.CurrentPage.Index - 1 >= 0)
            {
                if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index - 1) == null
                && ResultsService.CurrentPageButtonsOffset > 0)
                {
                    ResultsService.CurrentPageButtonsOffset--;
                }
                ResultsService.UpdatePageButtons(-1);
            }
        }

        /// <summary>
        /// Resets the window to the start when page 0 is not visible. It then moves by minus the
        /// current index to reach page 0. Without a selected batch, only the offset can change.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void GoToFirstPage()
        {
            if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == 0) == null)
            {
                ResultsService.CurrentPageButtonsOffset = 0;
            }

            if (ResultsService.SelectedBatchLink != null)
                ResultsService.UpdatePageButtons(-ResultsService.SelectedBatchLink.LastPagerLink.Index);
        }

        /// <summary>
        /// Places the window so the last page is visible. For example, 23 pages with limit 5 gives
        /// limNum 4 and rem 3, so the offset is 3 + 15 = 18. Ten pages gives offset 5, and seven
        /// pages gives offset 2. The page delta is the last index minus the current index.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void GoToLastPage()
        {
            if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.MeasurementPageCount - 1) == null)
            {
                (int limNum, int rem) = Math.DivRem(ResultsService.MeasurementPageCount, ResultsService.PagerButtonLimit);
                if (limNum > 1)
                {
                    ResultsService.CurrentPageButtonsOffset = rem + ((limNum - 1) * ResultsService.PagerButtonLimit);
                }
                else
                {
                    ResultsService.CurrentPageButtonsOffset = rem;
                }
            }

            if (ResultsService.SelectedBatchLink != null)
                ResultsService.UpdatePageButtons(ResultsService.MeasurementPageCount - 1 - ResultsService.SelectedBatchLink.LastPagerLink.Index);
        }

        #endregion

        /// <summary>
        /// RegisterAll subscribes this instance to every message type it handles as a recipient.
        /// The strong-reference messenger keeps it alive until it is unregistered.
        /// </summary>
        protected override void OnActivated()
        {
            StrongReferenceMessenger.Default.RegisterAll(this);

            base.OnActivated();
        }

        /// <summary>
        /// Undoes activation and detaches the handlers from the selection, the cached results
        /// collection and each cached result, so the service's collections no longer hold
        /// references to this view model.
        /// </summary>
        protected override void OnDeactivated()
        {
            StrongReferenceMessenger.Default.UnregisterAll(this);

            SelectedResults.CollectionChanged -= SelectedResults_CollectionChanged;
            ResultsService.CachedCompositeResults.CollectionChanged -= Items_CollectionChanged;

            foreach (AesthetixCompositeResult item in ResultsService.CachedCompositeResults)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            base.OnDeactivated();
        }
    }
}
