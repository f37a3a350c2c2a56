/*
 * Runs the results grid's batch and bulk actions: deleting selected rows or a whole batch, moving
 * rows between batches, creating or renaming batches from a name dialog, and building one new
 * averaged result from several selected rows. The averaging path reflects over
 * AesthetixCompositeResult, gathers each property's per-row values into PropertyData records, then
 * writes rounded integer, double, element-wise list or array, or recursively averaged
 * nested-object values into a fresh accumulator that ResultsService adds. Most actions read and
 * change shared state in ResultsService (Results, Batches, BatchLinks, SelectedBatchLink) and then
 * call RefreshDataCascade so the grid matches the backend. The image loaders fetch measurement
 * meta and data from the vault, convert them into the result, compute image and histogram data on
 * a worker thread, then set FilesLoaded.
 */
using Jalsavo.DataVault.Entities.Base;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Converters;
using AppearanceElementsApp.Business.Services.Results;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using AppearanceElementsApp.Business.Services.Files;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Collections;
using Jalsavo.DataVault.Entities.Business.Global;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Syncfusion.Windows.Shared;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{

    /// <summary>
    /// Takes one of two paths. If every selected row is in the currently selected batch, and that
    /// batch is not the localized best-results view, each row's session is passed to RenameBatch
    /// and the user is offered deletion of the whole batch. Otherwise, after two confirmations,
    /// each row is removed through ResultsService on a background task behind a wait overlay. The
    /// first path returns early, so only the second path, including when its confirmations are
    /// declined, sends UpdateModuleDataGridMessage.
    /// </summary>
    private async Task DeleteMultipleDataItems()
    {
        if (SelectedDataGridItems is not null)
        {
            // Batch names are compared with ==, which is ordinal and case-sensitive, so a row
            // whose batch differs only in letter case sends the deletion down the second path.
            if (SelectedDataGridItems.All(result => result.Batch == ResultsService.SelectedBatchLink.Name) && ResultsService.SelectedBatchLink.Name != Translate("LOC_Best_Results"))
            {
                // If no key in Batches matches, FirstOrDefault yields a default pair whose Value
                // is null, so batchModule becomes null.
                var batchModule = ResultsService.Batches.FirstOrDefault(batch => batch.Key == ResultsService.SelectedBatchLink.Name).Value?.FirstOrDefault();
                foreach (var session in SelectedDataGridItems.Select(result => result.SessionIdentifier))
                {
                    // Each call receives the same batch module and fixed name, together with one
                    // selected row's session identifier.
                    var asyncResult = CurrentUserConfiguredModule.Module.BatchComponentPresenter.RenameBatch(batchModule, "temporary non existant", session);
                }
                object[] messageParams = [ResultsService.SelectedBatchLink.Name];
                // A "no" answer skips the batch deletion, but the selection reset and refresh
                // below still run.
                if (_dialogService.ShowYesNoMessageBox("LOC_Information", "LOC_Delete_Batch_Before_Items", null, MessageIcons.Warning))
                {
                    await CurrentUserConfiguredModule.Module.BatchComponentPresenter.DeleteBatch(ResultsService.SelectedBatchLink.Name);
                }
                SelectedDataGridItems.Clear();
                // Selection is reset in two steps: every result's flag is cleared, then
                // SelectedDataGridItems is rebuilt from results still flagged, which after the
                // clear yields an empty collection.
                ResultsService.Results.ToList().ForEach(r => r.IsSelected = false);
                SelectedDataGridItems = ResultsService.Results.Select(r => r as AesthetixCompositeResult).Where(r => r.IsSelected == true).ToObservableCollection();
                SelectedResults = SelectedDataGridItems;
                await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule.Module, true);
                // Raised after the refresh so that the bound grid re-reads DataGridRecords once
                // the cascade has finished.
                OnPropertyChanged(nameof(DataGridRecords));
                return;
            }
            else
            {
                if (_dialogService.ShowQuestionMessageBox("LOC_Delete_Multiple_Results_Question_Title", "LOC_Delete_Multiple_Results_Question_Message"))
                {
                    if (_dialogService.ShowQuestionMessageBox("LOC_Confirm_Deletion_Title", "LOC_Confirm_Deletion_Message"))
                    {
                        _dialogService.ShowWaitOverlay();
                        // This task is started but not awaited, so the forced collection and the
                        // grid message below can run before the removals finish.
                        Task.Run(async () =>
                        {
                            // The property is checked again because the task reads it at run time,
                            // not at the moment it was started.
                            if (SelectedDataGridItems is not null)
                            {
                                // Each row is passed to RemoveItem by index; the selection itself
                                // is cleared only after the loop.
                                for (int i = 0; i < SelectedDataGridItems.Count; i++)
                                {
                                    ResultsService.RemoveItem(SelectedDataGridItems[i]);
                                }

                                SelectedDataGridItems.Clear();
                                await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule.Module, true, true);
                                ResultsService.Results.ToList().ForEach(r => r.IsSelected = false);
                            }
                        }).ContinueWith((task) =>
                        {
                            _dialogService.CloseWaitOverlay();
                        });
                        // Forces a blocking, compacting collection of all generations on the
                        // calling thread.
                        GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
                    }
                }
            }
            await Messenger.Send(new UpdateModuleDataGridMessage());
        }
    }

    /// <summary>
    /// A null result returns at once. Otherwise the metadata is refreshed first, so that the batch
    /// check below sees the batch stored by the edit.
    /// </summary>
    private async Task ShowResult(AesthetixCompositeResult? result)
    {
        if (result is null)
        {
            return;
        }

        await ResultsService.UpdatedAllMetaData(result);

        // Item may have been moved to a different batch after showing edit window, so ensure we removed it from the current view if so
        if (result.Batch != null && !string.Equals(result.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
        {
            ResultsService.RemoveItem(result);
            // Item should now be in a different batch in the backend, so we may need to go to that batch in the UI
            await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, true, false, false);
        }
    }

    private void CalculateResultHistogram(AesthetixCompositeResult result, IVaultService vaultService)
    {
        _ = vaultService;
    }

    /// <summary>
    /// Rejects string and image types and accepts primitives, decimal, nullable double, float and
    /// int, numeric lists or arrays, and any other class. Because of the last clause, every
    /// non-string reference type passes: a writable class-typed property with a non-null value goes
    /// into GroupResult's simple branch and is averaged in step 3 through AverageClassProperty.
    /// DateTime is neither primitive nor a class, so it is rejected; bool is primitive, so it
    /// passes.
    /// </summary>
    private static bool IsAverageableType(Type type)
    {
        // Skip string, images, and complex ref types for now
        if (type == typeof(string)) return false;

        if (IsImageType(type)) return false;

        // Allow numeric and numeric lists/arrays for now
        return type.IsPrimitive
            || type == typeof(decimal)
            || type == typeof(double?)
            || type == typeof(float?)
            || type == typeof(int?)
            || IsNumericListOrArray(type)
            || type.IsClass && type != typeof(string);
    }

    /// <summary>
    /// Acts only on a grid context-menu right-click. The first selected row supplies the
    /// accumulator's Batch and ModuleId, and the sample title comes from localization. The
    /// remaining values are averaged over every selected row, and the accumulator is then added as
    /// a new result.
    /// </summary>
    private async Task GroupResult(object obj)
    {
        if (obj is not GridRecordContextMenuInfo rightClickInfo)
        {
            return;
        }

        var dataGrid = rightClickInfo.DataGrid;
        var selectedListView = dataGrid.SelectedItems;
        var localization = Ioc.Resolve<ILocalizationService>();

        // 1) Take the first selected row as the template
        if (selectedListView!.FirstOrDefault() is not AesthetixCompositeResult first)
            return;

        var moduleId = first.ModuleId;
        var batch = first.Batch;

        var acc = new AesthetixCompositeResult
        {
            Batch = batch,
            Sample = localization.GetStringFromKey("LOC_Auto_Generated_Average_Title"),
            UserComments = string.Empty,
            ModuleId = moduleId
        };

        // Property names we never want to touch
        var excludedPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            nameof(AesthetixCompositeResult.MeasurementIndex),
            nameof(AesthetixCompositeResult.Profile_Graph_Axis_Max)
        };

        var properties = typeof(AesthetixCompositeResult).GetProperties();
        var propDataList = new List<PropertyData>();

        // 2) Collect the values of every property that can be averaged
        foreach (var prop in properties)
        {
            // Nullable types are unwrapped, so an int? property is handled as int and goes down
            // the rounded-integer path in step 3.
            var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

            // Skip image properties / explicitly ignored
            if (IsImageType(propType) ||
                IsImageCollectionType(propType) ||
                excludedPropertyNames.Contains(prop.Name) ||
                prop.GetIndexParameters().Length > 0) // skip indexers
            {
                continue;
            }

            // One entry per selected row, in selection order. Nulls are kept so that the list
            // stays aligned with the rows.
            var values = selectedListView.Cast<object>()
                .Select(r => prop.GetValue(r as AesthetixCompositeResult))
                .ToList();

            // -------- SIMPLE PROPERTIES --------
            if (IsAverageableType(propType) && prop.CanWrite &&
                values.Any(v => v != null))
            {
                propDataList.Add(new PropertyData
                {
                    Name = FormatPropertyName([prop.Name]),
                    Type = propType,
                    Property = prop,
                    Values = values
                });
                // A property taken as simple is not also expanded into its sub-properties.
                continue;
            }

            // -------- NESTED PROPERTIES (non-string classes) --------
            if (propType.IsClass && propType != typeof(string))
            {
                foreach (var subProp in propType.GetProperties())
                {
                    var subType = Nullable.GetUnderlyingType(subProp.PropertyType) ?? subProp.PropertyType;

                    if (IsImageType(subType) ||
                        IsImageCollectionType(subType) ||
                        !IsAverageableType(subType) ||
                        subProp.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    // A row whose parent value is null contributes a null here, which keeps
                    // subValues aligned with the selection.
                    var subValues = selectedListView.Cast<object>()
                        .Select(r => prop.GetValue(r as AesthetixCompositeResult))
                        .Select(val => val == null ? null : subProp.GetValue(val))
                        .ToList();

                    if (subValues.Any(v => v != null))
                    {
                        // The recorded PropertyInfo is the sub-property of the nested type, and
                        // the name is only the sub-property's own name.
                        propDataList.Add(new PropertyData
                        {
                            Name = FormatPropertyName([subProp.Name]),
                            Type = subType,
                            Property = subProp,
                            Values = subValues
                        });
                    }
                }
            }
        }

        // 3) Average the collected values into the accumulator
        foreach (var propData in propDataList)
        {
            // Each property is written inside its own try, so one failure is logged and the
            // remaining properties are still averaged.
            try
            {
                // Preserve simple behaviour: average only the original type
                if (propData.Type == typeof(int) && propData.Property.CanWrite)
                {
                    // Nulls are skipped and the mean is rounded half away from zero; for example,
                    // rows holding 3 and 4 average to 3.5, which is stored as 4.
                    var avgInt = propData.Values.OfType<int?>().Average();
                    int? finalValue = avgInt.HasValue
                        ? Convert.ToInt32(Math.Round(avgInt.Value, 0, MidpointRounding.AwayFromZero))
                        : null;
                    propData.Property.SetValue(acc, finalValue);
                }
                else if (propData.Type == typeof(double) && propData.Property.CanWrite)
                {
                    // Nulls are skipped; because at least one value was non-null when the property
                    // was collected, the mean is normally not null.
                    var avgDouble = propData.Values.OfType<double?>().Average();
                    propData.Property.SetValue(acc, avgDouble);
                }
                else if (IsNumericListOrArray(propData.Type))
                {
                    var elementType = GetNumericElementType(propData.Type);
                    if (elementType != null)
                    {
                        var nonNull = propData.Values.Where(val => val != null).ToList();
                        var firstCount = nonNull.Count > 0 ? GetListOrArrayCount(nonNull[0]) : 0;
                        var allSameLength = nonNull.All(l => GetListOrArrayCount(l) == firstCount);

                        // Comparing against selectedListView.Count means that one null row leaves
                        // the whole sequence unaveraged.
                        if (nonNull.Count == selectedListView.Count && firstCount > 0 && allSameLength)
                        {
                            var avgValues = new double[firstCount];
                            for (int i = 0; i < firstCount; i++)
                            {
                                // For sequences that are not IList, GetListOrArrayValue enumerates
                                // from the start for every index.
                                var contributions = nonNull.Select(l => Convert.ToDouble(GetListOrArrayValue(l, i))).ToList();
                                avgValues[i] = contributions.Average();
                            }

                            if (propData.Type.IsArray)
                            {
                                // Convert.ChangeType to int uses round-half-to-even, so an element
                                // mean of 2.5 becomes 2 here, unlike the away-from-zero rounding
                                // of scalar ints.
                                var arr = Array.CreateInstance(elementType, firstCount);
                                for (int i = 0; i < firstCount; i++)
                                    arr.SetValue(Convert.ChangeType(avgValues[i], elementType), i);
                                propData.Property.SetValue(acc, arr);
                            }
                            else // generic List<T>
                            {
                                // Any sequence type that is not an array is rebuilt as a new
                                // List<T> of the element type.
                                var listInstance = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
                                for (int i = 0; i < firstCount; i++)
                                    listInstance.Add(Convert.ChangeType(avgValues[i], elementType));
                                propData.Property.SetValue(acc, listInstance);
                            }
                        }
                    }
                }
                // -------- COMPLEX PROPERTIES (non-string classes) --------
                else if (propData.Type.IsClass && propData.Type != typeof(string) && propData.Property.CanWrite)
                {
                    // Reuse existing averaging logic based on class shape
                    var averagedValue = AverageClassProperty(propData.Property, selectedListView);
                    if (averagedValue != null)
                    {
                        propData.Property.SetValue(acc, averagedValue);
                    }
                }
            }
            catch (Exception exClass)
            {
                RLog.Error(exClass, "Error setting property {0} on accumulator result.", propData.Name);
            }
        }

        // Clear comments
        acc.UserComments = null;

        // Add averaged result to UI and persist to store
        await ResultsService.AddResultInternally(acc, CurrentUserConfiguredModule?.Module);
    }

    /// <summary>
    /// Reads prop from every row and drops nulls; it returns null when no row has a value, which
    /// leaves the accumulator's property untouched.
    /// </summary>
    private static object AverageClassProperty(PropertyInfo prop, IList rows)
    {
        // All raw values the grid has
        var raw = rows.Cast<object>()
                      .Select(r => prop.GetValue(r as AesthetixCompositeResult))
                      .Where(v => v != null)
                      .ToList();    

        if (raw.Count == 0) return null;

        return AverageObjectRecursive(raw);
    }

    /// <summary>
    /// Works in place on objs[0]. For each public property that is non-null on the first object, it
    /// gathers the non-null values from all objects, recurses into class-typed values, averages int
    /// and double values, and averages equal-length numeric sequences. Any other property keeps the
    /// first object's value.
    /// </summary>
    private static object AverageObjectRecursive(List<object> objs)
    {
        var first = objs[0];
        var list = objs.ToList();
        var properties = first.GetType().GetProperties();

        foreach (var prop in properties)
        {
            var val = prop.GetValue(first);
            // A property that is null on the first object is skipped, even if other objects hold
            // values for it.
            if (val == null) continue;

            var values = list.Select(l => prop.GetValue(l)).Where(v => v != null).ToList();
            if (values.Count == 0) continue;

            // RECURSE if nested class/struct (not string/primitive)
            var itemType = prop.PropertyType;
            // The test uses the declared property type, so lists and arrays declared as classes
            // recurse here. The numeric-sequence branch below is reached only for a non-class
            // declared type, such as an interface.
            if (itemType.IsClass && itemType != typeof(string) && !itemType.IsPrimitive)
            {
                var averagedChild = AverageObjectRecursive(values.Select(v => v!).ToList());
                if (averagedChild != null)
                    prop.SetValue(first, averagedChild);
                continue;
            }

            // Primitive: numeric average (int, double, etc.)
            if (values.All(v => v is int || v is double))
            {
                bool isInt = values.All(v => v is int);
                double avg = values.Average(v => Convert.ToDouble(v));
                object newValue = isInt ? (object)Convert.ToInt32(Math.Round(avg, 0, MidpointRounding.AwayFromZero)) : avg;
                prop.SetValue(first, newValue);
                continue;
            }

            // Primitive: lists or arrays of numbers
            if (values.All(v => v as IEnumerable<double> != null || v as IEnumerable<int> != null))
            {
                var arrays = values.Select(v => (v as IEnumerable<double>)?.ToArray() ?? (v as IEnumerable<int>)?.Select(x => (double)x).ToArray()).ToList();
                var count = arrays[0]?.Length ?? 0;
                // Requires equal positive lengths. For example, [1,2] and [3,4] give [2,3];
                // mismatched lengths keep the first object's value.
                if (count > 0 && arrays.All(arr => arr?.Length == count))
                {
                    var avgArr = new double[count];
                    for (int i = 0; i < count; i++)
                        avgArr[i] = arrays.Average(arr => arr[i]);
                    prop.SetValue(first, avgArr);
                    continue;
                }
            }
            // Fallback: use first found valid value
        }

        // Returns the same object that was passed first, now mutated, not a copy.
        return first;
    }

    /// <summary>
    /// Wraps the current grid result's batch name in a TableBatchLink for DeleteBatch, which asks
    /// for confirmation itself. DeleteBatch is async void, so it is not awaited, and a null batch
    /// name makes it do nothing.
    /// </summary>
    private async Task DeleteBatchResult()
    {
        var result = DataGridService.GetCurrentResult();

        if (result is not null)
        {
            var batch = new TableBatchLink { Name = result.Batch };
            DeleteBatch(batch);
        }
    }

    /// <summary>
    /// Joins the non-blank parts with single spaces before TrimAll; a single part such as ["Gloss"]
    /// simply passes through.
    /// </summary>
    private static string? FormatPropertyName(string[] name) => string.Join(' ', name.Where(o => !string.IsNullOrWhiteSpace(o))).TrimAll();

    /// <summary>
    /// Prompts for a new batch name for the selected rows. Only when the first row already has a
    /// batch does the prompt offer a clear button, whose callback sets clearBatch. A clear turns
    /// the name into an empty string, a null response (cancel) returns, and any other answer moves
    /// every selected row through ApplyBatch.
    /// </summary>
    private async Task EditBatch(object obj)
    {
        if (obj is not GridRecordContextMenuInfo rightClickInfo)
        {
            return;
        }

        var dataGrid = rightClickInfo.DataGrid;

        if (dataGrid.SelectedItems?.FirstOrDefault() is AesthetixCompositeResult result)
        {
            bool clearBatch = false;
            string response = string.IsNullOrEmpty(result.Batch)
                ? _dialogService.Prompt(
                    "LOC_Batch_Rename_Title",
                    "LOC_Batch_Rename_Message",
                    result.Batch,
                    null,
                    null,
                    false)
                : _dialogService.Prompt(
                    "LOC_Batch_Rename_Title",
                    "LOC_Batch_Rename_Message",
                    result.Batch,
                    "LOC_Batch_Clear",
                    () => { clearBatch = true; },
                    true);
            if (clearBatch)
                response = "";
            else if (response is null)
                return;

            var rowsToEdit = dataGrid.SelectedItems.ToList();
            await ApplyBatch(response, rowsToEdit.Cast<AesthetixCompositeResult>());
        }
    }

    /// <summary>
    /// A blank input just closes the dialog. In edit mode, an existing name, matched
    /// case-insensitively, needs a merge confirmation before ChangeBatchName. In create mode, an
    /// existing name shows an error. Both the declined merge and the error return before the close
    /// below, so the dialog stays open with its input.
    /// </summary>
    private async void SubmitBatchNameDialog()
    {
        if (!string.IsNullOrWhiteSpace(BatchNameInput))
        {
            if (_isEditingBatch)
            {
                // Renaming or merging
                if (ResultsService.BatchLinks.Any(bl => string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase)))
                {
                    if (!_dialogService.ShowYesNoMessageBox("LOC_Information", "LOC_Batch_Name_Merge_Prompt", BatchNameInput))
                    {
                        return;
                    }
                }
                if (CurrentUserConfiguredModule?.Module is not null)
                {
                    await ResultsService.ChangeBatchName(_batchNameToEdit, BatchNameInput, CurrentUserConfiguredModule.Module);
                }
            }
            else if (ResultsService.BatchLinks.Any(bl => string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase)))
            {
                _dialogService.ShowMessageBox("LOC_Information", "LOC_Batch_Name_Exists_Error");
                return;
            }
            else
            {
                ResultsService.CreateEmptyBatch(BatchNameInput);
            }
        }

        IsBatchNameDialogOpen = false;
        BatchNameInput = string.Empty;
    }

    /// <summary>
    /// Asks for confirmation with a warning icon, passing the batch name as the message parameter.
    /// The deletion goes ahead only when a configured module exists.
    /// </summary>
    private async void DeleteBatch(TableBatchLink batch)
    {
        if (batch.Name is not null)
        {
            object[] messageParams = [batch.Name];
            if (_dialogService.ShowYesNoMessageBox("LOC_Information", "LOC_Batch_Delete", messageParams, MessageIcons.Warning))
            {
                if (CurrentUserConfiguredModule?.Module is not null)
                    await ResultsService.DeleteBatch(batch.Name, CurrentUserConfiguredModule.Module);
            }
        }
    }

    /// <summary>
    /// Only rows found in ResultsService.Results under the identifier comparer are moved; with
    /// none, nothing happens, and no refresh runs.
    /// </summary>
    private async Task ApplyBatch(string batchName, IEnumerable<AesthetixCompositeResult> rows)
    {
        var rowsToMove = rows.ToList();

        // Rows that already exist in the Store (persisted)
        var persistedRows = rowsToMove.Where(r => ResultsService.Results.Contains(r, AesthetixCompositeResult.IdentifierEqualityComparer)).ToList();

        // For rows that are already persisted, rename their batches on disk via the appropriate CommandManager.
        if (persistedRows.Count > 0)
        {
            // Rows are grouped by their current batch case-insensitively, so one RenameBatch call
            // is made per source batch, using the first row's session identifier.
            var batchSessions = persistedRows.GroupBy(r => r.Batch, StringComparer.OrdinalIgnoreCase);
            foreach (var group in batchSessions)
            {
                // Here the key is matched with ==, which is case-sensitive, unlike the grouping
                // above; an unmatched key gives a null module.
                var batchModule = ResultsService.Batches.FirstOrDefault(batch => batch.Key == group.Key).Value?.FirstOrDefault();
                CurrentUserConfiguredModule.Module.BatchComponentPresenter.RenameBatch(batchModule, batchName, group.First().SessionIdentifier);
            }

            // Batch links are recalculated before the refresh so that the cascade sees the renamed
            // batches.
            await ResultsService.CalculateBatchLinks();
            await ResultsService.RefreshDataCascade(CurrentUserConfiguredModule?.Module, true, false, false);
        }
    }

    /// <summary>
    /// Loads the raw image data for this result from the underlying vault.
    /// </summary>
    /// <param name="result">The result to load image data from.</param>
    /// <returns>true if the result's <see cref="AesthetixCompositeResult.FilesLoaded"/> property is true.</returns>
    private async Task<bool> LoadResultImageData(AesthetixCompositeResult result)
    {
        var vaultService = Ioc.Resolve<IVaultService>();
        var internalVault = ResultsService.VaultPresenter.InternalVault;
        using var cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        // Task.Run unwraps the task returned by the vault call, so meta is the resolved metadata,
        // whose MeasurementIdentifier the next call requires.
        var meta = await Task.Run(() => vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, result.SourceId));
        var component = await Task.Run(() => vaultService.GetMeasurement(internalVault.Identifier, meta.MeasurementIdentifier, true));

        var converter = Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>();
        // The converter fills the existing result in place, so the image and histogram steps below
        // work on the converted data.
        await Task.Run(() => converter.ConvertToResult(meta, component, result));

        Dispatcher currentDispatcher = System.Windows.Application.Current.Dispatcher;

        await Task.Run(() =>
        {
            ResultsService.CalculateImageData(result, HdrImageModifier);
            ResultsService.CalculateAesthetixHistogramDataFromRaw(result);
        }, cancellationToken);

        // The flag is set on the UI dispatcher, and InvokeAsync returns the assigned value, true.
        return await currentDispatcher.InvokeAsync(() => result.FilesLoaded = true);
    }

    /// <summary>
    /// Follows the same steps as LoadResultImageData, but awaits the vault calls directly and runs
    /// the conversion on the calling thread. It reports 5 after the metadata arrives and 15 after
    /// the measurement; later values come from CalculateImageDataWithProgress. A null progress is
    /// allowed through the null-conditional calls.
    /// </summary>
    private async Task<bool> LoadResultImageDataWithProgress(AesthetixCompositeResult result, IProgress<int> progress = null)
    {
        var vaultService = Ioc.Resolve<IVaultService>();
        var internalVault = ResultsService.VaultPresenter.InternalVault;
        using var cancellationTokenSource = new CancellationTokenSource();
        var measurementMeta = await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, result.SourceId);
        
        // Report progress: Phase 1 started
        progress?.Report(5);
        
        var measurementComponent = await vaultService.GetMeasurement(
            vaultIdentifier: internalVault.Identifier,
            measurementIdentifier: measurementMeta.MeasurementIdentifier,
            includeMediaData: true);

        // Report progress: Phase 1 complete, Phase 2 started
        progress?.Report(15);
        
        var converter = Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>();
        converter.ConvertToResult(measurementMeta, measurementComponent, result);

        Dispatcher currentDispatcher = System.Windows.Application.Current.Dispatcher;

        var task = Task.Run(async () =>
        {
            ResultsService.CalculateImageDataWithProgress(result, HdrImageModifier, progress);
            ResultsService.CalculateAesthetixHistogramDataFromRaw(result);
        }, cancellationTokenSource.Token);

        await task;

        // Runs after the await on the resumed context and returns true.
        return result.FilesLoaded = true;
    }


    #region CSV Fixing - Should not be here

    /// <summary>
    /// Counts arrays and ICollections directly and falls back to enumerating. Null or
    /// non-enumerable input gives 0, and a string counts as its characters.
    /// </summary>
    private static int GetListOrArrayCount(object? obj)
    {
        if (obj is Array arr)
            return arr.Length;
        if (obj is System.Collections.ICollection col)
            return col.Count;
        if (obj is System.Collections.IEnumerable ie)
        {
            int count = 0;
            foreach (var _ in ie)
                count++;
            return count;
        }
        return 0;
    }

    /// <summary>
    /// Arrays and ILists index directly and throw when out of range. Other sequences are walked
    /// until the index is reached, giving null when it is past the end; non-sequences give null.
    /// </summary>
    private static object? GetListOrArrayValue(object? obj, int index)
    {
        if (obj is Array arr)
            return arr.GetValue(index);
        if (obj is System.Collections.IList list)
            return list[index];
        if (obj is System.Collections.IEnumerable ie)
        {
            int i = 0;
            foreach (var item in ie)
            {
                if (i == index)
                    return item;
                i++;
            }
        }
        return null;
    }


    /// <summary>
    /// One averaging candidate: a display name used in logging, the unwrapped value type, the
    /// PropertyInfo to write, and one value per selected row, nulls included, kept in selection
    /// order.
    /// </summary>
    private sealed record PropertyData
    {
        public string Name { get; set; } = null!;
        public Type Type { get; set; } = null!;
        public System.Reflection.PropertyInfo Property { get; set; } = null!;
        public List<object?> Values { get; set; } = [];
    }

    #endregion


    /// <summary>
    /// Unregisters this instance from the two message types, so the messenger stops delivering
    /// them.
    /// </summary>
    public void Dispose()
    {
        Messenger.Unregister<DeleteApplyLimitAccessMessage>(this);
        Messenger.Unregister<TrueToFalseMessage>(this);
    }
}
