/*
 * Grid command handlers for the results table. They clear the batch of selected results after a
 * yes/no prompt, reassign the batch of dropped rows, upload results dropped onto the control, and
 * export the selection. Each batch change goes through ResultsService.UpdatedAllMetaData, one
 * result at a time and awaited in turn.
 */
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppearanceElementsApp.UI.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System.Collections.Concurrent;
using Syncfusion.UI.Xaml.Grid;
using CommunityToolkit.Mvvm.Messaging;
using Syncfusion.Data;
using Syncfusion.Windows.Shared;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl
{
    public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient,
        IRecipient<AesthetixDbResultAddedMessage>,
        IRecipient<AesthetixDbResultRemovedMessage>,
        IRecipient<ExternalDbResultUpdatedMessage>
    {
        [RelayCommand]
        private async Task RemoveWithConfirmation(object parameter)
        {
            if (parameter is GridRecordContextMenuInfo gridRecord)
            {
                var grid = gridRecord.DataGrid;
                // Nothing changes unless the user confirms the yes/no prompt.
                if (_dialogService.ShowYesNoMessageBox("LOC_Attention", "LOC_Removal_Of_Batches"))
                {
                    // ToList takes a snapshot of the selection before the awaits; Cast throws if a
                    // selected item is not a CompositeResult.
                    foreach (var compositeResult in grid.SelectedItems.ToList().Cast<CompositeResult>())
                    {
                        compositeResult.Batch = null;
                        await ResultsService.UpdatedAllMetaData(compositeResult);
                    }

                    // The batch list is refreshed once, only after every result has been updated.
                    await ResultsService.UpdateBatches(true);
                }
            }
        }
        [RelayCommand]
        private async Task OnRecordDrop(List<object> parameters)
        {
            // The parameters must hold drop args at index 0 and the grid at index 1, or indexing
            // throws; a target that is not an int ends the command.
            if (parameters[0] is GridRowDropEventArgs args &&
               parameters[1] is SfDataGrid grid &&
               args.TargetRecord is int targetRecordIndex)
            {
                var records = args.DraggingRecords
                    ?.Where(item => item is CompositeResult)
                    .Cast<CompositeResult>()
                    .ToList();

                // Only CompositeResult items are moved, so a drop with none of them is ignored.
                if (records == null || records.Count <= 0)
                    return;

                

                // The target index is mapped to a row index and back to a record index; a negative
                // row means there is no valid target.
                var rowIndex = GridIndexResolver.ResolveToRowIndex(grid, targetRecordIndex);
                if (rowIndex < 0)
                    return;

                var recordIndex = GridIndexResolver.ResolveToRecordIndex(grid, rowIndex);


                // With grouping active, the index points into DisplayElements, where groups and
                // records are mixed; otherwise it points into the flat record list.
                NodeEntry targetNodeEntry = grid.View.TopLevelGroup != null
                    ? grid.View.TopLevelGroup.DisplayElements[recordIndex]
                    : grid.View.Records[recordIndex];

                switch (targetNodeEntry.IsGroups)
                {
                    case true:

                        foreach (var item in records)
                        {
                            // Dropping onto a group header gives the items that group's key, cast
                            // to string, as their batch.
                            item.Batch = (string)((Group)targetNodeEntry).Key;
                            await ResultsService.UpdatedAllMetaData(item);
                        }
                        break;
                    case false when targetNodeEntry.IsRecords:
                        {
                            var dataRecord = ((RecordEntry)targetNodeEntry).Data as CompositeResult;

                            foreach (var item in records)
                            {
                                // Dropping onto a record copies that record's batch; if its data
                                // is not a CompositeResult, the batch becomes null. Entries that
                                // are neither groups nor records change nothing.
                                item.Batch = dataRecord?.Batch;
                                await ResultsService.UpdatedAllMetaData(item);
                            }
                        }
                        break;
                }

            }
        }

        [RelayCommand]
        private async Task Loaded(DragEventArgs e)
        {
            var records = ExtractRecordsFromDragEventArgs(e);
            // When extraction yields null, nothing is uploaded, and each extracted result is
            // uploaded in turn.
            if (records is null)
                records = new List<CompositeResult>();
            foreach (var item in records)
            {
                await UploadMeasurementComponent(item);
            }
        }
        [RelayCommand]
        private async Task ExportList()
        {
            if (SelectedResults.Count > 0)
            {
                // A snapshot of the selection is exported with at most three ExportSelectedResult
                // calls running at once.
                await Parallel.ForEachAsync(SelectedResults.ToList(), new ParallelOptions { MaxDegreeOfParallelism = 3 }, ExportSelectedResult);
            }
        }
    }
}
