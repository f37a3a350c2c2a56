/*
 * View model for the home menu that checks for a newer version in the background and drives an
 * update banner and download. On activation, CheckForUpdates stores the version info and shows the
 * banner text, but only when an update exists and the machine is not a dev machine. RunUpdate uses
 * that stored info to download the installer. Progress comes back through a static callback that
 * writes to the most recently created instance. RunUpdate then asks the user before running the
 * installer. The navigation commands hand off to the shared NavigationService.
 */
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using Jalsavo.SeltaVex.Services.Dialog;
using AppearanceElementsApp.UI.Views.DeviceBrowser;
using AppearanceElementsApp.UI.Views.LicenceManager;
using AppearanceElementsApp.UI.Views.OptimapReader;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.Views.HomeMenu
{
    public partial class HomeMenuViewModel : ObservableRecipient
    {
        [ObservableProperty]
        private string _updateText;

        [ObservableProperty] 
        private bool _updateAvailable;
        
        [ObservableProperty] 
        private double _updateProgress;

        [ObservableProperty]
        private bool _updateIndeterminate;

        [ObservableProperty]
        private bool _updating;

        /// <summary>
        /// Set only by CheckForUpdates when an update is available. Until then it is null, so
        /// RunUpdate returns at once and OpenChangelog receives a null version.
        /// </summary>
        private AppVersionInfo _versionInfo;

        /// <summary>
        /// Holds the latest constructed instance. The static UpdateProgressAction reaches a view
        /// model only through this field, so a newer instance takes over progress display.
        /// </summary>
        private static HomeMenuViewModel _instance;
        
        public HomeMenuViewModel()
        {
            _instance = this;
            // A download already in progress has no known progress value yet, so the busy state
            // starts as indeterminate.
            if (Ioc.Resolve<IUpdateService>().DownloadActive)
            {
                UpdateIndeterminate = true;
                Updating = true;
            }
        }

        /// <summary>
        /// Progress arrives as a fraction, so 0.45 becomes 45 on the 0–100 scale. Any negative
        /// value switches to indeterminate mode and leaves the last progress value unchanged.
        /// </summary>
        private static void UpdateProgressAction(double progress)
        {
            if (progress < 0)
            {
                _instance.UpdateIndeterminate = true;
                return;
            }
            _instance.UpdateIndeterminate = false;
            _instance.UpdateProgress = progress*100;
        }

        [RelayCommand]
        [LogCommand]
        private async Task RunUpdate()
        {
            if (_versionInfo?.RemoteVersion == null) return;
            var updateService = Ioc.Resolve<IUpdateService>();
            Updating = true;
            // A null or empty file name means no installer was obtained, so nothing is run and
            // Updating is cleared below.
            var installerFile = await updateService.DownloadUpdate(_versionInfo, UpdateProgressAction);
            if (!string.IsNullOrEmpty(installerFile))
            {
                var dialogSvc = Ioc.Resolve<IDialogService>();
                // Declining ends the updating state without running the installer.
                if (!dialogSvc.ShowYesNoMessageBox("LOC_Run_Installer",
                        "LOC_Ask_Run_Installer"))
                {
                    Updating = false;
                    return;
                }

                updateService.RunInstaller(installerFile);
            }

            Updating = false;
        }
        [RelayCommand]
        [LogCommand]
        private void NavigateToDeviceBrowser()
        {
            NavigationService.Instance.NavigateToMain<DeviceBrowserViewModel>();
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToOptimapReaderView()
        {
            NavigationService.Instance.NavigateToMain<OptimapReaderViewModel>();
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToLicenceManagerView()
        {
            NavigationService.Instance.NavigateToMain<LicenceManagerViewModel>();
        }

        [RelayCommand]
        [LogCommand]
        private void OpenChangelog()
        {
            AppService.Instance.OpenChangelog(_versionInfo?.RemoteVersion?.Version);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            
            // Started without awaiting, so activation is not held up by the version lookup.
            AsyncHelper.RunAndForget(CheckForUpdates());
        }

        private async Task CheckForUpdates()
        {
            try
            {
                var info = await AppService.Instance.GetVersionInformation(false);
                if (info != null && info.UpdateStatus == UpdateStatus.UpdateAvailable)
                {
                    // Dev machines never see the banner, and _versionInfo stays null there.
                    if (!info.IsDevMachine)
                    {
                        _versionInfo = info;
                        UpdateAvailable = true;
                        // Fills the localized banner template with the remote version number.
                        UpdateText = string.Format((string)Application.Current.Resources["LOC_Update_Available_Banner"], info.RemoteVersion?.Version);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
