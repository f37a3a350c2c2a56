using System;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;
using AppearanceElementsApp.UI.User_Controls.LicenceManager;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AppearanceElementsApp.UI.Views.IdDeviceView;

/// <summary>
/// The view model for the <see cref="IdDeviceView"/>. It swaps the device's <c>*ModuleViewModel</c>
/// into the page as the selected module changes.
/// </summary>
public partial class IdDeviceViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Gets or sets if the Licence Manager view is shown.
    /// </summary>
    [ObservableProperty]
    private bool _isLicenceManagerShown;

    /// <summary>
    /// Gets or sets the view model for the module currently shown.
    /// </summary>
    [ObservableProperty]
    private ObservableObject? _currentModuleViewModel;

    /// <summary>
    /// Gets or sets the index of the module currently shown.
    /// </summary>
    [ObservableProperty]
    private int _selectedModuleIndex;

    /// <summary>
    /// Gets or sets the <see cref="LicenceManagerViewModel"/> when the view should be shown.
    /// </summary>
    [ObservableProperty]
    private LicenceManagerViewModel? _licenceManagerViewModel;

    /// <summary>
    /// Read once when the view model is created. It is null when the current device is not an
    /// IdDeviceAdaptor, and a later device change is not picked up.
    /// </summary>
    private readonly IdDeviceAdaptor? _device = DeviceService.Instance.CurrentDevice as IdDeviceAdaptor;

    /// <summary>
    /// Initializes a new instance of the <see cref="IdDeviceViewModel"/> class.
    /// </summary>
    public IdDeviceViewModel()
    {
        // Field initialisers have already set _device. The default index 0 raises no change, so
        // the first module must be loaded here.
        NavigateToModule(SelectedModuleIndex);
    }

    /// <summary>
    /// Shows the Licence Manager over this page.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void ShowLicenceManager()
    {
        IsLicenceManagerShown = true;
    }

    /// <summary>
    /// Closes the Licence Manager.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void CloseLicenceManager()
    {
        IsLicenceManagerShown = false;
    }

    /// <summary>
    /// Creates a view model for the module at <paramref name="index"/> and swaps it in.
    /// </summary>
    private void NavigateToModule(int index)
    {
        // With no ID device, nothing can be shown, so any existing module is released.
        if (_device is null)
        {
            (CurrentModuleViewModel as IDisposable)?.Dispose();
            CurrentModuleViewModel = null;
            return;
        }

        // Only index 0 maps to a module. Any other index yields null.
        ObservableObject? viewModel = index switch
        {
            0 => new IdStandardMeasurementModuleViewModel(_device),
            _ => null,
        };
        // An unmapped index keeps the current module. The old one is disposed only once a
        // replacement exists.
        if (viewModel is null)
        {
            return;
        }

        (CurrentModuleViewModel as IDisposable)?.Dispose();
        CurrentModuleViewModel = viewModel;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        (CurrentModuleViewModel as IDisposable)?.Dispose();
        // Clearing after disposing means a second Dispose call finds null and disposes nothing
        // twice.
        CurrentModuleViewModel = null;
    }

    /// <inheritdoc/>
    partial void OnIsLicenceManagerShownChanged(bool value)
    {
        // Each opening gets a fresh LicenceManagerViewModel, and closing drops it.
        LicenceManagerViewModel = value ? new LicenceManagerViewModel() : null;
    }

    /// <inheritdoc/>
    partial void OnSelectedModuleIndexChanged(int value)
    {
        NavigateToModule(value);
    }
}
