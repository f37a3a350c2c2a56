/*
 * Holds bindable view-model state for a table: per-LED flags that show or hide histograms of area,
 * visibility, hue and brightness, plus the width, tab limit and collections used to split batch
 * links into visible tabs and an overflow group. Each field marked ObservableProperty gets a
 * generated public property, named without the underscore and with a capital first letter, whose
 * setter raises change notifications only when the new value differs from the old one.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;

using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// Area histogram toggles; bool fields default to false, so these histograms start hidden until
    /// a setter runs.
    /// </summary>
    [ObservableProperty]
    private bool _led2AreaHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led3AreaHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led4AreaHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led5AreaHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led6AreaHistogramVisibleToggle;
    [ObservableProperty]
    private bool _ledSpotAreaHistogramVisibleToggle;
    
    /// <summary>
    /// Visibility histogram toggles, one flag per LED plus one for the spot.
    /// </summary>
    [ObservableProperty]
    private bool _led1VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led2VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led3VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led4VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led5VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led6VisibilityHistogramVisibleToggle;
    [ObservableProperty]
    private bool _ledSpotVisibilityHistogramVisibleToggle;
    
    /// <summary>
    /// Hue histogram toggles, following the same per-LED and spot pattern.
    /// </summary>
    [ObservableProperty]
    private bool _led1HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led2HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led3HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led4HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led5HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led6HueHistogramVisibleToggle;
    [ObservableProperty]
    private bool _ledSpotHueHistogramVisibleToggle;
    
    /// <summary>
    /// Brightness histogram toggles, following the same pattern.
    /// </summary>
    [ObservableProperty]
    private bool _led1BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led2BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led3BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led4BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led5BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _led6BrightnessHistogramVisibleToggle;
    [ObservableProperty]
    private bool _ledSpotBrightnessHistogramVisibleToggle;
    
    
    [ObservableProperty]
    private double _batchLinksPanelAvailableWidth;
    
    /// <summary>
    /// Assigning a new collection raises a property notification; adding or removing items is
    /// reported only through the collection's own CollectionChanged event.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<TableBatchLink> _visibleBatches;
    [ObservableProperty]
    private ObservableCollection<TableBatchLink> _overflowBatches;

    /// <summary>
    /// Stays at zero until it is set.
    /// </summary>
    [ObservableProperty]
    private int _maxVisibleBatchTabs;
}
