/*
 * Drives a table of composite measurement results for one module. It keeps three things in step: a
 * three-state select-all flag, each result's IsSelected, and the SelectedResults collection. It
 * expands one result at a time with cancellable background loading, and derives a 2D texture
 * profile with Ra and Rz from the expanded result's band plot. Commands cover batches, paging,
 * averaged combined results, copying and uploading into the local vault. Most data and state
 * (cached results, expanded result, band plot data, batch links, pager offsets) live on the
 * TamsResultService instance in ResultsService, so commands mostly set values there and ask it to
 * refresh. The three paths that change indicator position, orientation or band each call
 * UpdateTextureProfile and then CalculateTextureProfileValues, because the second reads the graph
 * the first produces.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using static Jalsavo.BrariVioCalculations.Business.SurfaceCalculations;
using Jalsavo.Sdk.Devices.Business.Converters;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;
using Jalsavo.RilNetCalculations.Business.Tams.Factories;
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl
{
    public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
    {
        /// <summary>
        /// Used for error dialogs, yes/no confirmations and text prompts; each command that asks
        /// the user something goes through it synchronously before touching results.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly ITamsModuleService _moduleService;
        /// <summary>
        /// Token source for the one detail load that may be in flight. StartDetailsLoad replaces
        /// it, and CancelDetailsLoad cancels, disposes and nulls it. ExpandResultDetails compares
        /// it by reference in its finally block to decide whether the busy indicator still belongs
        /// to its own load.
        /// </summary>
        private CancellationTokenSource? _detailsLoadCancellation;
        /// <summary>
        /// Set only by UpdateIsAllSelected around its write. Without it, writing a computed null
        /// would enter OnAllSelectedChanged, which resets the flag to false and then deselects
        /// every result, wiping out a partial selection.
        /// </summary>
        private bool _suppressAllSelectedChanged;

        /// <summary>
        /// Holds TamsResultService.Instance. The cached results, the expanded result, band plot
        /// data, batch links and paging state used by every command below are read from and written
        /// to this object.
        /// </summary>
        [ObservableProperty]
        private TamsResultService _resultsService = TamsResultService.Instance;

        /// <summary>
        /// Three-state header value: true when every cached result is selected, false when none are
        /// or the list is empty, null when only some are. UpdateIsAllSelected computes it; a user
        /// toggle pushes it onto every result.
        /// </summary>
        [ObservableProperty]
        private bool? _allSelected = false;

        /// <summary>
        /// Module configuration for the current user, taken from UserService in the constructor.
        /// Its VisibleColumns decide which columns get Min, Max and Average summary entries.
        /// </summary>
        [ObservableProperty]
        private UserConfiguredTamsModule? _currentUserConfiguredAlgorithm;

        /// <summary>
        /// Rebuilt by Create_Appropriate_Columns with exactly three rows in a fixed order: index 0
        /// is Min, 1 is Max, 2 is Average. AddSummaryRowColumnsToGrid relies on these positions.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GridSummaryRow> _sfGridGroupSummaryRows = [];

        [ObservableProperty]
        private GroupColumnDescriptions _sfGridGroupColumnDescriptions = [];

        /// <summary>
        /// One entry per band from BandConfigurations.AvailableBands(), all starting unselected.
        /// ExpandBandDetails finds the band to render by matching a tab header against Band.Name
        /// here.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<BandProperties> _bands = [];

        [ObservableProperty]
        private bool _showBusyIndicator;

        /// <summary>
        /// Mirror of the grid's selected rows. Adding or removing here sets IsSelected on the
        /// result, and changing IsSelected on a result adds or removes it here, so either side can
        /// drive the selection.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<object> _selectedResults = [];

        /// <summary>
        /// Replaced as a whole by SetMenuOptions, so a new collection instance is assigned and the
        /// property change is raised.
        /// </summary>
        [ObservableProperty]
        private Columns _menuOptions;

        /// <summary>
        /// Generated hook for AllSelected. A true or false value is copied onto every cached
        /// result. Each copy raises Item_PropertyChanged, which updates SelectedResults and
        /// recomputes AllSelected under suppression, so the final recomputed value matches the one
        /// the user set.
        /// </summary>
        partial void OnAllSelectedChanged(bool? value)
        {
            // Returns at once while UpdateIsAllSelected writes its computed value, so that write
            // reflects the items instead of being pushed back onto them.
            if (this._suppressAllSelectedChanged) return;

            if (value.HasValue)
            {
                // Setting each flag fires Item_PropertyChanged per item, so SelectedResults grows
                // or shrinks one result at a time rather than in one batch.
                foreach (TamsCompositeResult result in ResultsService.CachedCompositeResults)
                {
                    result.IsSelected = value.Value;
                }
            }
            else
            {
                // If another event came in and tried to change the value to indeterminate, reset back to false
                if (!value.HasValue)
                {
                    // This write is not suppressed, so the hook re-enters with false and deselects
                    // every cached result. A null arriving from outside UpdateIsAllSelected
                    // therefore ends as "nothing selected".
                    AllSelected = false;
                }
            }
        }

        /// <summary>
        /// Bound to the band tab list. The item's Content text, not the item itself, identifies the
        /// band.
        /// </summary>
        [ObservableProperty]
        private ListViewItem _selectedBand;

        /// <summary>
        /// Uses the selected item's Content as the tab header. A null item or null content does
        /// nothing. ExpandBandDetails is started without being awaited, so this handler returns
        /// before the band image is calculated.
        /// </summary>
        partial void OnSelectedBandChanged(ListViewItem value)
        {
            string? bandName = value?.Content?.ToString();
            if (bandName != null)
                ExpandBandDetails(bandName);
        }

        [ObservableProperty]
        private bool _auxiliaryCameraFeedActive;

        [ObservableProperty]
        private bool _isTablePageShown;

        /// <summary>
        /// Point on the map where the profile line is taken. UpdateTamsIndicatorPosition sets it,
        /// and UpdateTextureProfile passes it to the 2D extraction.
        /// </summary>
        [ObservableProperty]
        private Point _tamsIndicatorCoord;

        /// <summary>
        /// Flipped by ChangeTamsGraphOrientation and passed unchanged to
        /// Render_2D_Graph_From_3D_Graph to choose the direction of the extracted profile.
        /// </summary>
        [ObservableProperty]
        private bool _tamsIndicatorOrientation = true;

        [ObservableProperty]
        private double _tamsProfileGraphAxisMax;

        /// <summary>
        /// Result of the latest successful profile extraction. Its PlotData Y values are the input
        /// for RaValue and RzValue; a failed extraction leaves the previous graph in place.
        /// </summary>
        [ObservableProperty]
        private _2DPlotData _tamsProfileGraph = new();

        /// <summary>
        /// Ra and Rz of the current profile, both set together in CalculateTextureProfileValues
        /// from the same Y values.
        /// </summary>
        [ObservableProperty]
        private double _raValue;

        [ObservableProperty]
        private double _rzValue;

        [ObservableProperty]
        private ObservableCollection<TableBatchLink> _visibleBatches = [];

        [ObservableProperty]
        private ObservableCollection<TableBatchLink> _overflowBatches = [];

        [ObservableProperty]
        private int _maxVisibleBatchTabs = 5;

        /// <summary>
        /// Opened by AddNewBatch and EditBatch. Closed by CancelBatchName, or by ConfirmBatchName
        /// after a successful create or rename or when the input is blank. Duplicate names and a
        /// declined merge leave it open.
        /// </summary>
        [ObservableProperty]
        private bool _isBatchNameDialogOpen;

        /// <summary>
        /// Text of the batch name dialog. It is emptied every time the dialog closes, so
        /// AddNewBatch opens with an empty box while EditBatch prefills the old name.
        /// </summary>
        [ObservableProperty]
        private string _batchNameInput;

        /// <summary>
        /// Toggled by ToggleBatchProtection, which also tells the service that batch links changed
        /// so anything reading the lock is refreshed.
        /// </summary>
        [ObservableProperty]
        private bool _batchesLocked = true;

        /// <summary>
        /// Set by AddNewBatch (false) and EditBatch (true) before the dialog opens.
        /// ConfirmBatchName reads it to choose between renaming _batchNameToEdit and creating a new
        /// batch.
        /// </summary>
        private bool _isEditingBatch;
        private string _batchNameToEdit;

        /// <summary>
        /// Wiring order matters here: the device and user configuration are read first, then
        /// selection handlers are attached, then bands are filled, and only then is the data
        /// refresh requested. That way any change the refresh makes to CachedCompositeResults
        /// reaches the handlers.
        /// </summary>
        public ModuleAdaptingTableControlViewModel(IDialogService dialogService, ITamsModuleService moduleService, TamsModule module)
        {
            _dialogService = dialogService;
            _moduleService = moduleService;
            // Direct cast, so construction throws InvalidCastException if the current device is
            // not a TamsDeviceAdaptor, and yields null if there is no device.
            this.TamsDevice = (TamsDeviceAdaptor)DeviceService.Instance.CurrentDevice;

            // Without a signed-in user, CurrentUserConfiguredAlgorithm stays null and no summary
            // rows are created at all.
            User? user = UserService.Instance.CurrentUser;
            if (user is not null)
            {
                this.CurrentUserConfiguredAlgorithm = UserService.GetUserConfigTamsModuleByModule(user, module);
                this.Create_Appropriate_Columns();
            }

            // Two-way selection sync: this handler pushes grid selection onto items, and the item
            // handlers below push item flags back into SelectedResults.
            SelectedResults.CollectionChanged += SelectedResults_CollectionChanged;
            (ResultsService.CachedCompositeResults as INotifyCollectionChanged).CollectionChanged += Items_CollectionChanged;
            // CollectionChanged only reports later additions, so results already cached at
            // construction are hooked here by hand.
            foreach (TamsCompositeResult item in ResultsService.CachedCompositeResults)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            // Populate the Band Selection Checkboxes using statically defined list of All Available Bands
            List<BandStructure> bands = BandConfigurations.AvailableBands();
            // Cleared before filling so every available band appears once, each unselected.
            this.Bands.Clear();
            foreach (var band in bands)
            {
                this.Bands.Add(new BandProperties
                {
                    Band = band,
                    IsSelected = false
                });
            }
            
            // Started without awaiting; the constructor returns while the service loads data for
            // this module. Results it adds are picked up by Items_CollectionChanged.
            ResultsService.RefreshDataCascade(module, true, false, false);
        }

        /// <summary>
        /// Set once in the constructor from the current device; it is null when the service had no
        /// current device.
        /// </summary>
        public TamsDeviceAdaptor? TamsDevice { get; }
        
        /// <summary>
        /// Stops any running detail load first, so its continuations see cancellation, then
        /// unregisters from the messenger through OnDeactivated.
        /// </summary>
        public void Dispose()
        {
            CancelDetailsLoad();
            OnDeactivated();
        }

        /// <summary>
        /// Counts selected results to derive the header state. For example, 0 of 0 gives false, 0
        /// of 5 gives false, 2 of 5 gives null (indeterminate) and 5 of 5 gives true.
        /// </summary>
        private void UpdateIsAllSelected()
        {
            SuppressibleObservableCollection<TamsCompositeResult> items = ResultsService.CachedCompositeResults;
            bool? newValue;

            if (items.Count == 0)
            {
                newValue = false;
            }
            else
            {
                int selected = items.Count(x => x.IsSelected);

                if (selected == 0)
                {
                    newValue = false;
                }
                else if (selected == items.Count)
                {
                    newValue = true;
                }
                else
                {
                    newValue = null; // indeterminate state
                }
            }

            // The flag brackets the assignment so OnAllSelectedChanged ignores it; the value is
            // shown in the header without being copied back onto the items.
            _suppressAllSelectedChanged = true;
            AllSelected = newValue;
            _suppressAllSelectedChanged = false;
        }

        /// <summary>
        /// Keeps per-item PropertyChanged subscriptions in line with the cached result collection
        /// and refreshes the header state when items come or go.
        /// </summary>
        private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Handle collection resets
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset reports no item lists, so the collection's current contents are
                // enumerated and hooked. The method then returns without recomputing AllSelected.
                if (sender is IEnumerable<TamsCompositeResult> allItems)
                {
                    foreach (TamsCompositeResult result in allItems)
                        result.PropertyChanged += Item_PropertyChanged;
                }
                return;
            }

            // Newly added results are hooked so their IsSelected changes reach SelectedResults.
            if (e.NewItems != null)
            {
                foreach (TamsCompositeResult result in e.NewItems)
                    result.PropertyChanged += Item_PropertyChanged;
            }

            // Removed results are unhooked so they can no longer add themselves to
            // SelectedResults.
            if (e.OldItems != null)
            {
                foreach (TamsCompositeResult result in e.OldItems)
                    result.PropertyChanged -= Item_PropertyChanged;
            }

            // The count changed, so the header may change. For example, 3 of 3 selected plus a new
            // unselected item gives 3 of 4, and AllSelected becomes null.
            UpdateIsAllSelected();
        }

        /// <summary>
        /// Reacts only to IsSelected changes from a TamsCompositeResult and mirrors the flag into
        /// SelectedResults before recomputing the header.
        /// </summary>
        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(TamsCompositeResult.IsSelected))
                return;

            if (sender is not TamsCompositeResult result)
                return;

            // The Contains checks keep SelectedResults free of duplicates and end the two-way
            // loop. SelectedResults_CollectionChanged writes IsSelected only when it differs, so
            // an add from here produces no second add.
            if (result.IsSelected)
            {
                if (!SelectedResults.Contains(result))
                    SelectedResults.Add(result);
            }
            else
            {
                if (SelectedResults.Contains(result))
                    SelectedResults.Remove(result);
            }

            UpdateIsAllSelected();
        }

        /// <summary>
        /// Reverse direction of the sync: changes to SelectedResults, such as those from the grid,
        /// set IsSelected on the affected results.
        /// </summary>
        private void SelectedResults_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Handle collection resets
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset (for example Clear) carries no item lists. Every cached result is first
                // deselected, then each TamsCompositeResult still in SelectedResults is
                // reselected; OfType skips objects of other types.
                foreach (TamsCompositeResult item in ResultsService.CachedCompositeResults)
                    if (item.IsSelected) item.IsSelected = false;
                foreach (TamsCompositeResult result in SelectedResults.OfType<TamsCompositeResult>())
                    if (!result.IsSelected) result.IsSelected = true;
                return;
            }

            // Only flags that differ are written, so Item_PropertyChanged finds the result already
            // in SelectedResults and does not add it again.
            if (e.NewItems != null)
            {
                foreach (TamsCompositeResult result in e.NewItems)
                {
                    if (!result.IsSelected)
                        result.IsSelected = true;
                }
            }

            // Removed entries are deselected; a result already deselected is left untouched, which
            // avoids another change notification.
            if (e.OldItems != null)
            {
                foreach (TamsCompositeResult result in e.OldItems)
                {
                    if (result.IsSelected)
                        result.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Clears the sample image of the expanded result only; with nothing expanded it does
        /// nothing.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void DeleteSampleImage()
        {
            if (ResultsService.ExpandedResult is not null)
                ResultsService.ExpandedResult.SampleImage = null;
        }

        /// <summary>
        /// Moves the profile line to the clicked point, then rebuilds the profile and its Ra and
        /// Rz.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void UpdateTamsIndicatorPosition(Point newPoint)
        {
            TamsIndicatorCoord = newPoint;

            UpdateTextureProfile();
            CalculateTextureProfileValues();
        }

        /// <summary>
        /// Flips the profile direction, then rebuilds the profile and its Ra and Rz in the same
        /// order as a position change.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void ChangeTamsGraphOrientation()
        {
            TamsIndicatorOrientation = !TamsIndicatorOrientation;

            UpdateTextureProfile();
            CalculateTextureProfileValues();
        }

        /// <summary>
        /// Extracts a 2D profile from ResultsService.BandPlotData along TamsIndicatorCoord in the
        /// current orientation. The last argument is the largest height, or 1 when the plot data or
        /// its heights are null. Any exception shows an error dialog and keeps the previous
        /// TamsProfileGraph.
        /// </summary>
        private void UpdateTextureProfile()
        {
            try
            {
                TamsProfileGraph = Render_2D_Graph_From_3D_Graph(
                    ResultsService.BandPlotData,
                    TamsIndicatorOrientation,
                    TamsIndicatorCoord,
                    null,
                    ResultsService.BandPlotData?.HeightData?.Max() ?? 1);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorMessage(22, "LOC_Error", "LOC_Extract_2D_Data_Error", ex.Message);
            }
        }

        /// <summary>
        /// Both values come from the Y values of TamsProfileGraph. If the extraction just failed,
        /// they are recomputed from the previous profile.
        /// </summary>
        private void CalculateTextureProfileValues()
        {
            this.RaValue = RaXProfile(TamsProfileGraph.PlotData.Select(d => d.Y).ToArray(), TamsProfileGraph.PlotData.Count, 1);
            this.RzValue = RzProfile(TamsProfileGraph.PlotData.Select(d => d.Y).ToArray(), 1);
        }

        /// <summary>
        /// Queues a full refresh of the current module on a worker thread and returns immediately;
        /// completion and errors are handled by AsyncHelper, not here.
        /// </summary>
        public void RefreshTableData()
        {
            AsyncHelper.RunAndForget(AsyncHelper.RunInThread(async () =>
            {
                await ResultsService.RefreshDataCascade(_resultsService.CurrentModule, true);
            }));
        }

        [RelayCommand]
        [LogCommand]
        private void ShowColumnHelp()
        {
        }

        /// <summary>
        /// Moves dragged rows into the batch of the drop target. Parameter 0 must be the drop event
        /// arguments and parameter 1 the grid, and the target record must be an int row index;
        /// otherwise nothing happens. Dragged items that are not results are filtered out.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task RowDragDrop(List<object> parameters)
        {
            if (parameters[0] is GridRowDropEventArgs dragDropParams &&
                parameters[1] is SfDataGrid dataGrid &&
                dragDropParams.TargetRecord is int targetRowIndex)
            {
                var dragResults = dragDropParams.DraggingRecords?
                    .Where(item => item is TamsCompositeResult)
                    .Cast<TamsCompositeResult>()
                    .ToList();

                if (dragResults is not null && dragResults.Count > 0)
                {
                    // use syncfusion index resolver
                    var index = GridIndexResolver.ResolveToRowIndex(dataGrid, targetRowIndex);
                    if (index < 0) return;

                    // The row index is turned into a record index. In a grouped view it indexes
                    // DisplayElements, which also holds group captions; otherwise it indexes the
                    // plain Records list.
                    NodeEntry? targetRecord = dataGrid.View.TopLevelGroup is not null ?
                        dataGrid.View.TopLevelGroup.DisplayElements[GridIndexResolver.ResolveToRecordIndex(dataGrid, index)] :
                        dataGrid.View.Records[GridIndexResolver.ResolveToRecordIndex(dataGrid, index)];

                    // Dropping on a group caption gives every dragged result that group's Key as
                    // batch name. Each result's metadata is saved in turn before the next one is
                    // changed.
                    if (targetRecord.IsGroups)
                    {
                        foreach (TamsCompositeResult result in dragResults)
                        {
                            result.Batch = (string?)((Group)targetRecord).Key;
                            await ResultsService.UpdatedAllMetaData(result);
                        }
                    }
                    else if (targetRecord.IsRecords)
                    {
                        // Dropping on a row copies that row's Batch. If the row's data is not a
                        // result, targetResult is null and the dragged results get a null batch.
                        TamsCompositeResult? targetResult = ((RecordEntry)targetRecord).Data as TamsCompositeResult;

                        foreach (TamsCompositeResult result in dragResults)
                        {
                            result.Batch = targetResult?.Batch;
                            await ResultsService.UpdatedAllMetaData(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null result or an empty error list. Otherwise the errors are
        /// formatted into one text and passed as the argument of the localized warning message.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void ShowMeasurementErrors(TamsCompositeResult? result)
        {
            var errors = result?.ErrorData;
            if (errors is null || errors.Count == 0) return;

            _dialogService.ShowMessageBox("LOC_Warning", "LOC_Error_Measurement",
                new object[] { Business.Services.DeviceServices.MeasurementErrorFormatter.FormatForDialog(errors) },
                MessageIcons.Warning);
        }

        /// <summary>
        /// Toggles the details panel. Clicking a different result closes the previous one, loads
        /// vault data when needed and expands the new one; clicking the expanded result again
        /// collapses it. While the result's PersistenceStatus is InProgress, as during an upload,
        /// the click is ignored.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task ExpandResultDetails(TamsCompositeResult? result)
        {
            if (result == null || result.PersistenceStatus == DataPersistenceStatus.InProgress)
                return;

            // A new load cancels any earlier one. The local cts is kept because the field may be
            // replaced by a later click while this method is still awaiting.
            var cts = StartDetailsLoad();
            var cancellationToken = cts.Token;

            try
            {
                // Compared by SourceId: clicking row A expands it, clicking A again collapses it,
                // and clicking B while A is open switches to B.
                if (result.SourceId != ResultsService.ExpandedResult?.SourceId)
                {
                    // switch to new result
                    var previousResult = ResultsService.ExpandedResult;
                    // The previously expanded result is closed and its resources released before
                    // the new one is loaded, so only one result holds detail data.
                    if (previousResult is not null)
                    {
                        previousResult.IsDetailsOpen = false;
                        ResultsService.ReleaseResultResources(previousResult);
                    }

                    // FilesLoaded marks results whose vault data was already converted; those skip
                    // the vault and the busy indicator entirely.
                    if (!result.FilesLoaded)
                    {
                        ShowBusyIndicator = true;

                        var vaultService = Ioc.Resolve<IVaultService>();

                        // Capture dispatcher before entering thread pool to avoid Application.Current access issues
                        var dispatcher = Application.Current.Dispatcher;

                        // With no internal vault identifier the result is still expanded below,
                        // just without loaded file data.
                        var internalVault = await vaultService.GetInternalVault();

                        if (internalVault?.Identifier != null)
                        {
                            // Each vault call runs on the thread pool. The token passed to
                            // Task.Run only prevents a task from starting once cancelled, so the
                            // explicit check after each await is what stops the chain.
                            var meta = await Task.Run(() => vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, result.SourceId), cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();

                            if (meta != null)
                            {
                                // Without a measurement identifier, conversion is skipped, but
                                // image data is still calculated from whatever the result already
                                // holds.
                                if (meta.MeasurementIdentifier != null)
                                {
                                    var component = await Task.Run(() => vaultService.GetMeasurement(internalVault.Identifier, meta.MeasurementIdentifier, true), cancellationToken);
                                    cancellationToken.ThrowIfCancellationRequested();

                                    var converter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();
                                    await Task.Run(() =>
                                    {
                                        converter.ConvertToResult(meta, component, result);
                                    }, cancellationToken);
                                }

                                await Task.Run(() => ResultsService.CalculateImageData(result), cancellationToken);
                                cancellationToken.ThrowIfCancellationRequested();

                                // FilesLoaded is set on the UI dispatcher captured earlier, and
                                // only when metadata was found; otherwise the next expansion tries
                                // the vault again.
                                await dispatcher.InvokeAsync(() => result.FilesLoaded = true);
                            }
                        }
                    }

                    // Final check before touching shared state, so a load superseded by another
                    // click never becomes the expanded result.
                    cancellationToken.ThrowIfCancellationRequested();
                    ResultsService.ExpandResult(result);

                    result.IsDetailsOpen = true;
                }
                else
                {
                    // Collapsing cancels any load still running and clears the expanded result in
                    // the service.
                    CancelDetailsLoad();
                    ResultsService.ReleaseResultResources(result);

                    ResultsService.ExpandResult(null);

                    result.IsDetailsOpen = false;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled load only frees its own result's resources; the expanded result is
                // left to whichever load replaced it.
                ResultsService.ReleaseResultResources(result);
            }
            catch (Exception ex)
            {
                // Don't allow background loading errors to crash the application
                RLog.Error(ex, "Error expanding result details.");
                // On any other failure the result is released, unexpanded and marked closed, so
                // the panel returns to an empty state.
                ResultsService.ReleaseResultResources(result);
                ResultsService.ExpandResult(null);
                result.IsDetailsOpen = false;
            }
            finally
            {
                // The busy indicator is cleared only if no newer load has taken over. If load A is
                // cancelled by a click on B, the field points to B's source, A's finally leaves
                // the indicator on, and B clears it when done.
                if (_detailsLoadCancellation is null || ReferenceEquals(_detailsLoadCancellation, cts))
                    ShowBusyIndicator = false;
            }
        }

        /// <summary>
        /// Cancels and disposes any earlier source before creating the new one, so at most one
        /// source is live.
        /// </summary>
        private CancellationTokenSource StartDetailsLoad()
        {
            CancelDetailsLoad();
            _detailsLoadCancellation = new CancellationTokenSource();
            return _detailsLoadCancellation;
        }

        /// <summary>
        /// Calling it with no active load does nothing; afterwards the field is null, which
        /// ExpandResultDetails treats as "nobody owns the busy indicator".
        /// </summary>
        private void CancelDetailsLoad()
        {
            if (_detailsLoadCancellation is null) return;
            _detailsLoadCancellation.Cancel();
            _detailsLoadCancellation.Dispose();
            _detailsLoadCancellation = null;
        }

        /// <summary>
        /// Renders the band named by a tab header for the expanded result. The short headers "Band
        /// Lw" and "Band Sw" map to "Band Longwave" and "Band Shortwave". "Base" restores the
        /// unfiltered map. The profile and its Ra and Rz are recomputed in every case.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task ExpandBandDetails(string tabHeader)
        {
            BandProperties selectedBand = Bands.FirstOrDefault(b => b.Band?.Name == tabHeader);
            if (tabHeader == "Band Lw")
            {
                selectedBand = Bands.FirstOrDefault(b => b.Band?.Name == "Band Longwave");
            }
            if (tabHeader == "Band Sw")
            {
                selectedBand = Bands.FirstOrDefault(b => b.Band?.Name == "Band Shortwave");
            }

            var expandedResult = ResultsService.ExpandedResult;

            // Generates Band Plot Data
            if (selectedBand is not null)
            {
                // The expanded result is passed as it is, including null when nothing is expanded;
                // the service computes the band plot data and 3D image.
                await ResultsService.CalculateBandImageAsync(expandedResult, selectedBand.Band);

                // nameof gives only the member name, so change notifications for "BandPlotData"
                // and "Band3DImage" are raised on this view model, not on the service.
                OnPropertyChanged(nameof(ResultsService.BandPlotData));
                OnPropertyChanged(nameof(ResultsService.Band3DImage));
            }

            // Resets Band Plot Data to Base if that tab is selected, despite the button being disabled.
            if (tabHeader == "Base" && ResultsService.ExpandedResult is not null)
            {
                // The expanded result's own map image and plot data become the band data again,
                // undoing an earlier band selection.
                ResultsService.Band3DImage = ResultsService.ExpandedResult.MapPlotImageData3D;
                ResultsService.BandPlotData = ResultsService.ExpandedResult.MapPlotData;
            }

            // Runs even when the header matched no band and was not "Base"; the profile is then
            // rebuilt from unchanged plot data.
            UpdateTextureProfile();
            CalculateTextureProfileValues();
        }

        /// <summary>
        /// The argument is ignored. The refresh is started on the calling thread and not awaited,
        /// so the grid updates whenever the service finishes.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void ColumnContextMenuClosed(object? obj)
        {
            // trigger property changed, when user changes visible colums
            AsyncHelper.RunAndForget(ResultsService.RefreshDataCascade(ResultsService.CurrentModule, true));
        }

        /// <summary>
        /// Builds a new result that averages the selected grid rows, property by property, using
        /// reflection. It writes a text table of the per-row values into UserComments and hands the
        /// result to the service for the current module. Batch and ModuleId come from the first
        /// selected row; if that row is not a result, nothing is created.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task AddCombinedResult(object obj)
        {
            if (obj is GridRecordContextMenuInfo info)
            {
                var sfData = info.DataGrid.SelectedItems;
                var localizationService = Ioc.Resolve<ILocalizationService>();
                var sampleResult = sfData.FirstOrDefault() as TamsCompositeResult;
                if (sampleResult is null) return;

                var moduleId = sampleResult.ModuleId;

                var combCompositeResult = new TamsCompositeResult()
                {
                    Batch = sampleResult.Batch,
                    Sample = localizationService.GetStringFromKey("LOC_Auto_Generated_Average_Title"),
                    UserComments = "",
                    ModuleId = moduleId,
                };

                // Repopulate User Comments from Results
                var properties = typeof(TamsCompositeResult).GetProperties();

                // Add tab separated collums header into the user comment on the combined result
                for (int i = 0; i < sfData.Count; i++)
                {
                    // Add users comments column header
                    if (i == 0)
                    {
                        // Header line of the comment table: a 30-character blank label column
                        // followed by each row's position, padded to 10. With three rows this
                        // gives 30 spaces, a space, then "0", "1" and "2", each padded to 10
                        // characters.
                        combCompositeResult.UserComments += $"{"",-30} {i,-10}";
                    }
                    else
                    {
                        combCompositeResult.UserComments += $"{i,-10}";
                    }
                }

                // Ends the header line; each averaged property below then adds its own line.
                combCompositeResult.UserComments += Environment.NewLine;

                // Each property is handled separately inside its own try, so one failing property
                // is skipped without stopping the others.
                foreach (var property in properties)
                {
                    try
                    {
                        // Nullable types are unwrapped, so int? and double? properties are
                        // averaged like int and double.
                        var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                        // Skip image-related types
                        if (IsImageType(propertyType) || IsImageCollectionType(propertyType))
                            continue;

                        // Handle averages for standard numeric properties
                        if (propertyType == typeof(int) && property.Name != "MeasurementIndex" && property.CanWrite)
                        {
                            // Writable int properties other than MeasurementIndex are averaged,
                            // with nulls ignored; if all rows are null the average is null. The
                            // result is rounded away from zero: 1 and 2 give 1.5, which becomes 2.
                            // Int values are not added to the comment text.
                            var avgValue = sfData.Average(r => (int?)((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult));
                            int? final = avgValue is not null ? Convert.ToInt32(Math.Round((double)avgValue, 0, MidpointRounding.AwayFromZero)) : null;
                            property.SetValue(combCompositeResult, final);
                        }
                        else if (propertyType == typeof(double) && property.Name != "Profile_Graph_Axis_Max" && property.CanWrite)
                        {
                            // Writable double properties other than Profile_Graph_Axis_Max are
                            // averaged, with nulls ignored, and stored on the combined result.
                            var avgValue = sfData.Average(r => (double?)((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult));
                            property.SetValue(combCompositeResult, avgValue);
                            // Add the property values to the users comment
                            if (avgValue is not null)
                            {
                                // One comment line per property. The label is the property name
                                // with underscores as spaces, padded to 30, and each non-null row
                                // value is padded to 10 with two decimals. For example, values
                                // 1.234 and 2.5 print as "1.23" and "2.50".
                                var values = sfData?.Select(r => (double?)(r as TamsCompositeResult)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult)).ToList();

                                if (values != null)
                                {
                                    int count = 0;
                                    foreach (var val in values)
                                    {
                                        if (val != null)
                                        {
                                            // Add property value for each result as tab separated columns
                                            if (count == 0)
                                            {
                                                combCompositeResult.UserComments += $"{property.Name.Replace("_", " "),-30} {(double)val,-10:0.00}";
                                            }
                                            else
                                            {
                                                combCompositeResult.UserComments += $"{(double)val,-10:0.00}";
                                            }

                                            count++;
                                        }
                                    }

                                    combCompositeResult.UserComments += Environment.NewLine;
                                }
                            }
                        }
                        // Handle lists or arrays (excluding images)
                        else if (IsNumericListOrArray(propertyType))
                        {
                            // Arrays and List<T> of int, double, float or decimal are averaged
                            // element by element.
                            var elementType = GetNumericElementType(propertyType);
                            if (elementType == null) continue;

                            var listOrArrayObjects = sfData
                                .Cast<object>()
                                .Select(r => ((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult))
                                .Where(val => val != null)
                                .ToList();

                            // Averaging needs every row to have a non-null collection, the same
                            // length for all, and that length above 0. Lengths 4, 4, 4 give four
                            // averages; lengths 4, 4, 5 or any null skip the property entirely.
                            int count = listOrArrayObjects.Count > 0 ? GetListOrArrayCount(listOrArrayObjects[0]) : 0;
                            bool sameLengths = listOrArrayObjects.All(l => GetListOrArrayCount(l) == count);

                            if (listOrArrayObjects.Count == sfData.Count && count > 0 && sameLengths)
                            {
                                var averageValues = new double[count];
                                for (int i = 0; i < count; i++)
                                {
                                    // Element i is averaged across rows; for example [1, 2] and
                                    // [3, 6] give [2, 4].
                                    var values = listOrArrayObjects
                                        .Select(l => Convert.ToDouble(GetListOrArrayValue(l, i)))
                                        .ToList();
                                    averageValues[i] = values.Average();
                                }

                                // The average is rebuilt as the same container kind.
                                // Convert.ChangeType turns each double into the element type, and
                                // for int elements it rounds to the nearest even value, so 2.5
                                // becomes 2 and 3.5 becomes 4.
                                if (propertyType.IsArray)
                                {
                                    var array = Array.CreateInstance(elementType, count);
                                    for (int i = 0; i < count; i++)
                                        array.SetValue(Convert.ChangeType(averageValues[i], elementType), i);

                                    property.SetValue(combCompositeResult, array);
                                }
                                else
                                {
                                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                                    for (int i = 0; i < count; i++)
                                        list.Add(Convert.ChangeType(averageValues[i], elementType));

                                    property.SetValue(combCompositeResult, list);
                                }

                                // Add the list or array values to the UserComments
                                combCompositeResult.UserComments += $"{property.Name,-30}";
                                // Each row's values are joined with commas, each padded to 10 with
                                // two decimals, and rows are separated by spaces. An "Avg" line
                                // follows with the averages separated by spaces.
                                foreach (var l in listOrArrayObjects)
                                {
                                    combCompositeResult.UserComments +=
                                        $" {string.Join(",", Enumerable.Range(0, count).Select(i => $"{GetListOrArrayValue(l, i),-10:0.00}"))}";
                                }

                                combCompositeResult.UserComments += Environment.NewLine;
                                combCompositeResult.UserComments += $"{"Avg",-30} {string.Join(" ", averageValues.Select(v => $"{v,-10:0.00}"))}{Environment.NewLine}";
                            }
                        }
                        // Handle class properties (like Band_Level)
                        else if (propertyType.IsClass && propertyType != typeof(string) && property.CanWrite)
                        {
                            // AverageClassProperty creates a fresh instance of the property's type
                            // and fills its numeric members. Below, one comment line is added per
                            // numeric member, with averages taken as double.
                            var avgValue = AverageClassProperty(property, sfData);
                            if (avgValue != null)
                            {
                                property.SetValue(combCompositeResult, avgValue);
                                // Add the properties values to the Users Comments
                                var classProperties = propertyType.GetProperties();
                                for (int i = 0; i < classProperties.Length; i++)
                                {
                                    var subProp = classProperties[i];
                                    try
                                    {
                                        var subPropType = Nullable.GetUnderlyingType(subProp.PropertyType) ?? subProp.PropertyType;
                                        if (IsImageType(subPropType) || IsImageCollectionType(subPropType)) continue;

                                        if (subPropType == typeof(int) || subPropType == typeof(double) || subPropType == typeof(float))
                                        {
                                            // A row whose class value is null makes GetValue on
                                            // the member throw, and the inner catch then skips
                                            // that member's comment line.
                                            var values = sfData
                                                .Select(r => ((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult))
                                                .Select(val => subProp.GetValue(val))
                                                .OfType<IConvertible>()
                                                .Select(Convert.ToDouble)
                                                .ToList();

                                            if (values.Count > 0)
                                            {
                                                // The comment uses an unrounded double average while
                                                // the stored int member is truncated. For example, 1
                                                // and 2 print as 1.50 in the comment but are stored
                                                // as 1.
                                                var avg = values.Average();
                                                combCompositeResult.UserComments += $"{property.Name}.{subProp.Name,-30} {avg,-10:0.00}{Environment.NewLine}";
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // ignore problematic subproperty
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignore problematic property
                    }
                }

                // Passed to the service together with the current module; how it is stored and
                // shown is up to the service.
                await ResultsService.AddResultInternally(combCompositeResult, ResultsService.CurrentModule);
            }
        }

        /// <summary>
        /// Returns a new instance of the property's type whose int, double, float and numeric list
        /// or array members hold averages over the given rows. It returns null for string and image
        /// types. Activator.CreateInstance needs a parameterless constructor; otherwise it throws,
        /// and the caller's catch skips the property.
        /// </summary>
        private static object? AverageClassProperty(System.Reflection.PropertyInfo property, IList results)
        {
            var propType = property.PropertyType;

            // Skip string
            if (propType == typeof(string)) return null;

            if (IsImageType(propType) || IsImageCollectionType(propType))
            {
                return null;
            }

            var fields = propType.GetProperties();
            var avgInstance = Activator.CreateInstance(propType);

            foreach (var field in fields)
            {
                try
                {
                    var fieldType = Nullable.GetUnderlyingType(field.PropertyType) ?? field.PropertyType;

                    if (IsImageType(fieldType) || IsImageCollectionType(fieldType)) continue;

                    // OfType<int?> keeps only boxed int values, so nulls drop out. The (int) cast
                    // truncates the mean: 1 and 2 average to 1.5 and are stored as 1.
                    if (fieldType == typeof(int))
                    {
                        var avg = results
                            .Cast<object>()
                            .Select(r => ((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult))
                            .Select(val => field.GetValue(val))
                            .OfType<int?>()
                            .Where(v => v.HasValue)
                            .Select(v => v.Value)
                            .ToList();

                        if (avg.Count > 0)
                            field.SetValue(avgInstance, (int)avg.Average());
                    }
                    else if (fieldType == typeof(double) || fieldType == typeof(float))
                    {
                        var avg = results
                           .Cast<object>()
                           .Select(r => ((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult))
                           .Select(val => field.GetValue(val))
                           .OfType<IConvertible>()
                           .Select(Convert.ToDouble)
                           .ToList();

                        if (avg.Count > 0)
                            field.SetValue(avgInstance, avg.Average());
                    }
                    else if (IsNumericListOrArray(fieldType))
                    {
                        var elementType = GetNumericElementType(fieldType);
                        if (elementType == null) continue;

                        // Same element-by-element rule as in AddCombinedResult: every row must
                        // supply a non-null collection, and all of them must have the same
                        // positive length.
                        var listOrArrayObjects = results
                            .Cast<object>()
                            .Select(r => ((TamsCompositeResult)r)?.GetType().GetProperty(property.Name)?.GetValue(r as TamsCompositeResult))
                            .Select(val => field.GetValue(val))
                            .Where(val => val != null)
                            .ToList();

                        int count = listOrArrayObjects.Count > 0 ? GetListOrArrayCount(listOrArrayObjects[0]) : 0;
                        bool sameLengths = listOrArrayObjects.All(l => GetListOrArrayCount(l) == count);

                        if (listOrArrayObjects.Count == results.Count && count > 0 && sameLengths)
                        {
                            var averageValues = new double[count];
                            for (int i = 0; i < count; i++)
                            {
                                var values = listOrArrayObjects
                                    .Select(l => Convert.ToDouble(GetListOrArrayValue(l, i)))
                                    .ToList();
                                averageValues[i] = values.Average();
                            }

                            if (fieldType.IsArray)
                            {
                                var array = Array.CreateInstance(elementType, count);
                                for (int i = 0; i < count; i++)
                                    array.SetValue(Convert.ChangeType(averageValues[i], elementType), i);
                                field.SetValue(avgInstance, array);
                            }
                            else
                            {
                                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                                for (int i = 0; i < count; i++)
                                    list.Add(Convert.ChangeType(averageValues[i], elementType));

                                field.SetValue(avgInstance, list);
                            }
                        }
                    }
                }
                catch
                {
                    // ignore problematic field
                }
            }

            // Returned even if no member could be averaged, in which case it holds only default
            // values.
            return avgInstance;
        }

        /// <summary>
        /// True for ImageSource and anything derived from it, so such properties are never
        /// averaged.
        /// </summary>
        private static bool IsImageType(Type type)
        {
            return typeof(System.Windows.Media.ImageSource).IsAssignableFrom(type) ||
                   typeof(System.Windows.Media.Imaging.BitmapSource).IsAssignableFrom(type);
        }

        /// <summary>
        /// Only List&lt;T&gt; of images counts as an image collection; arrays of images are not
        /// matched here.
        /// </summary>
        private static bool IsImageCollectionType(Type type)
        {
            if (!type.IsGenericType) return false;
            if (type.GetGenericTypeDefinition() != typeof(List<>)) return false;
            return IsImageType(type.GenericTypeArguments[0]);
        }

        /// <summary>
        /// Accepts arrays and List&lt;T&gt; whose element type is int, double, float or decimal;
        /// other generic collections are rejected.
        /// </summary>
        private static bool IsNumericListOrArray(Type type)
        {
            if (type.IsArray)
                return IsNumericType(type.GetElementType());
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsNumericType(type.GenericTypeArguments[0]);
        }

        /// <summary>
        /// Same test as IsNumericListOrArray, but returns the element type, or null when the type
        /// is not a numeric array or List&lt;T&gt;.
        /// </summary>
        private static Type? GetNumericElementType(Type type)
        {
            if (type.IsArray && IsNumericType(type.GetElementType()))
                return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsNumericType(type.GenericTypeArguments[0]))
                return type.GenericTypeArguments[0];
            return null;
        }

        private static bool IsNumericType(Type type) =>
            type == typeof(int) || type == typeof(double) || type == typeof(float) || type == typeof(decimal);

        /// <summary>
        /// Arrays report Length and other collections report Count. Anything else gives 0, which
        /// fails the positive-length check in the averaging code.
        /// </summary>
        private static int GetListOrArrayCount(object? listOrArray)
        {
            if (listOrArray is Array arr) return arr.Length;
            if (listOrArray is System.Collections.ICollection coll) return coll.Count;
            return 0;
        }

        private static object? GetListOrArrayValue(object? listOrArray, int index)
        {
            if (listOrArray is Array arr) return arr.GetValue(index);
            if (listOrArray is IList list) return list[index];
            return null;
        }

        /// <summary>
        /// Copies the grid's selected rows with the grid's own clipboard handling; other parameter
        /// types do nothing.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void CopySelected(object obj)
        {
            if (obj is GridRecordContextMenuInfo info)
            {
                info.DataGrid.GridCopyPaste.Copy();
            }
        }

        /// <summary>
        /// Starts the upload on a worker thread and returns at once. Status changes on the result
        /// report progress.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void UploadToDatabase(TamsCompositeResult aesthetixResult)
        {
            var result = aesthetixResult;
            AsyncHelper.RunInThread(async () =>
            {
                await UploadMeasurementComponent(result);
            });
        }

        /// <summary>
        /// Saves an edited batch name. Any casing of the default batch name is stored as "". If the
        /// result's batch then differs from the selected batch (ignoring case), the result is
        /// removed from the view and the table is refreshed. For example, a row moved from batch
        /// "A" to "B" while "A" is shown disappears.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void UpdateDbMeasurementMeta(TamsCompositeResult TamsCompositeResult)
        {
            var result = TamsCompositeResult;
            // Handle different batch names that lead to same folder
            if ((result.Batch?.ToLowerInvariant() ?? "").Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase))
            {
                result.Batch = "";
            }

            AsyncHelper.RunInThread(async () =>
            {
                await ResultsService.UpdatedAllMetaData(result);

                // Remove item from current view, if batch changed
                if (result.Batch != null && !string.Equals(result.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    ResultsService.RemoveItem(result);
                    await ResultsService.RefreshDataCascade(ResultsService.CurrentModule, true);
                }
            });
        }

        /// <summary>
        /// Copies a result's metadata and measurement from the internal vault into the local vault.
        /// On success it sets status Local and sends DbUpdatedMessage. Results already InQueue or
        /// InProgress are skipped, which also blocks double uploads; while InProgress,
        /// ExpandResultDetails ignores the result.
        /// </summary>
        private async Task UploadMeasurementComponent(TamsCompositeResult tamsResult)
        {
            if (tamsResult.PersistenceStatus is DataPersistenceStatus.InQueue or DataPersistenceStatus.InProgress)
            {
                return;
            }

            try
            {
                // The earlier status is kept so an upload that found nothing to copy can put it
                // back.
                var previousStatus = tamsResult.PersistenceStatus;
                tamsResult.PersistenceStatus = DataPersistenceStatus.InProgress;

                var vaultService = Ioc.Resolve<IVaultService>();
                var internalVault = await vaultService.GetInternalVault();
                if (internalVault != null && internalVault.Identifier != null)
                {
                    var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, tamsResult.SourceId);
                    var component = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, tamsResult.SourceId, true);

                    if (meta != null && component != null)
                    {
                        var vault = await vaultService.GetLocalVault();
                        if (vault?.Identifier != null)
                        {
                            await vaultService.AddComponentMeasurement(vault.Identifier, meta, component);

                            tamsResult.PersistenceStatus = DataPersistenceStatus.Local;

                            // Notify subscribers
                            StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Create, tamsResult)));
                        }
                    }
                }

                // Still InProgress means some vault, metadata or measurement was missing, so the
                // status reverts instead of staying stuck in progress.
                if (tamsResult.PersistenceStatus == DataPersistenceStatus.InProgress)
                    tamsResult.PersistenceStatus = previousStatus;
            }
            catch (Exception ex)
            {
                // Any exception is logged, the log file is sent in the background, and the status
                // becomes Error.
                RLog.Error(ex, "Failed to create database entry.");
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
                tamsResult.PersistenceStatus = DataPersistenceStatus.Error;
            }
        }

        /// <summary>
        /// Builds a new Columns holding the same column objects, so assigning it is a new reference
        /// and raises MenuOptions change even when the contents are unchanged.
        /// </summary>
        public void SetMenuOptions(Columns gridColumns)
        {
            // Copy the current Columns into a new collection
            Columns newMenuColumns = new();
            foreach (GridColumn column in gridColumns)
            {
                newMenuColumns.Add(column);
            }
            MenuOptions = newMenuColumns;
        }

        /// <summary>
        /// Stamps the access time before selecting, then tells the service the batch links changed
        /// so it can update anything derived from them.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void SelectBatch(TableBatchLink? link)
        {
            link.LastAccessedTime = DateTime.Now;
            ResultsService.SelectedBatchLink = link;
            ResultsService.OnBatchLinksUpdated();
        }

        [RelayCommand]
        [LogCommand]
        private void ToggleBatchProtection()
        {
            BatchesLocked = !BatchesLocked;
            ResultsService.OnBatchLinksUpdated();
        }

        /// <summary>
        /// Empty or whitespace input just closes the dialog. When renaming, a name matching any
        /// existing batch (ignoring case) asks to merge, and declining keeps the dialog open. The
        /// check also matches the batch being edited, so "Tests" renamed to "tests" prompts too.
        /// When adding, a duplicate name shows an error and keeps the dialog open.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async void ConfirmBatchName()
        {
            if (!string.IsNullOrWhiteSpace(BatchNameInput))
            {
                if (_isEditingBatch)
                {
                    // Rename batch
                    var existingBatch = ResultsService.BatchLinks.FirstOrDefault(bl =>
                        string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase));

                    if (existingBatch != null &&
                        !_dialogService.ShowYesNoMessageBox(
                            "LOC_Information",
                            "LOC_Batch_Name_Merge_Prompt",
                            BatchNameInput))
                    {
                        // User chose not to merge, stop here
                        return;
                    }
                    else
                    {
                        await ResultsService.ChangeBatchName(_batchNameToEdit, BatchNameInput, ResultsService.CurrentModule);
                    }
                }
                else
                {
                    // Adding a brand new batch
                    var existingBatch = ResultsService.BatchLinks.FirstOrDefault(bl =>
                        string.Equals(bl.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase));

                    if (existingBatch != null)
                    {
                        _dialogService.ShowMessageBox(
                            "LOC_Information",
                            "LOC_Batch_Name_Exists_Error");
                        return;
                    }
                    else
                    {
                        ResultsService.CreateEmptyBatch(BatchNameInput);
                    }
                }
            }

            // Reached only after a successful create or rename, or with blank input; both paths
            // that return early skip this reset.
            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;
        }

        /// <summary>
        /// Closes the dialog and clears the text without touching any batch.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void CancelBatchName()
        {
            IsBatchNameDialogOpen = false;
            BatchNameInput = string.Empty;
        }

        /// <summary>
        /// Marks the dialog as "create". The input box is already empty because every close clears
        /// it.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void AddNewBatch()
        {
            _isEditingBatch = false;
            IsBatchNameDialogOpen = true;
        }

        /// <summary>
        /// Remembers the old name for ChangeBatchName and prefills it, with null names treated as
        /// empty.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void EditBatch(TableBatchLink? batch)
        {
            _isEditingBatch = true;
            _batchNameToEdit = batch.Name ?? string.Empty;
            // Prefill the textbox with the current name
            BatchNameInput = batch.Name ?? string.Empty;
            IsBatchNameDialogOpen = true;
        }

        /// <summary>
        /// Asks for confirmation with the batch name as the message argument. Errors from the
        /// service are logged and otherwise ignored, so the UI stays open.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async void DeleteBatch(TableBatchLink? batch)
        {
            if (batch.Name != null)
            {
                if (_dialogService.ShowYesNoMessageBox("LOC_Information", "LOC_Batch_Delete", new object[] { batch.Name }, MessageIcons.Warning))
                {
                    try
                    {
                        await ResultsService.DeleteBatch(batch.Name, ResultsService.CurrentModule);
                    }
                    catch (Exception ex)
                    {
                        RLog.Error(ex, "Failed to delete batch.");
                    }
                }
            }
        }

        /// <summary>
        /// Prompts once for a batch name, prefilled from the first selected row, and applies it to
        /// every selected row. The clear button is offered only when that first row already has a
        /// batch. Pressing it stores "" whatever was typed, while cancelling returns null and
        /// changes nothing.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task AddToBatch(object obj)
        {
            if (obj is GridRecordContextMenuInfo info)
            {
                var grid = info.DataGrid;

                // Get the first selected item to prefill the dialog
                var firstResult = grid.SelectedItems?.FirstOrDefault() as TamsCompositeResult;
                if (firstResult is null) return;


                bool clearBatch = false;

                // Show dialog with optional clear button if batch exists
                string? batchName = string.IsNullOrEmpty(firstResult.Batch)
                    ? _dialogService.Prompt(
                        "LOC_Batch_Rename_Title",
                        "LOC_Batch_Rename_Message",
                        firstResult.Batch)
                    : _dialogService.Prompt(
                        "LOC_Batch_Rename_Title",
                        "LOC_Batch_Rename_Message",
                        firstResult.Batch,
                        "LOC_Batch_Clear",
                        () => clearBatch = true,
                        true);

                // Handle clear batch
                if (clearBatch)
                {
                    batchName = "";
                }
                else if (batchName == null)
                {
                    // Dialog was cancelled
                    return;
                }

                // Convert the selected items to TamsCompositeResult
                var selectedResults = grid.SelectedItems
                    .ToList()
                    .Cast<TamsCompositeResult>();

                // Apply batch to all selected results
                await ApplyBatch(batchName, selectedResults);
            }
        }

        /// <summary>
        /// The default batch name, in any casing, is stored as "". Only results whose batch differs
        /// (compared with case) are saved one by one, and a single refresh follows if anything
        /// changed. For example, with three results, two already in the target, one save and one
        /// refresh happen; with all three already there, no refresh happens.
        /// </summary>
        public async Task ApplyBatch(string batchName, IEnumerable<TamsCompositeResult> items)
        {
            // Handle different batch names that lead to same folder
            string targetBatchName = batchName.Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase)
                ? ""
                : batchName;

            // Track if any changes were made
            bool changesMade = false;

            foreach (var result in items)
            {
                // Only update if batch name actually differs
                if (result.Batch != targetBatchName)
                {
                    result.Batch = targetBatchName;
                    await ResultsService.UpdatedAllMetaData(result);
                    changesMade = true;
                }
            }

            // Only refresh once after all updates are complete, and only if changes were made
            if (changesMade)
            {
                await ResultsService.RefreshDataCascade(ResultsService.CurrentModule, true);
            }
        }

        /// <summary>
        /// After confirmation, each selected result's batch becomes null, not "", and is saved. The
        /// table is refreshed once afterwards even if nothing changed.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task RemoveFromBatch(object obj)
        {
            if (obj is GridRecordContextMenuInfo info)
            {
                var grid = info.DataGrid;

                if (_dialogService.ShowYesNoMessageBox("LOC_Attention", "LOC_Removal_Of_Batches"))
                {
                    var selectedResults = grid.SelectedItems.ToList().Cast<TamsCompositeResult>();
                    foreach (var result in selectedResults)
                    {
                        result.Batch = null;
                        await ResultsService.UpdatedAllMetaData(result);
                    }

                    await ResultsService.RefreshDataCascade(ResultsService.CurrentModule, true);
                }
            }
        }

        /// <summary>
        /// Moves forward one page unless already on the last. When the next page has no button yet,
        /// the button window shifts by one. For example, with buttons for pages 0 to 4 and page 4
        /// current, page 5 is missing, so the offset grows by 1 before moving.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void IncrementPage()
        {
            if (ResultsService.CurrentPage.Index + 1 < ResultsService.MeasurementPageCount)
            {
                // if clicked page doesn't already exist, make sure that's where it begins
                if (ResultsService.MeasurementPages.FirstOrDefault(e => (e.Index == ResultsService.CurrentPage.Index + 1)) is null)
                {
                    if (ResultsService.CurrentPageButtonsOffset < ResultsService.MeasurementPageCount)
                        ResultsService.CurrentPageButtonsOffset += 1;
                }

                ResultsService.UpdatePageButtons(1);
            }
        }

        /// <summary>
        /// Jumps the button window to the next multiple of PagerButtonLimit, clamped so the last
        /// window stays full. With limit 5 and 12 pages: offset 0 goes to 5 with step 5. Offset 5
        /// would reach 10, which exceeds 12 - 5 = 7, so it is clamped to 7 while the step passed on
        /// is still 5.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void IncrementByPageLimit()
        {
            var increment = ResultsService.PagerButtonLimit - (ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit);
            if (ResultsService.CurrentPageButtonsOffset  < ResultsService.MeasurementPageCount - increment)
            {
                if (ResultsService.CurrentPageButtonsOffset + increment > ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit)
                    ResultsService.CurrentPageButtonsOffset = ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit;
                else
                    ResultsService.CurrentPageButtonsOffset += increment;
                
                ResultsService.UpdatePageButtons(increment);
            }
        }

        /// <summary>
        /// Jumps back to the previous multiple of PagerButtonLimit, never below 0. With limit 5 and
        /// offset 7, the difference becomes 2, so the offset goes to 5 and the step is -2. With
        /// offset 5 the difference stays 5, so the offset goes to 0 and the step is -5. At offset 0
        /// nothing happens.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void DecrementByPageLimit()
        {
            var difference = ResultsService.PagerButtonLimit - (ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit);
            if (difference < ResultsService.PagerButtonLimit)
                difference = ResultsService.PagerButtonLimit - difference;

            if (ResultsService.CurrentPageButtonsOffset > 0)
            {
                if (ResultsService.CurrentPageButtonsOffset - difference < 0)
                    ResultsService.CurrentPageButtonsOffset = 0;
                else
                    ResultsService.CurrentPageButtonsOffset -= difference;

                ResultsService.UpdatePageButtons(-difference);
            }
        }

        /// <summary>
        /// Mirror of IncrementPage: moves back one page unless on page 0, shifting the button
        /// window down by one when that page has no button yet.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void DecrementPage()
        {
            if (ResultsService.CurrentPage.Index - 1 >= 0)
            {
                // if clicked page doesn't already exist, make sure that's where it begins
                if (ResultsService.MeasurementPages.FirstOrDefault(e => (e.Index == ResultsService.CurrentPage.Index - 1)) is null)
                {
                    if (ResultsService.CurrentPageButtonsOffset > 0)
                        ResultsService.CurrentPageButtonsOffset -= 1;
                }

                ResultsService.UpdatePageButtons(-1);
            }
        }

        /// <summary>
        /// Resets the button window when page 0 has no button. The step passed on is minus the
        /// selected batch's LastPagerLink.Index, for example -7 from index 7. With no selected
        /// batch no step is taken, although the offset may already be reset.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void GoToFirstPage()
        {
            // if clicked page doesn't already exist, make sure that's where it begins
            if (ResultsService.MeasurementPages.FirstOrDefault(e => (e.Index == 0)) is null)
            {
                ResultsService.CurrentPageButtonsOffset = 0;
            }

            if (ResultsService.SelectedBatchLink is not null)
                ResultsService.UpdatePageButtons(-ResultsService.SelectedBatchLink.LastPagerLink.Index);
        }

        /// <summary>
        /// Places the window so the last page has a button. Using DivRem of page count by limit: 12
        /// pages with limit 5 give quotient 2 and remainder 2, so the offset is 2 + 5 = 7; 7 pages
        /// give offset 2; 3 pages give offset 3. The step is the distance from LastPagerLink.Index
        /// to the last page, for example 11 - 4 = 7.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void GoToLastPage()
        {
            // if clicked page doesn't already exist, make sure that's where it begins
            if (ResultsService.MeasurementPages.FirstOrDefault(e => (e.Index == ResultsService.MeasurementPageCount - 1)) is null)
            {
                var pageDiff = Math.DivRem(ResultsService.MeasurementPageCount, ResultsService.PagerButtonLimit);
                if (pageDiff.Quotient > 1)
                    ResultsService.CurrentPageButtonsOffset = pageDiff.Remainder + ((pageDiff.Quotient - 1) * ResultsService.PagerButtonLimit);
                else
                    ResultsService.CurrentPageButtonsOffset = pageDiff.Remainder;
            }

            if (ResultsService.SelectedBatchLink is not null)
                ResultsService.UpdatePageButtons(ResultsService.MeasurementPageCount - 1 - ResultsService.SelectedBatchLink.LastPagerLink.Index);
        }

        /// <summary>
        /// Registers this object for every message type it handles. The strong messenger keeps it
        /// alive until UnregisterAll in OnDeactivated, which Dispose also calls.
        /// </summary>
        protected override void OnActivated()
        {
            StrongReferenceMessenger.Default.RegisterAll(this);

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            StrongReferenceMessenger.Default.UnregisterAll(this);

            base.OnDeactivated();
        }

        /// <summary>
        /// Rebuilds the group summary rows. The three rows must exist before
        /// AddSummaryRowColumnsToGrid indexes them. Without visible columns the rows remain but
        /// have no summary columns.
        /// </summary>
        [Log]
        private void Create_Appropriate_Columns()
        {
            ClearExistingColumns();
            AddSummaryRows();

            Columns? visibleColumns = GetVisibleColumns();
            if (visibleColumns == null) return;

            AddSummaryRowColumnsToGrid(visibleColumns);
        }

        /// <summary>
        /// Removes only the summary rows; grid columns themselves are not touched here.
        /// </summary>
        private void ClearExistingColumns()
        {
            SfGridGroupSummaryRows.Clear();
        }

        /// <summary>
        /// Adds Min, Max and Average rows in that order, each with a localized title. Their
        /// positions 0, 1 and 2 are what AddSummaryRowColumnsToGrid expects.
        /// </summary>
        private void AddSummaryRows()
        {
            var localizationService = Ioc.Resolve<ILocalizationService>();

            SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Min", localizationService.GetStringFromKey("LOC_Min_Label"), 3));
            SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Max", localizationService.GetStringFromKey("LOC_Max_Label"), 3));
            SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Average", localizationService.GetStringFromKey("LOC_Average_Label"), 3));
        }

        private Columns? GetVisibleColumns()
        {
            return CurrentUserConfiguredAlgorithm?.VisibleColumns;
        }

        /// <summary>
        /// Every visible column is offered to all three rows; AddNumericColumnSummaryRows decides
        /// which columns actually get a summary.
        /// </summary>
        private void AddSummaryRowColumnsToGrid(Columns visibleColumns)
        {
            foreach (var gridColumn in visibleColumns)
            {
                AddNumericColumnSummaryRows(SfGridGroupSummaryRows[0], gridColumn, "{Min}");
                AddNumericColumnSummaryRows(SfGridGroupSummaryRows[1], gridColumn, "{Max}");
                AddNumericColumnSummaryRows(SfGridGroupSummaryRows[2], gridColumn, "{Average}");
            }
        }

        /// <summary>
        /// Only columns whose CellType is "Numeric" get a summary column. It uses the column's
        /// mapping name as both name and mapping, and a format placeholder matching the row's
        /// aggregate. For example, a numeric column "Ra" gains "{Min}", "{Max}" and "{Average}"
        /// entries across the three rows.
        /// </summary>
        private static void AddNumericColumnSummaryRows(GridSummaryRow gridSummaryRow, GridColumn gridColumn, string format)
        {
            if (gridColumn.CellType == "Numeric")
            {
                string mappingName = gridColumn.MappingName;
                gridSummaryRow.SummaryColumns.Add(new GridSummaryColumn()
                {
                    Name = mappingName,
                    MappingName = mappingName,
                    Format = format,
                    SummaryType = SummaryType.DoubleAggregate
                });
            }
        }

        private void SyncBandsWithDevice()
        {
            if (TamsDevice is null) return;

            List<BandStructure> configBands = BandConfigurations.AvailableBands();
            List<BandStructure> bands = TamsDevice.GetBandConfig();

            foreach (var band in configBands)
            {
                bool containsBand = bands.Any(b => b.Name == band.Name);
                Bands.Add(new BandProperties
                {
                    Band = band,
                    IsSelected = containsBand
                });
            }
        }
    }
}
