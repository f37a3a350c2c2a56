/*
 * Responds to messages about results added, removed or updated elsewhere, and carries out grid
 * context-menu and drag-drop actions on results: averaging the selected rows into a new result,
 * renaming or clearing a batch, and deleting all or dropped results. Each path ends in calls on
 * ResultsService, which holds the displayed list, the selected batch, the paging counters and the
 * expanded result. The view model decides what should change and leaves upkeep of the list to that
 * service. Deletions remove measurements from the internal vault first and then update the local
 * list, paging and batches.
 */
using AppearanceElementsApp.Business.Services.Common;
using AppearanceElementsApp.Business.Services.Database;
using AppearanceElementsApp.Business.Services.Export.Csv;
using AppearanceElementsApp.Business.Services.Export.Pdf;
using AppearanceElementsApp.Business.Services.Import.Csv;
using AppearanceElementsApp.Business.Services.Import.Pdf;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Business.Services.Localization;
using AppearanceElementsApp.Core.Services.Common;
using AppearanceElementsApp.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Session;
using AppearanceElementsApp.Resources;
using AppearanceElementsApp.UI.Commands;
using AppearanceElementsApp.UI.Commands.License;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.Input;
using Database.Base;
using Database.Attributes;
using Entities.User_Software;
using Microsoft.Win32;
using Jalsavo.Calculations.Wrapper.Calculations;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.TreeView.Engine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Tasks;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient,
    IRecipient<AesthetixDbResultAddedMessage>,
    IRecipient<AesthetixDbResultRemovedMessage>,
    IRecipient<ExternalDbResultUpdatedMessage>
{
    /// <summary>
    /// Acts only when the result's module id matches this table's, compared case-insensitively
    /// under the current culture.
    /// </summary>
    public async void Receive(AesthetixDbResultAddedMessage message)
    {
        if (string.Equals(ResultsService.ModuleId, message.Value.Item3?.ModuleId, StringComparison.CurrentCultureIgnoreCase))
        {
            var compositeResult = message.Value.Item3;

            // Add meta to internal result
            await ResultsService.UpdatedAllMetaData(compositeResult);

            //Update Batches
            if (compositeResult.Batch != null && !string.Equals(
                    compositeResult.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                // A result whose batch differs from the selected one does not belong on screen, so
                // it is removed and the batches are refreshed; a null batch keeps it in place.
                ResultsService.RemoveItem(compositeResult);
                await ResultsService.UpdateBatches(true);
            }
        }
    }

    /// <summary>
    /// This will remove a result if it is currently present on the screen, for example a user has moved a result to the Sample/Batch not currently displayed
    /// </summary>
    /// <param name="message"></param>
    public async void Receive(AesthetixDbResultRemovedMessage message)
    {
        if (string.Equals(ResultsService.ModuleId, message.Value.Item3?.ModuleId, StringComparison.CurrentCultureIgnoreCase))
        {
            var compositeResult = message.Value.Item3;

            // Add meta to internal result
            await ResultsService.UpdatedAllMetaData(compositeResult);

            // Unlike the added handler, this comparison is ordinal and case-sensitive; the result
            // is removed only when it belongs to the batch now selected.
            if (compositeResult.Batch == ResultsService.SelectedBatchLink?.Name)
            {
                ResultsService.RemoveItem(compositeResult);
            }
        }
    }

    public async void Receive(ExternalDbResultUpdatedMessage message)
    {
        // The property pattern requires Item1 to be a CompositeResult; the batch named on that
        // result is then reapplied across the whole displayed list.
        if (message is { Item1: CompositeResult result })
        {
            await ApplyBatch(result.Batch, ResultsService.ResultsList);
        }
    }

    /// <summary>
    /// Builds a new result whose module and batch come from the first selected row. Each writable
    /// int or double property receives the mean over the selected rows, and each list of doubles is
    /// averaged element by element. UserComments receives a fixed-width text table of the
    /// individual values behind each averaged double.
    /// </summary>
    private async Task AverageSelectedResults(object obj)
    {
        if (obj is not GridRecordContextMenuInfo menuInfo)
        {
            return;
        }

        var selectedItems = menuInfo.DataGrid.SelectedItems;
        var localizationService = Ioc.Resolve<ILocalizationService>();

        if (selectedItems.FirstOrDefault() is not CompositeResult firstResult)
        {
            return;
        }

        var moduleId = firstResult.ModuleId;
        var batch = firstResult.Batch;

        var averageResult = new CompositeResult
        {
            Batch = batch,
            Sample = localizationService.GetStringFromKey("LOC_Auto_Generated_Average_Title"),
            UserComments = localizationService.GetStringFromKey("LOC_Auto_Generated_Average_Result") + Environment.NewLine + Environment.NewLine,
            ModuleId = moduleId
        };

        var properties = typeof(CompositeResult).GetProperties();

        // Header row with one column per selected result
        for (int index = 0; index < selectedItems.Count; index++)
        {
            // Header line: a blank 30-character label column, then each row index left-aligned in
            // 10 characters; with three rows this gives 30 spaces, a space, then 0, 1 and 2, each
            // padded to 10.
            if (index == 0)
            {
                averageResult.UserComments += $"{"",-30} {index,-10}";
            }
            else
            {
                averageResult.UserComments += $"{index,-10}";
            }
        }

        averageResult.UserComments += Environment.NewLine;

        foreach (var property in properties)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            // Average over int? ignores nulls and returns null when every value is null. The
            // result is rounded away from zero, so 2 and 3 give 2.5 and then 3. MeasurementIndex
            // is excluded.
            if (type.Name == "Int32" && property.Name != "MeasurementIndex" && property.CanWrite)
            {
                double? average = selectedItems?.Average(r =>
                    (int?)((CompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as CompositeResult));

                int? rounded = average.HasValue
                    ? Convert.ToInt32(Math.Round(average.Value, 0, MidpointRounding.AwayFromZero))
                    : (int?)null;

                property.SetValue(averageResult, rounded);
            }

            // Doubles keep their unrounded mean; Profile_Graph_Axis_Max is excluded and left
            // unset.
            if (type.Name == "Double" && property.Name != "Profile_Graph_Axis_Max" && property.CanWrite)
            {
                double? average = selectedItems?.Average(r =>
                    (double?)((CompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as CompositeResult));

                property.SetValue(averageResult, average);

                if (average.HasValue)
                {
                    // Values are read again here to print them in the table, and only for
                    // properties that have an average.
                    var values = selectedItems?.Select(r =>
                        (double?)(r as CompositeResult)?.GetType().GetProperty(property.Name)?.GetValue(r as CompositeResult));

                    if (values != null)
                    {
                        int column = 0;
                        foreach (var value in values)
                        {
                            // A null value is skipped and takes no column in the row.
                            if (!value.HasValue)
                            {
                                continue;
                            }

                            if (column == 0)
                            {
                                // The row label is the property name with underscores turned into
                                // spaces, padded to 30; each value is printed with two decimals in
                                // a 10-wide column.
                                averageResult.UserComments += $"{property.Name.Replace("_", " "),-30} {value.Value,-10:0.00}";
                            }
                            else
                            {
                                averageResult.UserComments += $"{value.Value,-10:0.00}";
                            }

                            column++;
                        }

                        averageResult.UserComments += Environment.NewLine;
                    }
                }
            }

            // List<double> properties are averaged position by position, and the length comes from
            // the first non-null list: [1, 2] and [3, 4] give [2, 3].
            if (type.Name.Contains("List") && type.GenericTypeArguments[0].Name == "Double")
            {
                var doubleElements = new List<List<double>>();

                // Rows whose list is null are left out, so they count toward neither the average
                // nor the table.
                foreach (var item in selectedItems ?? new ObservableCollection<object>())
                {
                    var values = (List<double>)(item as CompositeResult)?.GetType().GetProperty(property.Name)?.GetValue(item as CompositeResult);
                    if (values != null)
                    {
                        doubleElements.Add(values);
                    }
                }

                if (doubleElements.Count > 0)
                {
                    property.SetValue(averageResult,
                        doubleElements[0].Select((_, c) => doubleElements.Average(r => r[c])).ToList());

                    // Prints one line per element position, with one column per contributing row;
                    // only the first line carries the property label.
                    for (int row = 0; row < doubleElements[0].Count; row++)
                    {
                        int column = 0;
                        foreach (var element in doubleElements)
                        {
                            if (column == 0 && row == 0)
                            {
                                averageResult.UserComments += $"{property.Name.Replace("_", " "),-30} {element[row],-10:0.00}";
                            }
                            else if (column == 0 && row > 0)
                            {
                                averageResult.UserComments += $"{"",-30} {element[row],-10:0.00}";
                            }
                            else
                            {
                                averageResult.UserComments += $"{element[row],-10:0.00}";
                            }

                            column++;
                        }

                        averageResult.UserComments += Environment.NewLine;
                    }
                }
                else
                {
                    // No selected row had this list, so the average keeps it null.
                    property.SetValue(averageResult, null);
                }
            }
        }

        // The new result is added through the service, which handles its display.
        await ResultsService.AddResultInternally(averageResult);
    }

    /// <summary>
    /// The prompt shows the first selected row's batch as the default. The clear button is offered
    /// only when that batch is non-empty, and its callback sets clearBatch so that an empty name is
    /// applied instead.
    /// </summary>
    private async Task RenameBatch(object obj)
    {
        if (obj is not GridRecordContextMenuInfo menuInfo)
        {
            return;
        }

        var dataGrid = menuInfo.DataGrid;

        if (dataGrid.SelectedItems?.FirstOrDefault() is not CompositeResult firstResult)
        {
            return;
        }

        bool clearBatch = false;

        var batchName = string.IsNullOrEmpty(firstResult.Batch)
            ? _dialogService.Prompt("LOC_Batch_Rename_Title", "LOC_Batch_Rename_Message", firstResult.Batch, null, null, false)
            : _dialogService.Prompt("LOC_Batch_Rename_Title", "LOC_Batch_Rename_Message", firstResult.Batch, "LOC_Batch_Clear", () => clearBatch = true, true);

        // Clearing takes precedence over whatever the prompt returned; otherwise a null answer
        // leaves every row unchanged.
        if (clearBatch)
        {
            batchName = "";
        }
        else if (batchName == null)
        {
            return;
        }

        // The selection is copied to a list before the batch is applied to every selected row.
        var selectedResults = dataGrid.SelectedItems.ToList().Cast<CompositeResult>();

        await ApplyBatch(batchName, selectedResults);
    }

    /// <summary>
    /// After confirmation, deletes every vault measurement that matches the service's current
    /// search predicate, not only the rows loaded on the page. The cache, paging and expanded
    /// result are then reset.
    /// </summary>
    private async Task DeleteAllResults()
    {
        if (!_dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_All_Results_Confirmation", MessageBoxImage.Warning))
        {
            return;
        }

        var vaultService = Ioc.Resolve<IVaultService>();
        var vault = await vaultService.GetInternalVault();

        await vaultService.DeleteMeasurements(vault.Identifier, ResultsService.SearchPredicate);

        ResultsService.ClearCache();
        ResultsService.ResetPageVariables();
        await ResultsService.RefreshBatches();

        ResultsService.ExpandedResult = null;
    }

    private async Task DeleteDroppedResults(DragEventArgs e)
    {
        // A drop is accepted only when both data formats are present and the source is an
        // SfDataGrid.
        if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") || e.Data.GetData("SourceDataGrid") is not SfDataGrid)
        {
            return;
        }

        if (e.Data.GetData("Records") is not ObservableCollection<object> records)
        {
            return;
        }

        // The message text depends on the count, and the plural form receives the number of
        // records.
        var confirmed = records.Count > 1
            ? _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Results_Confirmation", records.Count, default(MessageBoxImage?))
            : _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Result_Confirmation", default(MessageBoxImage?));

        if (!confirmed)
        {
            return;
        }

        try
        {
            var vaultService = Ioc.Resolve<IVaultService>();
            var vault = await vaultService.GetInternalVault();

            foreach (var record in records)
            {
                if (record is not CompositeResult result)
                {
                    continue;
                }

                // Each record's vault entry is located through its SourceId; records without a
                // vault identifier or meta are still removed from the local list.
                if (vault?.Identifier != null)
                {
                    var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(vault.Identifier, result.SourceId);
                    if (meta != null)
                    {
                        await vaultService.DeleteMeasurement(vault.Identifier, meta);
                    }
                }

                // The page counter is decremented only when the item was actually in the list.
                if (ResultsService.RemoveItem(result))
                {
                    ResultsService.UpdatePageVariables(-1);
                }

                // Collapses the expanded view when it shows the deleted result.
                if (ResultsService.ExpandedResult?.SourceId == result.SourceId)
                {
                    ResultsService.ExpandResult(null);
                }
            }

            // Batches are updated once, after all records are handled.
            await ResultsService.UpdateBatches(true);
        }
        catch (Exception ex)
        {
            // The error is shown and then rethrown; records handled earlier in the loop stay
            // deleted.
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement", ex.Message, MessageBoxImage.Warning);
            throw;
        }
    }
}
