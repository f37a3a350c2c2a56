/*
 * View model for an algorithm dialog that loads the current TAMS device's band algorithms from the
 * algorithm service and splits them into custom bands (named "Band 1" or "Band 2") and available
 * bands. It watches each band's property changes; whenever an IsSelected flag changes or
 * AvailableBands is replaced, UpdateCurrentBands rebuilds SelectedBands and starts a results
 * refresh without awaiting it. The select-all toggles write one flag onto every available band and
 * then replace the collection. Saving sends the selected bands to the device, stores both
 * collections through the service and then runs CloseCommand. Dispose detaches the per-band
 * handlers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace AppearanceElementsApp.UI.User_Controls.Tams.AlgorithmManager;

/// <inheritdoc />
public partial class AlgorithmManagerViewModel : ObservableRecipient, IDisposable
{
    private readonly IAlgorithmService _algorithmService;
    [ObservableProperty] private TamsResultService _resultsService;
    [ObservableProperty] private bool _isSelectBands;
    [ObservableProperty] private bool _isSelectSa;
    [ObservableProperty] private bool _isSelectRaX;
    [ObservableProperty] private bool _isSelectRaY;
    [ObservableProperty] private bool _isSelectRSM;
    [ObservableProperty] private bool _editBandDisabled;
    [ObservableProperty] private ObservableCollection<BandProperties> _availableBands;
    [ObservableProperty] private ObservableCollection<BandProperties> _customBands;
    [ObservableProperty] private BandProperties _currentBands;
    [ObservableProperty] private ObservableCollection<BandProperties> _selectedBands;
    [ObservableProperty] private List<string> _filterTypes;
    
    /// <summary>
    ///     Close command.
    /// </summary>
    public ICommand CloseCommand { get; set; }

    /// <inheritdoc />
    public AlgorithmManagerViewModel()
    {
        // Init services
        _algorithmService = Ioc.Resolve<IAlgorithmService>();
        // Assigns the backing field, so no change notification is raised during construction.
        _resultsService = TamsResultService.Instance;
        
        // Init collections
        _availableBands = [];
        _customBands = [];
        _selectedBands = [];
        _filterTypes = ["bpf", "lpf", "hpf"];
        
        // Init data
        LoadFromService();
        
        // Init UI
        EditBandDisabled = true;
    }
    
    /// <summary>
    /// Async void, so the constructor returns before loading finishes and the collections stay
    /// empty until the awaited call completes. If the current device is not a TamsDeviceAdaptor,
    /// nothing is loaded.
    /// </summary>
    private async void LoadFromService()
    {
        if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor tamsDevice)
        {
            var algorithms = await _algorithmService.GetAlgorithmsAsync(tamsDevice.SerialNumber);
            
            // SelectMany over a one-element or empty array acts as a filter that keeps only the
            // bands named "Band 1" or "Band 2".
            var customBands = algorithms.SelectMany(b =>
            {
                if (b.Band.Name is "Band 1" or "Band 2")
                {
                    return new[] { b };
                }
                return Array.Empty<BandProperties>();
            }).ToList();
                
            // CustomBands is set before AvailableBands. Setting AvailableBands runs
            // OnAvailableBandsChanged, and the selection it rebuilds then already includes the
            // custom bands.
            CustomBands = new ObservableCollection<BandProperties>(customBands);
                
            // Except uses BandProperties equality and yields distinct items, so a duplicate in the
            // fetched list appears only once here.
            var availableBands = algorithms.Except(customBands).ToList();
            AvailableBands = new ObservableCollection<BandProperties>(availableBands);
            
            tamsDevice.GetBandConfig();
            
            // Keeps the per-item subscriptions in step with later adds and removes. The cast
            // assumes every item implements INotifyPropertyChanged.
            CustomBands.CollectionChanged += (_, e) =>
            {                
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                        ((INotifyPropertyChanged)item).PropertyChanged -= BandPropertyChanged;
                }
                
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                        ((INotifyPropertyChanged)item).PropertyChanged += BandPropertyChanged;
                }
            };
            
            AvailableBands.CollectionChanged += (_, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                        ((INotifyPropertyChanged)item).PropertyChanged -= BandPropertyChanged;
                }

                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                        ((INotifyPropertyChanged)item).PropertyChanged += BandPropertyChanged;
                }
            };
            
            // Items already in the collections never passed through CollectionChanged, so they are
            // subscribed here directly.
            foreach (var band in AvailableBands)
                band.PropertyChanged += BandPropertyChanged;
            
            foreach (var band in CustomBands)
                band.PropertyChanged += BandPropertyChanged;
        }
    }

    [LogCommand]
    [RelayCommand]
    private async Task SaveCurrentBands()
    {
        // If the device is not a TAMS adaptor, nothing is saved and the dialog stays open.
        if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor tamsDevice)
        {
            //Save new bands to device
            if (SelectedBands != null)
            {
                tamsDevice.SetBandConfig(SelectedBands.ToList());
            }
            
            // Concat is lazy and is only enumerated when the ObservableCollection below copies it.
            var allAlgorithms = AvailableBands.Concat(CustomBands);
            
            await _algorithmService.UpdateAlgorithms(tamsDevice.SerialNumber, new ObservableCollection<BandProperties>(allAlgorithms));
            
            // Runs only after the service update has completed.
            CloseCommand?.Execute(null);
        }
    }

    /// <summary>
    /// unsubscribing from event
    /// </summary>
    public void Dispose()
    {
        // Detaches only from the items that are in the collections now. The CollectionChanged
        // lambdas stay attached.
        foreach (var band in AvailableBands)
            band.PropertyChanged -= BandPropertyChanged;

        foreach (var band in CustomBands)
            band.PropertyChanged -= BandPropertyChanged;
    }

    private void BandPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected changes rebuild the selection. Any other band property change is
        // ignored.
        if (e.PropertyName == nameof(BandProperties.IsSelected))
        {
            UpdateCurrentBands();
        }
    }

    /// <summary>
    ///  Collects the selected bands and refreshes the results
    /// </summary>
    public void UpdateCurrentBands()
    {
        var availableItems = AvailableBands
            .Where(b => b.IsSelected);

        var customItems = CustomBands
            .Where(b => b.IsSelected);

        var combined = availableItems.Concat(customItems);
        
        // Available items come first. For example, available A (selected) and B, plus custom C
        // (selected), give [A, C]. A new instance is created each time so bindings see a changed
        // SelectedBands.
        SelectedBands = new ObservableCollection<BandProperties>(combined);

        // Not awaited, so this method returns before the results reload.
        AsyncHelper.RunAndForget(ResultsService.RefreshDataCascade(_resultsService.CurrentModule, true, false, false));
    }

    /// <summary>
    /// Only AvailableBands is affected. Each band that raises an IsSelected change reaches
    /// BandPropertyChanged, so the selection is rebuilt and a refresh is started once per band.
    /// </summary>
    partial void OnIsSelectBandsChanged(bool oldValue, bool newValue)
    {
        foreach (var item in AvailableBands)
        {
            item.IsSelected = newValue;
        }
    }
    
    partial void OnIsSelectSaChanged(bool oldValue, bool newValue)
    {
        foreach (var item in AvailableBands)
        {
            // Items without a Band are skipped.
            if (item.Band is null)
            {
                continue;
            }
            
            item.Band.Sa = newValue;
        }

        // Replacing the collection with a copy holding the same items changes the property
        // reference. That raises a change for bindings and runs OnAvailableBandsChanged, so the
        // selection is rebuilt.
        AvailableBands = [..AvailableBands];
    }
    
    partial void OnIsSelectRaXChanged(bool oldValue, bool newValue)
    {
        foreach (var item in AvailableBands)
        {
            if (item.Band is null)
            {
                continue;
            }
            
            item.Band.RaX = newValue;
        }

        AvailableBands = [..AvailableBands];
    }
    
    partial void OnIsSelectRaYChanged(bool oldValue, bool newValue)
    {
        foreach (var item in AvailableBands)
        {
            if (item.Band is null)
            {
                continue;
            }
            
            item.Band.RaY = newValue;
        }

        AvailableBands = [..AvailableBands];
    }
    
    partial void OnIsSelectRSMChanged(bool oldValue, bool newValue)
    {
        foreach (var item in AvailableBands)
        {
            if (item.Band is null)
            {
                continue;
            }
            
            item.Band.RSM = newValue;
        }

        AvailableBands = [..AvailableBands];
    }

    /// <summary>
    /// Called by the generated setter once the value changes, including the copies made by the
    /// select-all handlers.
    /// </summary>
    partial void OnAvailableBandsChanged(ObservableCollection<BandProperties> value)
    {
        UpdateCurrentBands();
    }
}
