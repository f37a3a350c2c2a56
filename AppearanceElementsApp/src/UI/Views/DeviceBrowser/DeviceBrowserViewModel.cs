/*
 * Lets the user pick a favourite device, makes it the current device on the shared DeviceService,
 * and opens the views for its type. Activation registers with the messenger and deactivation
 * unregisters.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Views.AesthetixDeviceView;
using AppearanceElementsApp.UI.Views.HomeMenu;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Services.Ioc;
using System;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Views.DataCollectionPage;

namespace AppearanceElementsApp.UI.Views.DeviceBrowser
{
    public partial class DeviceBrowserViewModel : ObservableRecipient
    {
        /// <summary>
        /// This static accessor returns the same singleton that the methods below reach through
        /// DeviceService.Instance.
        /// </summary>
        public static DeviceService DeviceService => DeviceService.Instance;

        [ObservableProperty]
        private DeviceBase _selectedDevice;

        [RelayCommand]
        [LogCommand]
        private void NavigateHomeView()
        {
            NavigationService.Instance.NavigateToMain<HomeMenuViewModel>();
        }

        [RelayCommand]
        [LogCommand]
        private async Task RefreshDeviceList()
        {
            await DeviceService.Instance.RefreshFavouriteDeviceList();
            // An empty list leaves SelectedDevice null, and ConnectCurrentDevice then does
            // nothing.
            SelectedDevice = DeviceService.Instance.FavouriteDeviceList.LastOrDefault();
        }

        [RelayCommand]
        [LogCommand]
        private void ConnectCurrentDevice()
        {
            if (SelectedDevice != null)
            {
                // For non-Aesthetix devices this assignment happens but no navigation follows.
                DeviceService.Instance.CurrentDevice = SelectedDevice;
                NavigateBasedOnDeviceVariant(SelectedDevice);
            }
        }

        protected override void OnActivated()
        {
            // The messenger holds strong references, so OnDeactivated must unregister this
            // instance to release it.
            IMessengerExtensions.RegisterAll(StrongReferenceMessenger.Default, this);

            if (DeviceService.Instance.CurrentDevice == null)
            {
                // The task is discarded, so activation finishes first and SelectedDevice is set
                // only when the refresh completes.
                _ = RefreshDeviceList();
            }
            else
            {
                // With a device already connected, no reload happens and the first favourite is
                // chosen instead of the last.
                SelectedDevice = DeviceService.Instance.FavouriteDeviceList.FirstOrDefault();
            }
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            StrongReferenceMessenger.Default.UnregisterAll(this);
            base.OnDeactivated();
        }

        [Log]
        private void NavigateBasedOnDeviceVariant(DeviceBase device)
        {
            if (device != null)
            {
                // Aesthetix is the only case; other types get no licence check or navigation.
                switch (device.Type)
                {
                    case DeviceType.Aesthetix:
                        Ioc.Resolve<ILicenceService>().CheckLicences(device);
                        DeviceService.Instance.CurrentDevice = device;
                        // The main area switches first, then the device view opens for the same
                        // device.
                        NavigationService.Instance.NavigateToMain<DataCollectionPageViewModel>();
                        NavigationService.Instance.NavigateToDeviceView(device);
                        break;
                }
            }
        }
    }
}
