/*
 * Backs a data-collection page. It re-raises change notifications from the NavigationService and
 * DeviceService singletons as its own CurrentSubViewModel and CurrentDevice, and it manages a
 * device-manager overlay. Setting IsDeviceBrowserVisible to true creates a fresh
 * DeviceManagerControlViewModel and listens for its close request. Setting it to false clears the
 * overlay, and replacing the overlay unsubscribes from the old one and disposes it. Dispose
 * detaches from the singletons and clears the overlay, which also disposes any open device
 * manager.
 */
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.User_Controls.DeviceManager;
using AppearanceElementsApp.UI.Views.HomePage;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using AppearanceElementsApp.Business.Services.App;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using AppearanceElementsApp.Base.Aspects;
using DialogResult = System.Windows.Forms.DialogResult;

namespace AppearanceElementsApp.UI.Views.DataCollectionPage
{
    public partial class DataCollectionPageViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance: only the first overlay created while the app
        /// runs receives true, even when the page is created again.
        /// </summary>
        private static bool _refreshOnFirstOpen = true;

        private void DeviceManagerCloseRequested(object? sender, EventArgs e)
        {
            IsDeviceBrowserVisible = false;
        }

        /// <summary>
        /// Has no backing field, so bindings learn of changes only through the notification relayed
        /// in DeviceService_PropertyChanged.
        /// </summary>
        public DeviceBase? CurrentDevice => DeviceService.Instance.CurrentDevice;

        public ObservableObject? CurrentSubViewModel => NavigationService.Instance.CurrentSubViewModel;

        public DataCollectionPageViewModel()
        {
            NavigationService.Instance.PropertyChanged += NavService_PropertyChanged;
            DeviceService.Instance.PropertyChanged += DeviceService_PropertyChanged;
            // Goes through the generated setter, so OnIsDeviceBrowserVisibleChanged runs here and
            // creates the overlay during construction.
            IsDeviceBrowserVisible = true; // Open device manager on startup
        }

        private void DeviceService_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceService.CurrentDevice))
            {
                OnPropertyChanged(nameof(CurrentDevice));
            }
        }


        private void NavService_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationService.CurrentSubViewModel))
            {
                OnPropertyChanged(nameof(CurrentSubViewModel));
            }
        }

        public void Dispose()
        {
            // The singletons hold this instance through these handlers, so it stays reachable
            // until Dispose removes them.
            NavigationService.Instance.PropertyChanged -= NavService_PropertyChanged;
            DeviceService.Instance.PropertyChanged -= DeviceService_PropertyChanged;
            // Clearing triggers OnCurrentOverlayViewModelChanged, which unsubscribes from and
            // disposes an open device manager.
            CurrentOverlayViewModel = null;
        }

        #region comamnds
        [RelayCommand][LogCommand]
        private void OpenDeviceBrowser()
        {
            // Every reopen builds a new device manager view model instead of reusing the one that
            // was closed.
            IsDeviceBrowserVisible = !IsDeviceBrowserVisible;
        }

        [RelayCommand][LogCommand]
        private void CloseDeviceBrowser()
        {
            IsDeviceBrowserVisible = false;
            CurrentOverlayViewModel = null;
        }

        [RelayCommand][LogCommand]
        private void NavigateToStartPage() => NavigationService.Instance.NavigateToMain<HomePageViewModel>();

        #endregion

        #region Properties
        [ObservableProperty]
        private bool _isDeviceBrowserVisible;

        [ObservableProperty]
        private ObservableObject? _currentOverlayViewModel;

        /// <summary>
        /// React to overlay visibility toggle: create or destroy the device manager ViewModel.
        /// </summary>
        partial void OnIsDeviceBrowserVisibleChanged(bool value)
        {
            if (value)
            {
                // A new instance is created on each open; the previous one was already disposed
                // when the property was cleared.
                CurrentOverlayViewModel = new DeviceManagerControlViewModel(_refreshOnFirstOpen);
                if (CurrentOverlayViewModel is DeviceManagerControlViewModel deviceManager)
                {
                    deviceManager.CloseRequested += DeviceManagerCloseRequested;
                }
            }
            else
            {
                CurrentOverlayViewModel = null;
            }

            // The flag is cleared on the first visibility change in either direction, which
            // normally happens in the constructor.
            if (_refreshOnFirstOpen)
            {
                _refreshOnFirstOpen = false;
            }
        }

        /// <summary>
        /// Auto-generated partial change handler for CurrentOverlayViewModel.
        /// When the overlay view model changes, unsubscribe from the previous one if needed.
        /// </summary>
        partial void OnCurrentOverlayViewModelChanged(
            ObservableObject? oldValue,
            ObservableObject? newValue)
        {
            if (oldValue is DeviceManagerControlViewModel oldDeviceManager)
            {
                oldDeviceManager.CloseRequested -= DeviceManagerCloseRequested;
                // Disposed here, so an overlay view model must not be used after it has been
                // replaced.
                oldDeviceManager.Dispose();
            }
        }
        #endregion
    }
}
