/*
 * Implements the command handlers of the ID standard measurement view model, each exposed as a
 * generated relay command and tagged for logging. Pager commands shift the results service's
 * button offset and pass a signed step to UpdatePageButtons. The batch commands share the
 * _isEditingBatch and _batchNameToEdit fields with the batch-name dialog, so AddNewBatch or
 * EditBatch must run before ConfirmBatchName reads them. Moving rows between batches goes through
 * ApplyBatch, which saves each changed row and then refreshes the data once. The image handlers
 * capture the mouse on a canvas on press and release it on release.
 */
using AppearanceElementsApp.Base.Aspects;
using static AppearanceElementsApp.Business.Behaviors.MouseEventBehavior;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Jalsavo.SeltaVex.Services.Ioc;

using AppearanceElementsApp.Business.Services.Help;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        [RelayCommand]
        [LogCommand]
        private void DecrementByPageLimit()
        {
            // Steps back to the previous multiple of PagerButtonLimit. With limit 5 and offset 7,
            // 5 - 2 = 3 is below the limit, so the step becomes 2 and the offset lands on 5. With
            // offset 10, 5 - 0 = 5 is kept, and the offset also lands on 5.
            int offsetForCleanRollback = _resultsService.PagerButtonLimit - _resultsService.CurrentPageButtonsOffset % _resultsService.PagerButtonLimit;
            if(offsetForCleanRollback < _resultsService.PagerButtonLimit)
            {
                offsetForCleanRollback = _resultsService.PagerButtonLimit - offsetForCleanRollback;
            }

            // This guard runs after the step is computed, so at offset zero nothing changes and no
            // button update is sent.
            if (_resultsService.CurrentPageButtonsOffset <= 0) return;
            _resultsService.CurrentPageButtonsOffset =
                Math.Max(0, _resultsService.CurrentPageButtonsOffset - offsetForCleanRollback);
            // UpdatePageButtons receives the signed step here, not the new offset.
            _resultsService.UpdatePageButtons(-offsetForCleanRollback);
        }

        [RelayCommand]
        [LogCommand]
        private void GoToFirstPage()
        {
            // The offset is reset only when page index 0 is not among the loaded pages.
            if (_resultsService.MeasurementPages.All(e => e.Index != 0))
                _resultsService.CurrentPageButtonsOffset = 0;
            // Passes minus the last pager link's index as the step. If there is no selected batch
            // link or no last link, no update is sent.
            if (_resultsService.SelectedBatchLink?.LastPagerLink is { } lastpagerLink) _resultsService.UpdatePageButtons(-lastpagerLink.Index);
            
        }


        [RelayCommand]
        [LogCommand]
        private void GoToLastPage()
        {
            if (_resultsService.MeasurementPages.All(e => e.Index != _resultsService.MeasurementPageCount - 1))
            {
                // With 23 pages and limit 5, DivRem gives 4 remainder 3, so the offset is 3 + 3 *
                // 5 = 18. With 7 pages the quotient is 1, so the offset is just the remainder, 2.
                var lastPoint = Math.DivRem(_resultsService.MeasurementPageCount, _resultsService.PagerButtonLimit);
                _resultsService.CurrentPageButtonsOffset = lastPoint.Quotient > 1 ? lastPoint.Remainder + (lastPoint.Quotient - 1) * _resultsService.PagerButtonLimit : lastPoint.Remainder;
            }
            // The step runs from the last pager link's index to the final page index. With 23
            // pages and index 4, that is 22 - 4 = 18.
            if (_resultsService.SelectedBatchLink?.LastPagerLink is { } lastPagerLink) _resultsService.UpdatePageButtons(_resultsService.MeasurementPageCount - 1 - lastPagerLink.Index);
        }

        [RelayCommand]
        [LogCommand]
        private void SelectBatch(TableBatchLink link)
        {
            if (link == null) return;

            // Records the access time before the link becomes the selection, so listeners notified
            // below see the new time.
            link.LastAccessedTime = DateTime.Now;

            _resultsService.SelectedBatchLink = link;
            _resultsService.OnBatchLinksUpdated();
        }

        [RelayCommand]
        [LogCommand]
        private void ToggleBatchProtection()
        {
            BatchesLocked = !BatchesLocked;
            // Listeners are notified after the flip, so they read the new lock state.
            _resultsService.OnBatchLinksUpdated();
        }

        [RelayCommand]
        [LogCommand]
        private void AddNewBatch()
        {
            // Puts the dialog in add mode, so ConfirmBatchName creates a batch instead of renaming
            // one.
            _isEditingBatch = false;
            BatchNameInput = string.Empty;
            IsBatchNameDialogOpen = true;
        }

        [RelayCommand]
        [LogCommand]
        private void EditBatch(TableBatchLink batch)
        {
            if (batch == null) return;

            _isEditingBatch = true;
            // Keeps the old name as the rename key, because BatchNameInput will hold the edited
            // text.
            _batchNameToEdit = batch.Name ?? string.Empty;
            BatchNameInput = batch.Name ?? string.Empty;
            IsBatchNameDialogOpen = true;

        }

        [RelayCommand]
        [LogCommand]
        private async Task ConfirmBatchName()
        {
            var name = BatchNameInput?.Trim();
            // A blank name closes the dialog with no change, and this path leaves the input text
            // uncleared.
            if (string.IsNullOrWhiteSpace(name))
            {
                IsBatchNameDialogOpen = false;
                return;
            }

            if (_isEditingBatch)
            {
                await _resultsService.RenameBatch(_batchNameToEdit, name);
            }
            else
            {
                // Rows are assigned only when AddBatch reports that the batch was added.
                var added = await _resultsService.AddBatch(name);
                if (added)
                {
                    await ApplyBatch(name, BatchActionRows());
                    if (SelectedTableRow != null) SelectedTableRow.Batch = name;
                }
            }

            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;
        }

        [RelayCommand]
        [LogCommand]
        private void CancelBatchName()
        {
            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;
        }

        [RelayCommand]
        [LogCommand]
        private async Task DeleteBatch(TableBatchLink batch)
        {
            if (batch == null) return;
            await _resultsService.DeleteBatch(batch.Name);
        }

        private List<IdCompositeResult> BatchActionRows()
        {
            // A multi-selection takes priority and is copied. Otherwise the single selected row is
            // used, and with no selection the list is empty.
            return SelectedTableRows.Count > 0
                ? SelectedTableRows.ToList()
                : SelectedTableRow == null
                    ? new List<IdCompositeResult>()
                    : [SelectedTableRow];
        }


        public async Task ApplyBatch(string batchName, IEnumerable<IdCompositeResult> rows)
        {
            // The default batch name, matched without regard to case, is stored as an empty
            // string.
            var targetBatchName = batchName.Equals(_resultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase)
                ? string.Empty // ungroup (default)
                : batchName;

            var anyChanged = false;
            foreach (var row in rows)
            {
                // Rows already in the target batch are skipped, so they are neither saved again
                // nor counted as changed.
                if (row.Batch == targetBatchName) continue;

                row.Batch = targetBatchName;
                await _resultsService.UpdatedAllMetaData(row);
                anyChanged = true;
            }

            // A single cascade refresh runs after all saves, and only when at least one row
            // changed.
            if (anyChanged)
            {
                await _resultsService.RefreshDataCascade(IdModule.Default, true);
            }
        }

        [RelayCommand]
        [LogCommand]
        private async Task AddToBatch()
        {
            // With no selected batch link, the default name is used, which ApplyBatch turns into
            // removing the rows from their batch.
            var batchName = _resultsService.SelectedBatchLink?.Name ?? _resultsService.DefaultBatchName;
            await ApplyBatch(batchName, BatchActionRows());
        }

        [RelayCommand]
        [LogCommand]
        private async Task RemoveFromBatch()
        {
            await ApplyBatch(_resultsService.DefaultBatchName, BatchActionRows());
        }



        [RelayCommand]
        [LogCommand]
        private void SetView(int index)
        {
            SelectedViewIndex = index;
        }

        [RelayCommand]
        [LogCommand]
        private void SetMeasurementCount(int count)
        {
            UserSetMeasurementCount = count;
        }

        [RelayCommand]
        [LogCommand]
        private void SetTimerInterval(int seconds)
        {
            // Converts seconds to milliseconds, for example 5 to 5000.
            UserSetTimeInterval = seconds * 1000;
        }

        [RelayCommand]
        [LogCommand]
        private void ShowMeasureHelp()
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HIdInlineMeasureHelp);
        }


        [RelayCommand]
        [LogCommand]
        // Called when the mouse is pressed over the Image
        private void ImageMouseDown(MouseEventArgsWithParameter args)
        {
            var e = args.MouseEventArgs;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (args.CommandParameter is Canvas canvas)
                {
                    var clickedPoint = e.GetPosition(canvas);
                    // Capturing the mouse sends later move and up events to the canvas even when
                    // the pointer leaves it.
                    canvas.CaptureMouse();
                }
            }
        }

        [RelayCommand]
        [LogCommand]
        private void ImageMouseMove(MouseEventArgsWithParameter args)
        {
            var e = args.MouseEventArgs;
            if (args.CommandParameter is not Canvas canvas)
            {
                return;
            }

            e.GetPosition(canvas);
        }


        // Called when the mouse is released over the Image
        [RelayCommand]
        [LogCommand]
        private void ImageMouseUp(MouseEventArgsWithParameter args)
        {
            if (args.CommandParameter is Canvas canvas)
            {
                // Ends the capture taken in ImageMouseDown.
                canvas.ReleaseMouseCapture();
            }
        }
        
        [RelayCommand]
        [LogCommand]
        private async Task TableCellEdited((IdCompositeResult Row, string ColumnName) args)
        {
            // The edited field is saved before the refresh, so the refreshed data includes the
            // edit.
            await _resultsService.UpdateResultField(args.Row,args.ColumnName);
            await _resultsService.RefreshDataCascade(IdModule.Default, true);
        }
    }
}
