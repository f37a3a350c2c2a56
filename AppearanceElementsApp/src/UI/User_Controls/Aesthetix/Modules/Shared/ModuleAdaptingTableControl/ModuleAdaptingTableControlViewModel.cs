/*
 * Connects a module's result table to the shared composite-result cache and keeps two selection
 * views in step: each result's IsSelected flag and the SelectedResults collection bound from the
 * grid. Changes in either direction are mirrored into the other, and a tri-state AllSelected value
 * is recomputed from the cache. The constructor reads the current device and user, subscribes to
 * the cache, its existing items and SelectedResults, and only then asks the result service to
 * refresh for the module. Commands scale the expanded result's HDR image and move the gloss
 * indicator, and many observable flags and collections hold histogram, graph and batch-tab display
 * state.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.SeltaVex.Services.Dialog;
using Syncfusion.UI.Xaml.Grid;
using AesthetixResultService = AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix.AesthetixResultService;

#pragma warning disable CA1416, CA1822

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{
    private readonly IDialogService _dialogService;
    private readonly IAesthetixModuleService _moduleService;
    private CancellationTokenSource? _detailsLoadCancellation;
    /// <summary>
    /// Raised only while UpdateIsAllSelected writes AllSelected, marking that write as one derived
    /// from item selection rather than set through the binding.
    /// </summary>
    private bool _suppressAllSelectedChanged;

    // --- [ ObservableObject-Typed Binding Properties] ---
    [ObservableProperty]
    public partial AesthetixResultService? ResultsService { get; set; } = AesthetixResultService.Instance;

    /// <summary>
    /// Tri-state value: true when every cached result is selected, false when none are or the cache
    /// is empty, and null when only some are.
    /// </summary>
    [ObservableProperty]
    public partial bool? AllSelected { get; set; } = false;

    [ObservableProperty]
    public partial UserConfiguredAesthetixModule? CurrentUserConfiguredModule { get; set; }

    [ObservableProperty]
    public partial bool ShowBusyIndicator { get; set; }

    [ObservableProperty]
    public partial bool AuxiliaryCameraFeedActive { get; set; }

    [ObservableProperty]
    public partial bool IsTablePageShown { get; set; }

    [ObservableProperty]
    public partial bool IsGlossGraphNormalised { get; set; }

    private Columns _visibleColumns = new();

    [ObservableProperty]
    public partial ObservableCollection<GridSummaryRow> SfGridGroupSummaryRows { get; set; } = new();

    [ObservableProperty]
    public partial GroupColumnDescriptions SfGridGroupColumnDescriptions { get; set; } = new();

    [ObservableProperty]
    public partial ObservableCollection<object> SelectedResults { get; set; } = new();

    /// <summary>
    /// Multiplier applied to the normalised HDR image. ChangeHdrMode sets it to 0.1, 1 or 10.
    /// </summary>
    [ObservableProperty]
    public partial double HdrImageModifier { get; set; } = 1;

    /// <summary>
    /// Holds the raw parsed index even when it is out of range. For example, "5" is stored as 5
    /// while HdrImageModifier falls back to 1.
    /// </summary>
    [ObservableProperty]
    public partial double CurrentHdrModifierIndex { get; set; } = 1;

    [ObservableProperty]
    public partial _2DPlotData? GlossProfileGraph { get; set; } = new();

    [ObservableProperty]
    public partial Point GlossIndicatorCoord { get; set; }

    [ObservableProperty]
    public partial bool GlossIndicatorOrientation { get; set; }

    [ObservableProperty]
    public partial double GlossProfileGraphAxisMax { get; set; }

    [ObservableProperty]
    public partial _2DPlotData? CellProfileGraph { get; set; } = new();

    [ObservableProperty]
    public partial Point CellIndicatorCoord { get; set; }

    [ObservableProperty]
    public partial bool CellIndicatorOrientation { get; set; } = true;

    [ObservableProperty]
    public partial double CellProfileGraphAxisMax { get; set; }

    [ObservableProperty]
    public partial double RaValue { get; set; }

    [ObservableProperty]
    public partial double RzValue { get; set; }

    [ObservableProperty]
    public partial string? LedAnimationOn { get; set; } = "Stopped";

    [ObservableProperty]
    public partial int LedAnimationDelay { get; set; } = 1000;

    [ObservableProperty]
    public partial int LedAnimationIndex { get; set; }

    [ObservableProperty]
    public partial bool HistogramsVisible { get; set; } = true;

    [ObservableProperty]
    public partial bool Led1AreaHistogramVisibleToggle { get; set; } = true;

    [ObservableProperty]
    public partial bool Led1VisibilityHistogramVisibleToggle { get; set; } = true;

    /// <summary>
    /// Unlike the generated properties around it, this plain property raises no change notification
    /// when it is assigned.
    /// </summary>
    public Columns VisibleColumns
    {
        get => _visibleColumns;
        set => _visibleColumns = value;
    }

    [ObservableProperty]
    public partial bool Led1HueHistogramVisibleToggle { get; set; } = true;

    [ObservableProperty]
    public partial bool Led1BrightnessHistogramVisibleToggle { get; set; } = true;

    public AesthetixDevice AesthetixDevice { get; }

    public ModuleAdaptingTableControlViewModel(
        IDialogService dialogService,
        IAesthetixModuleService moduleService,
        AesthetixModule module)
    {
        _dialogService = dialogService;
        _moduleService = moduleService;
        // A direct cast, so it throws InvalidCastException if the current device is not an
        // AesthetixDevice.
        AesthetixDevice = (AesthetixDevice)DeviceService.Instance.CurrentDevice;

        User? user = UserService.Instance.CurrentUser;
        // Without a current user, CurrentUserConfiguredModule stays null and no columns are
        // created.
        if (user != null)
        {
            CurrentUserConfiguredModule = UserService.GetUserConfigAesthetixModuleByModule(user, module);

            Create_Appropriate_Columns();
        }

        SelectedResults.CollectionChanged += SelectedResults_CollectionChanged;
        // The null-forgiving operator relies on ResultsService starting as the service instance.
        // If it were null, this line would throw.
        ResultsService!.CachedCompositeResults.CollectionChanged += Items_CollectionChanged;

        // CollectionChanged reports only later changes, so results already cached must be
        // subscribed here by hand.
        foreach (AesthetixCompositeResult item in ResultsService!.CachedCompositeResults)
        {
            item.PropertyChanged += Item_PropertyChanged;
        }

        // Runs after every handler is wired, so results the refresh adds arrive through
        // Items_CollectionChanged and get subscribed.
        ResultsService?.RefreshDataCascade(module);
    }

    public void Dispose()
    {
        CancelDetailsLoad();
        OnDeactivated();
    }

    /// <summary>
    /// Counts selected cached results to pick the tri-state value. For example, with 4 results, 0
    /// selected gives false, 2 selected gives null, and 4 selected gives true.
    /// </summary>
    private void UpdateIsAllSelected()
    {
        var items = ResultsService!.CachedCompositeResults;
        bool? newValue;
        if (items.Count == 0)
        {
            newValue = false;
        }
        else
        {
            var selectedCount = items.Count(x => x.IsSelected);
            if (selectedCount == 0)
                newValue = false;
            else if (selectedCount == items.Count)
                newValue = true;
            else
                newValue = null;
        }

        _suppressAllSelectedChanged = true;
        AllSelected = newValue;
        _suppressAllSelectedChanged = false;
    }

    private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // A Reset carries no NewItems or OldItems, so the whole collection, passed as sender, is
        // walked to subscribe its current items.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            if (sender is IEnumerable<AesthetixCompositeResult> items)
            {
                foreach (AesthetixCompositeResult item in items)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
            return;
        }

        if (e.NewItems != null)
        {
            // The foreach cast throws InvalidCastException if an item is not an
            // AesthetixCompositeResult.
            foreach (AesthetixCompositeResult item in e.NewItems)
                item.PropertyChanged += Item_PropertyChanged;
        }
        if (e.OldItems != null)
        {
            foreach (AesthetixCompositeResult item in e.OldItems)
                item.PropertyChanged -= Item_PropertyChanged;
        }

        // Runs after adds and removes so AllSelected reflects the new item count.
        UpdateIsAllSelected();
    }

    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected matters here. Other property changes on a result are ignored.
        if (e.PropertyName == nameof(AesthetixCompositeResult.IsSelected))
        {
            if (sender is AesthetixCompositeResult item)
            {
                if (item.IsSelected)
                {
                    // The Contains checks prevent duplicates. The Add then raises
                    // SelectedResults_CollectionChanged, which finds IsSelected already true and
                    // writes nothing, so the two handlers stop instead of looping.
                    if (!SelectedResults.Contains(item))
                        SelectedResults.Add(item);
                }
                else
                {
                    if (SelectedResults.Contains(item))
                        SelectedResults.Remove(item);
                }

                // Recomputed on each toggle, so selecting the last unselected result flips
                // AllSelected from null to true.
                UpdateIsAllSelected();
            }
        }
    }

    private void SelectedResults_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // A Reset, as from Clear, has no item lists. Every cached result is deselected first, then
        // the results still in SelectedResults are selected again. After Clear the second loop has
        // nothing to do.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            foreach (AesthetixCompositeResult item in ResultsService!.CachedCompositeResults)
            {
                // Each write raises Item_PropertyChanged, which removes the result from
                // SelectedResults if it is there.
                if (item.IsSelected)
                    item.IsSelected = false;
            }

            // OfType skips entries that are not results, because the collection is typed as
            // object.
            foreach (AesthetixCompositeResult item in SelectedResults.OfType<AesthetixCompositeResult>())
            {
                if (!item.IsSelected)
                    item.IsSelected = true;
            }
            return;
        }

        if (e.NewItems != null)
        {
            foreach (AesthetixCompositeResult item in e.NewItems)
            {
                // Comparing before writing avoids raising a redundant IsSelected change, which
                // would call back into Item_PropertyChanged.
                if (!item.IsSelected)
                    item.IsSelected = true;
            }
        }

        if (e.OldItems != null)
        {
            foreach (AesthetixCompositeResult item in e.OldItems)
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            }
        }
    }

    [RelayCommand]
    [LogCommand]
    private void DeleteSampleImage()
    {
        // Does nothing when no result is expanded. Only the expanded result's sample image is
        // cleared.
        if (ResultsService?.ExpandedResult != null)
            ResultsService.ExpandedResult.SampleImage = null;
    }

    [RelayCommand]
    [LogCommand]
    private void ChangeHdrMode(string modifierIndex)
    {
        // int.Parse throws FormatException on a non-numeric command parameter. For example, "0"
        // maps to 0.1, "2" maps to 10, and "1" or any other number maps to 1.
        CurrentHdrModifierIndex = int.Parse(modifierIndex);
        HdrImageModifier = CurrentHdrModifierIndex switch
        {
            0 => 0.1,
            1 => 1,
            2 => 10,
            _ => 1,
        };

        // The image is rescaled before the gloss profile is updated.
        this.UpdateHdrImage();
        this.UpdateGlossProfile();
    }

    private void UpdateHdrImage()
    {
        // Runs only when the expanded result has a normalised BitmapSource. The new image is
        // always computed from the normalised one, so modes do not compound: choosing 10 and then
        // 0.1 gives 0.1 times the normalised image, not 1 times.
        if (ResultsService?.ExpandedResult?.HdrImageNormalised is System.Windows.Media.Imaging.BitmapSource source)
        {
            ResultsService.ExpandedResult.HdrImage = SharedImageManipulation.Multiply_Image_Pixel_Value_By_Double(source, HdrImageModifier);
            // Freezing makes the WPF bitmap immutable, which lets it be used from threads other
            // than the one that created it.
            ResultsService.ExpandedResult.HdrImage?.Freeze();
        }
    }

    [RelayCommand]
    [LogCommand]
    private void UpdateGlossIndicatorPosition(Point newPoint)
    {
        // The point is stored before the profile is recomputed.
        GlossIndicatorCoord = newPoint;
        UpdateGlossProfile();
    }



    /// <summary>
    /// The LED 2 to 6 and spot histogram toggles start hidden, while the matching LED 1 toggles
    /// start visible.
    /// </summary>
    [ObservableProperty]
    public partial bool Led2AreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led3AreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led4AreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led5AreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led6AreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool LedSpotAreaHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led2VisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led3VisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led4VisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led5VisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led6VisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool LedSpotVisibilityHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led2HueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led3HueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led4HueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led5HueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led6HueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool LedSpotHueHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led2BrightnessHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led3BrightnessHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led4BrightnessHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led5BrightnessHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool Led6BrightnessHistogramVisibleToggle { get; set; } = false;

    [ObservableProperty]
    public partial bool LedSpotBrightnessHistogramVisibleToggle { get; set; } = false;


    // ── Batch-tab state ───────────────────────────────────────────────────────

    [ObservableProperty]
    public partial ObservableCollection<TableBatchLink> VisibleBatches { get; set; } = new();

    [ObservableProperty]
    public partial ObservableCollection<TableBatchLink> OverflowBatches { get; set; } = new();

    /// <summary>
    /// Defaults to five batch tabs shown in the panel.
    /// </summary>
    [ObservableProperty]
    public partial int MaxVisibleBatchTabs { get; set; } = 5;

    [ObservableProperty]
    public partial double BatchLinksPanelAvailableWidth { get; set; }

    [ObservableProperty]
    public partial bool BatchesLocked { get; set; } = true;

    /// <summary>
    /// Any change to this flag makes ConfirmBatchNameCommand re-evaluate whether it can execute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmBatchNameCommand))]
    public partial bool IsBatchNameDialogOpen { get; set; }

    /// <summary>
    /// Editing the name input also makes ConfirmBatchNameCommand re-evaluate whether it can
    /// execute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmBatchNameCommand))]
    public partial string? BatchNameInput { get; set; }

    private bool _isEditingBatch;
    private string? _batchNameToEdit;
}
