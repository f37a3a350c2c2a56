/*
 * View-model commands and state for the results table: creating, selecting, protecting and
 * deleting batches; the select-all checkbox; page navigation; cycling graph orientations and
 * placing the gloss and cell indicators; row drag-and-drop; detail and help windows; merging two
 * results; clipboard copy; and database upload. Batch state is spread over Batches,
 * Filters.Batches, TableResult.BatchLinks and TableBatchLookup, so batch commands update several
 * of these together, and creating or protecting a batch ends with CacheAndStore. The name dialog
 * opens through BeginBatchNameEntry and closes through CancelBatchName or a non-blank
 * ConfirmBatchName. Recalculation and clipboard copy run through StatusBannerOrchestrator, keyed
 * by UiTaskKey with an exclusion banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Backend.CAD.FileIO;
using AppearanceElementsApp.Backend.Data_Management.Data_Caching;
using AppearanceElementsApp.Backend.Data_Management.Export_File_Types.Pdf;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Data_Management.Imaging;
using AppearanceElementsApp.Backend.Parameters.Composite_Modelling;
using AppearanceElementsApp.Backend.Parameters.Measurement.Properties;
using AppearanceElementsApp.Backend.Utilities.Handlers;
using AppearanceElementsApp.Backend.Utilities.Heuristics.Currency;
using AppearanceElementsApp.Backend.Utilities.Heuristics.Currency.Measurements;
using AppearanceElementsApp.Backend.Utilities.User_Inputs.SearchFilterSort.Results;
using AppearanceElementsApp.Core.LicensingServer.Data.ReadWrite;
using AppearanceElementsApp.Data;
using AppearanceElementsApp.Localisation;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.Common_Controls;
using AppearanceElementsApp.UI.Services;
using AppearanceElementsApp.UI.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Entities.Models.CAD.File_Exchange;
using PdfExport.Data.WriteOnly;
using PdfExport.Data.WriteOnly.Sections.Findings;
using Syncfusion.SfGrid.WPF;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{
    #region -------------------- batches --------------------

    /// <summary>
    /// Bound to the batch-name dialog. BeginBatchNameEntry sets it to true, and CancelBatchName or
    /// a successful ConfirmBatchName sets it back to false.
    /// </summary>
    [ObservableProperty] private bool _isBatchNameDialogOpen;
    /// <summary>
    /// Raw dialog text. ConfirmBatchName trims it and ignores null, empty or whitespace-only input.
    /// </summary>
    [ObservableProperty] private string _batchNameInput;
    [ObservableProperty] private bool _batchesLocked;

    /// <summary>
    /// Ignores case, so "Line A" and "line a" count as the same name.
    /// </summary>
    private bool MatchesBatchNameInput(TableBatchLink bl) =>
        string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase);

    private bool MatchesEditedBatchNameInput(TableBatchLink bl) =>
        string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Tri-state header checkbox. true or false is pushed to every cached result, and null stands
    /// for a mixed selection.
    /// </summary>
    [ObservableProperty] private bool? allSelected;
    /// <summary>
    /// The current batch. SelectBatch sets it to the entry in Batches with the matching name, and
    /// ToggleBatchProtection acts on it.
    /// </summary>
    [ObservableProperty] private TableBatchLink? batch;

    /// <summary>Re-entrancy guard for bulk selection changes.</summary>
    private bool _suppressAllSelectedChanged;

    /// <summary>
    /// Page indexes start at zero, so with 5 pages only index 4 matches.
    /// </summary>
    private bool IsLastPage(PagerLink e) => e.Index == ResultsService.MeasurementPageCount - 1;

    /// <summary>
    /// Generated hook that runs after AllSelected changes. While _suppressAllSelectedChanged is
    /// set, AllSelected can change without every row being rewritten.
    /// </summary>
    partial void OnAllSelectedChanged(bool? value)
    {
        if (_suppressAllSelectedChanged)
            return;

        if (value.HasValue)
        {
            // Each cached result gets the same IsSelected value. In the null branch, assigning
            // false runs this hook again with false, and that pass deselects every row.
            foreach (var res in ResultsService.CachedCompositeResults)
                res.IsSelected = value.Value;
        }
        else if (value is null)
        {
            // User clicked the indicator-of-mixed -> resolve to false (deselect everything).
            AllSelected = false;
        }
    }

    /// <summary>
    /// Toggling normalisation of the gloss graph rebuilds the gloss profile.
    /// </summary>
    partial void OnIsGlossGraphNormalisedChanged(bool value) => UpdateGlossProfile();

    [RelayCommand]
    private void AddNewBatch() => BeginBatchNameEntry();

    [RelayCommand]
    private void CancelBatchName() => IsBatchNameDialogOpen = false;

    [RelayCommand]
    private void ConfirmBatchName()
    {
        // Turning null into an empty string lets a single check reject null, empty and
        // whitespace-only names.
        var trimmed = BatchNameInput?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(trimmed))
            return;

        var newBatch = new TableBatchLink(trimmed, null);
        // New batches go in just before the last entry, which SelectBatch refuses to select. With
        // 3 entries, startIndex is 2, so the new batch lands at index 2 and the old last entry
        // moves to 3. With no entries it goes to index 0.
        var startIndex = Batches.Count - 1;
        Batches.Insert(startIndex >= 0 ? startIndex : 0, newBatch);

        // Place the new batch in Filters.Batches at the same position as in Batches, so the filter set mirrors the dropdown order.
        var filterBatches = Filters.Batches;
        // Math.Min clamps the position when the filter list is shorter. With startIndex 3 and a
        // filter list of one item, the batch is inserted at index 1, the end of that list.
        filterBatches.Insert(startIndex >= 0 ? Math.Min(startIndex, filterBatches.Count) : 0, newBatch);
        
        // Selecting the batch makes it the current Batch and syncs the filter set before the
        // dialog closes and the state is cached.
        SelectBatch(newBatch);
        IsBatchNameDialogOpen = false;
        CacheAndStore();
    }

    [RelayCommand]
    private void EditBatch(TableBatchLink batchEntry)
    {
        // Opens the dialog pre-filled with the existing name and also records that name in
        // _ignoredBatchNameValue.
        BeginBatchNameEntry(batchEntry.Name, batchEntry.Name);
    }

    [RelayCommand]
    private void DeleteBatch(TableBatchLink batchEntry)
    {
        // Null entries and entries whose BatchLength is zero or below are left untouched, and no
        // banner is shown for them.
        if (batchEntry is null || batchEntry.BatchLength <= 0)
            return; // protect required empty batch

        // The lookup entry is dropped by name before the batch deletes its data. TryRemove does
        // nothing if the key is absent.
        TableBatchLookup.TryRemove(batchEntry.Name, out _);
        // The returned outcome carries the deleted and skipped counts that the banner reports.
        var outcome = batchEntry.Delete();

        // Reset the UI selector back to the first batch if needed and purge the removed batch from
        // the filter set so a stale filter cannot match it after the data is wiped.
        if (ShouldResetBatch(Batches[0].Name))
            Batches[0] = TableResult.GenerateEmptyBatch();
        
        // BatchLinks is rebuilt from Batches without the deleted entry, compared by reference. The
        // Batches collection itself is not changed here.
        TableResult.BatchLinks = Batches.Where(b => b != batchEntry).ToArray();
        // Filters.Batches is replaced by a new list rather than edited in place.
        Filters.Batches = Filters.Batches.Where(b => b != batchEntry).ToList();

        ShowBatchErrorBanner(outcome);
    }

    /// <summary>
    /// Surfaces destructive batch-mutation failures. The silent-empty case (no name, no backing table,
    /// or all contained ids unresolvable) must not look identical to a successful delete, so it gets
    /// an error banner. Partial unresolvable-id failures keep progress but also surface a warning
    /// since the batch composition may no longer match what the user sees in the UI.
    /// </summary>
    private static void ShowBatchErrorBanner(BatchDeleteOutcome outcome)
    {
        // A delete that skipped nothing shows no banner.
        if (outcome.TotalSkipped == 0)
            return;

        // NoEligibleIds produces an error. Any other status with skipped ids produces a warning
        // with both counts, for example "8 removed, 2 unresolvable".
        if (outcome.Status == BatchDeleteStatus.NoEligibleIds)
            StatusBannerService.Error(
                $"Nothing in this batch could be deleted ({outcome.TotalSkipped} unresolvable)");
        else if (outcome.TotalSkipped > 0)
            StatusBannerService.Warning(
                $"Batch deleted partially: {outcome.Deleted.Count} removed, {outcome.TotalSkipped} unresolvable");
    }

    [RelayCommand]
    private void SelectBatch(TableBatchLink batchEntry)
    {
        // The last entry in Batches can never become the selected batch; clicking it does nothing.
        if (batchEntry == Batches[^1]) return;

        // Matches by name. First throws if Batches holds no entry with that name.
        Batch = Batches.First(e => e.Name == batchEntry.Name);
        // Sync the new top-level batch with the filter set: add on first ticked row change, remove only when set is empty or on new batch.
        if (BatchFilterSyncHelper.TrySyncBatch<TableBatchLink, TableResult>(batchEntry, TableResult.GenerateEmptyBatch(),
                Filters, Batches))
        {
            // When TrySyncBatch returns true, Batches[0] is appended to the existing filter
            // batches.
            Filters.Batches.Add(Batches[0]);
        }
        else
        {
            // User deselected the currently-active batch -> clear all filter batches, then add the selected replacement back.
            Filters.Batches.Clear();
            // Otherwise the filter set ends up holding only Batches[0].
            Filters.Batches.Add(Batches[0]);
        }

        // Singular Freestanding Add Mode
        _ = App.ActiveModules.Where(e => e.GetType().IsSubclassOf(typeof(AppearanceElementsApp.Models.Aesthetix.AesthetixModel)) && ((AesthetixModel)e).ModelData.CompositeManager.TryGet().Property is SingularFreestandingMode)
                            .Select(e => {
                                // Every active AesthetixModel whose composite property is
                                // SingularFreestandingMode gets a fresh instance of that mode, has
                                // its constraints reset, is updated, and shows an error toast.
                                // ToList forces the lazy Select to run, and the returned true
                                // values are discarded.
                                var parameters = ((AesthetixModel)e).ModelData.CompositeManager.TryGet();
                                parameters.Property = new SingularFreestandingMode();
                                parameters.ResetConstraints();
                                ((AesthetixModel)e).Update();

                                // One toast appears per affected model, built from localised
                                // strings.
                                ToastNotificationService.Error($"{AppearanceElementsApp.Localisation.Pages.Visualise.Aesthetix.Strings.addMode_Singular} add mode cannot be used with a {AppearanceElementsApp.Localisation.Pages.Measurement.Add_Measurement.Strings.MeasurementType_SingularFreestanding} measurement table.");

                                return true;
                            }).ToList();

    }

    #endregion

    #region -------------------- search --------------------

    [RelayCommand]
    private void ToggleBatchProtection()
    {
        // With no Batch selected this does nothing, but the change notification and caching still
        // run.
        Batch?.Protect();
        // Raised by hand because Protect changes the object, not the property reference, so the
        // generated setter would not notify.
        OnPropertyChanged(nameof(Batch));
        CacheAndStore();
    }

    #endregion

    #region -------------------- pagination (non-aggregate filters) --------------------

    /// <summary>
    /// Moves forward one page only when the current index is below the last index.
    /// </summary>
    [RelayCommand] private void IncrementPage() { if (ResultsService.CurrentPage.Index < ResultsService.MeasurementPageCount - 1) ResultsService.CurrentPage = PageAt(ResultsService.CurrentPage.Index + 1); }
    /// <summary>
    /// Jumps by PaginationButtonGroupItemsLimit. With a limit of 5 and 20 pages (last index 19),
    /// index 10 moves to 15, but index 14 stays put because 19 is not below 19.
    /// </summary>
    [RelayCommand] private void IncrementByPageLimit() { if (ResultsService.CurrentPage.Index + Pager.PaginationButtonGroupItemsLimit < ResultsService.MeasurementPageCount - 1) ResultsService.CurrentPage = PageAt(ResultsService.CurrentPage.Index + Pager.PaginationButtonGroupItemsLimit); }
    /// <summary>
    /// With a limit of 5, index 5 moves to 0, while index 4 stays because 4 - 5 is negative.
    /// </summary>
    [RelayCommand] private void DecrementByPageLimit() { if (ResultsService.CurrentPage.Index - Pager.PaginationButtonGroupItemsLimit >= 0) ResultsService.CurrentPage = PageAt(ResultsService.CurrentPage.Index - Pager.PaginationButtonGroupItemsLimit); }
    [RelayCommand] private void DecrementPage() { if (ResultsService.CurrentPage.Index > 0) ResultsService.CurrentPage = PageAt(ResultsService.CurrentPage.Index - 1); }
    /// <summary>
    /// Uses the pager's own first and last page links instead of PageAt.
    /// </summary>
    [RelayCommand] private void GoToFirstPage() { ResultsService.CurrentPage = ResultsService.Pager.FirstPage; }
    [RelayCommand] private void GoToLastPage() { ResultsService.CurrentPage = ResultsService.Pager.LastPage; }
    private bool IsNextPage(PagerLink e) => e.Index == ResultsService.CurrentPage.Index + 1;
    private bool IsPreviousPage(PagerLink e) => e.Index == ResultsService.CurrentPage.Index - 1;
    private static bool IsFirstPage(PagerLink e) => e.Index == 0;

    #endregion

    #region -------------------- graph orientation toggles --------------------

    [RelayCommand]
    private void ChangeGlossGraphOrientation()
    {
        // Cycles through the orientations. The last or an unrecognised value wraps to the first,
        // so with 3 options index 2 goes to 0 and index 0 goes to 1.
        var options = GraphOrientationService.Orientations;
        var idx = Array.FindIndex(options, e => e == GlossGraphOrientation);
        GlossGraphOrientation = idx == -1 || idx == options.Count() - 1 ? options[0] : options[idx + 1];
    }

    [RelayCommand]
    private void UpdateGlossIndicatorPosition(Point p)
    {
        // The pointer position is mapped from graph pixels onto the full profile range through
        // ScaleCoordinateX and ScaleCoordinateY.
        double tx = ScaleCoordinateX(GlossGraphProfileFullRange, ResultsService.SelectedResult.GlossGraphWidth, p.X);
        double ty = ScaleCoordinateY(GlossGraphProfileFullRange, ResultsService.SelectedResult.GlossGraphHeight, p.Y);
        tx /= 2; // adjusting for shearing that accelerates gloss scaling
        // The int casts truncate toward zero before the coordinates are applied with
        // RoundingPlaces.
        ResultsService.SelectedResult.ApplyGlossCoords((int)tx, (int)ty, RoundingPlaces);
    }

    [RelayCommand]
    private void ChangeCellGraphOrientation()
    {
        var options = GraphOrientationService.Orientations;
        var idx = Array.FindIndex(options, e => e == CellGraphOrientation);
        // Uses the same wrap-around cycle as the gloss graph, but for the cell graph.
        CellGraphOrientation = idx == -1 || idx == options.Count() - 1 ? options[0] : options[idx + 1];
    }

    [RelayCommand]
    private void UpdateCellIndicatorPosition(Point p)
    {
        var result = ResultsService.SelectedResult;
        // Only finite, positive thicknesses count toward the total; NaN, infinities, zero and
        // negative values are dropped.
        var finiteThickness = result.MeasurementComponentThicknesses
            .Where(t => !double.IsNaN(t) && !double.IsInfinity(t) && t > 0)
            .ToArray();
        double totalThickness = finiteThickness.Length > 0 ? finiteThickness.Sum() : 0;
        // One gap per boundary between components, so the component count minus one, never below
        // zero.
        int layers = Math.Max(0, result.MeasurementComponentThicknesses.Length - 1);
        double gapMm = ResultsService.MeasurementGapMm;
        // With thicknesses 2, 3 and 1 and a 0.5 mm gap, the total is 6, there are 2 layers, and
        // the denominator is 7.
        double denominatorMm = totalThickness + (layers * gapMm);
        // Falls back to the raw sum when no positive thickness is present. The 1e-6 floor below
        // keeps the scale positive.
        if (denominatorMm <= 0)
            denominatorMm = result.MeasurementComponentThicknesses.Sum();
        double scaleMax = Math.Max(denominatorMm, 1e-6);

        // Scales the pixel X into millimetres and then subtracts ElementSummedThicknesses. With a
        // width of 700 and scaleMax 7, p.X 350 gives 3.5 before the subtraction.
        var reformattedCoordsX = ((p.X / result.CellGraphWidth * scaleMax) - result.ElementSummedThicknesses);
        // An X of exactly zero gives a Y of zero without evaluating the ratio.
        var reformattedCoordsY = reformattedCoordsX == 0 
            ? 0
            : ((reformattedCoordsX / (result.ElementSummedThicknesses)) * result.ElementSummedThickness);
        
        result.ApplyCellCoords(reformattedCoordsX, reformattedCoordsY, RoundingPlaces);

    }

    #endregion
    
    #region -------------------- column help dialog --------------------

    [RelayCommand]
    private void ShowColumnHelp()
    {
        var windowPosition = PositionService.NextWindowPosition();
        // A non-modal help window owned by the main window, placed by PositionService. The second
        // argument is a user setting that defaults to true.
        new GraphHelpDialogWindow(true, UserSettingsManagerService.GetSettingOrDefault(SettingType.ColumnChartSelectionDialog, true)) {
            Top = windowPosition.Y, Left = windowPosition.X, Owner = Application.Current.MainWindow }
        .Show();
    }

    #endregion
    
    #region -------------------- drag and drop --------------------

    [RelayCommand]
    private async Task RowDragDrop(List<object> items)
    {
        // Keeps only AesthetixCompositeResult items. If none remain, nothing moves.
        var result = items.Where(e => e != null && e is AesthetixCompositeResult).Select(e => e as AesthetixCompositeResult);
        if (result == null || !result.Any())
            return;

        // The first result's RowIndex is the move position, and the count comes from items.Count.
        int index = result.FirstOrDefault().RowIndex;
        ResultsService.MoveResults(index, items.Count);
    }

    #endregion
    #region -------------------- result details expand/collapse --------------------

    [RelayCommand] private void ShowMeasurementErrors(AesthetixCompositeResult aesthetixResult) => new Info_Windows.Info_Measurement_Error(aesthetixResult) { Owner = Application.Current.MainWindow }.Show();
    /// <summary>
    /// The orchestrator runs the recalculation under its task key and uses the exclusion banner
    /// when that key is already running.
    /// </summary>
    [RelayCommand] private void RecalculateMeasurement() => StatusBannerOrchestrator.Run(UiTaskKey.RecalculateMeasurement, () => ResultsService.RecalculateMeasurement(), exclusion: BannerExclusion.RecalculateMeasurementAlreadyRunning);

    [RelayCommand]
    private async Task ExpandResultDetails(AesthetixCompositeResult aesthetixResult)
    {
        await Task.CompletedTask;
        // Opens the detail window non-modally, owned by the main window.
        new Info_Windows.Info_Measurement_DetailView_2ColOrdered(aesthetixResult) { Owner = Application.Current.MainWindow }.Show();
    }
    
    [RelayCommand]
    private void ColumnContextMenuClosed(object val)
    {
        // Column layout is cached every time the column context menu closes.
        CacheAndStore();

        DataGridColumn col = val as DataGridColumn;
        col.IsVisible = true; // revert so the user can invoke header dialog again
    }

    #endregion

    #region -------------------- copy selected to clipboard --------------------

    [RelayCommand]
    private async Task AddCombinedResult(object parameter)
    {
        await Task.CompletedTask;
        
        var compositeResult = (parameter as AesthetixCompositeResult);

        // Entries equal to -1 are skipped. The first two remaining values index the two cached
        // results that get merged, so at least two are required.
        var vals = compositeResultList.Where(e => e is not -1).ToArray();
        var compA = ResultsService.CachedCompositeResults.ElementAt(vals[0]);
        var compB = ResultsService.CachedCompositeResults.ElementAt(vals[1]);

        List<double[]> preferredColumnsCompositeResults = new();
        // Each result contributes its singular-composite columns when the active model's IOManager
        // property is SingularFreestandingMode, and its full Columns otherwise.
        preferredColumnsCompositeResults.Add(App.ActiveModel.ModelData.IOManager.Property is SingularFreestandingMode
                                                ? compA.SingularCompositeColumnsUpTo
                                                : compA.Columns);

        preferredColumnsCompositeResults.Add(App.ActiveModel.ModelData.IOManager.Property is SingularFreestandingMode
                                                ? compB.SingularCompositeColumnsUpTo
                                                : compB.Columns);

        // Tags, comment and hazard rating for the new result come from merging the command
        // parameter.
        var combinedResult = ResultsFormatterService.MergeFrom(compositeResult);

        List<Parameters> backParameters = new();
        // Column arrays of length 35 use MeasurementParametersDict3, and any other length uses
        // MeasurementParametersDict.
        backParameters.Add(preferredColumnsCompositeResults[0].Length == 35 
                                ? Parameters.MeasurementParametersDict3 
                                : Parameters.MeasurementParametersDict);
        backParameters.Add(preferredColumnsCompositeResults[1].Length == 35 
                                ? Parameters.MeasurementParametersDict3 
                                : Parameters.MeasurementParametersDict);

        // The new result's reference text is two merged lines, both using D65 and the current
        // reference format, joined by " --", the line suffix and newlines.
        var append = new AesthetixCompositeResult(string.Concat(ResultsFormatterService.MeasurementReferenceStringMerged(preferredColumnsCompositeResults[0], backParameters[0], WhiteBalanceStandard.D65, ColourUtilities.GetReferenceFormat(), false), " --", ColourUtilities.GetLineSuffix(), Environment.NewLine, ResultsFormatterService.MeasurementReferenceStringMerged(preferredColumnsCompositeResults[1], backParameters[1], WhiteBalanceStandard.D65, ColourUtilities.GetReferenceFormat(), false), Environment.NewLine, ColourUtilities.GetLineSuffix()))
                                        .WithObjectInfo(App.ActiveModel.ModelData.ObjectData)
                                        .WithFileInfo(App.ActiveModel.ModelData.Meta)
                                        .WithMTag(combinedResult.MTag)
                                        .WithTTag(combinedResult.TTag)
                                        .WithComment(combinedResult.Comment)
                                        .WithOpTag(combinedResult.OpTag)
                                        .WithHazardRating(combinedResult.HazardRating);

        // Both source results are removed by reference, and the merged result is appended at the
        // end of the cache.
        ResultsService.CachedCompositeResults.Remove(compA);
        ResultsService.CachedCompositeResults.Remove(compB);

        ResultsService.CachedCompositeResults.Add(append);
    }

    /// <summary>
    /// Clipboard copy runs through the orchestrator with its own already-running exclusion banner.
    /// </summary>
    [RelayCommand]
    private void CopySelected(object p) => StatusBannerOrchestrator.Run(UiTaskKey.CopySelectedToClipboard, () => ResultsService.CopySelected(), exclusion: BannerExclusion.CopySelectedToClipboardAlreadyRunning);

    #endregion

    #region -------------------- database --------------------

    [RelayCommand]
    private void UploadToDatabase(AesthetixCompositeResult? aesthetixResult){
        // A non-null result is uploaded through the UI dispatcher without awaiting completion.
        // Null does nothing.
        if (aesthetixResult is AesthetixCompositeResult) _ = Application.Current.Dispatcher.InvokeAsync(async () => await UploadMeasurementComponent(aesthetixResult));
        else return;
    }
    
    [RelayCommand]
    private void UpdateDbMeasurementMeta(AesthetixCompositeResult compositeResult)
    {
        // Posts the metadata-update handler for a single-item list on the default task scheduler.
        HandlerService.PostHandle(ListenerV2.DbUploadedMeasurementMetaUpdateHandle(
                new List<AesthetixCompositeResult>() { compositeResult }), TaskScheduler.Default);
    }
    #endregion

    #region -------------------- batch management --------------------

    /// <summary>
    /// Shared dialog entry point for both adding and editing. It sets the input, error and ignored
    /// name before opening the dialog.
    /// </summary>
    private void BeginBatchNameEntry(string initialValue = "", string? ignoreValue = null, string? error = null)
    {
        // A null initialValue becomes empty, so the input box never starts as null.
        BatchNameInput = initialValue ?? string.Empty;
        BatchNameError = error;
        _ignoredBatchNameValue = ignoreValue;
        IsBatchNameDialogOpen = true;
    }
    #endregion

    /// <summary>
    /// Plain holder pairing a property's name, type and reflection info with a list of collected
    /// values.
    /// </summary>
    private class PropertyData
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public PropertyInfo Property { get; set; }
        public List<object> Values { get; set; }
    }
}
