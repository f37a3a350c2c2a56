/*
 * Backs the Aesthetix device screen. It ties the current Aesthetix device, the licence and
 * calibration services and the shared navigation service to the module tabs and to three overlay
 * managers: licence, calibration and 2D control. The constructor subscribes to device and
 * calibration events, opens the first visible module and registers for messenger traffic, and
 * Dispose undoes the device, calibration and quick-select subscriptions. Each module switch goes
 * through NavService, then raises CurrentModuleViewModel and refreshes the calibration icon. Tab
 * indices place the visual demo at 0 and the 2D control at 1, so module bar modules start at 2.
 */
using System.ComponentModel;
using System.Windows.Controls;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.AesthetixCalibrationManager;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules;
using AppearanceElementsApp.UI.User_Controls.Control2D;
using AppearanceElementsApp.UI.User_Controls.LicenceManager;
using AppearanceElementsApp.UI.User_Controls.Shared.ModuleBar;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Texture;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.EffectFinish;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.PolishingQuality;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.ScratchLinear;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.SurfaceBrilliance;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo;

namespace AppearanceElementsApp.UI.Views.AesthetixDeviceView
{
    public partial class AesthetixDeviceViewModel : ObservableObject, IRecipient<QuickSelectIntentMessage>, IDisposable
    {
        /// <summary>
        /// Services are resolved from the container during field initialization, before the
        /// constructor body runs, so the constructor can already use them.
        /// </summary>
        private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
        private readonly ICalibrationService _calibrationService = Ioc.Resolve<ICalibrationService>();
        private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();

        /// <summary>
        /// Read once when the view model is built; if the current device is null or not an
        /// AesthetixDevice this stays null, and the device-backed members fall back to
        /// Disconnected, not busy, and no subscriptions.
        /// </summary>
        private readonly AesthetixDevice? _currentDevice = DeviceService.Instance.CurrentDevice as AesthetixDevice;

        /// <summary>
        /// NavigationService is a shared singleton, so the current module seen here is the same one
        /// every other user of the instance sees.
        /// </summary>
        public NavigationService NavService => NavigationService.Instance;

        /// <summary>
        /// The entry order here sets the module bar order, and Receive adds 2 to a module's visible
        /// position in this bar to reach its tab index.
        /// </summary>
        public ModuleBarViewModel<AesthetixModuleNames> ModuleBar { get; } = new("Aesthetix",
            [
                (AesthetixModuleNames.SurfaceBrilliance, "LOC_Surface_Brilliance_Module_Name"),
                (AesthetixModuleNames.EffectFinish, "LOC_Effect_Finish_Module_Name"),
                (AesthetixModuleNames.Texture, "LOC_Texture_Module_Name"),
                (AesthetixModuleNames.CrossCutAdhesion, "LOC_Cross_Cut_Adhesion_Module_Name"),
                (AesthetixModuleNames.LinearScratch, "LOC_Linear_Scratch_Module_Name"),
                (AesthetixModuleNames.PolishingQuality, "LOC_Polishing_Quality_Module_Name"),
                (AesthetixModuleNames.BoringThickness, "LOC_ModuleName_Boring_Thickness")

            ]);

        /// <summary>
        ///     Hardware status is the status message sent by the device:
        ///     Connected
        ///     Idle
        ///     Busy
        ///     Error
        /// </summary>
        public StatusMessage HardwareStatus => _currentDevice?.HardwareStatus ?? StatusMessage.Disconnected;

        /// <summary>
        ///     Whether the device is busy. Raised again whenever the device's
        ///     busy state or hardware status changes.
        /// </summary>
        public bool DeviceBusy => _currentDevice?.DeviceBusy ?? false;

        /// <summary>
        ///     Whether the editor window for the active module is open.
        /// </summary>
        [ObservableProperty] private bool _moduleEditorOpen;

        #region Licence Manager and Calibration Manager Stuff

        #region Licence Manager

        /// <summary>
        /// Toggling this builds or drops the licence manager's view model through the change
        /// callback below.
        /// </summary>
        [ObservableProperty] private bool _isLicenceManagerVisible;

        /// <summary>
        /// A new LicenceManagerViewModel is built on every opening, so nothing carries over between
        /// openings, and closing releases it by setting null.
        /// </summary>
        partial void OnIsLicenceManagerVisibleChanged(bool value)
        {
            LicenceManagerViewModel = value ? new LicenceManagerViewModel() : null;
        }

        [ObservableProperty] private LicenceManagerViewModel? _licenceManagerViewModel;

        [RelayCommand]
        [LogCommand]
        private void ShowLicenceManager()
        {
            // The assignment runs OnIsLicenceManagerVisibleChanged, which creates the child view
            // model.
            IsLicenceManagerVisible = true;
        }

        [RelayCommand]
        [LogCommand]
        private void CloseLicenceManager()
        {
            IsLicenceManagerVisible = false;
            // After the manager closes, licences are checked again against the device; with no
            // Aesthetix device this step is skipped.
            if (_currentDevice != null) _licenceService.CheckLicences(_currentDevice);
        }

        #endregion

        #region Calibration Manager

        [ObservableProperty] private bool _isCalibrationManagerVisible;
        /// <summary>
        /// Null whenever the calibration manager is hidden, and cleared in Dispose.
        /// </summary>
        [ObservableProperty] private AesthetixCalibrationManagerViewModel? _aesthetixCalibrationManagerViewModel;

        partial void OnIsCalibrationManagerVisibleChanged(bool value)
        {
            // Same pattern as the licence manager: a fresh view model on each opening, null on
            // closing.
            AesthetixCalibrationManagerViewModel = value ? new AesthetixCalibrationManagerViewModel() : null;
        }


        [RelayCommand]
        [LogCommand]
        private void ShowCalibrationManager()
        {
            // Both checks show their own warning dialog, and connection is checked first, so the
            // busy warning appears only for a connected device.
            if (!IsInstrumentConnected()) return;
            if (IsInstrumentBusy()) return;

            // Buttons are disabled only while the visibility change runs, which builds the
            // calibration view model synchronously; afterwards they are set back to true whatever
            // their earlier value was.
            if (_currentDevice is not null)
                _currentDevice.IsButtonEnabled = false;
            IsCalibrationManagerVisible = true;
            if (_currentDevice is not null)
                _currentDevice.IsButtonEnabled = true;
        }
        
        [RelayCommand]
        [LogCommand]
        private void CloseCalibrationManager()
        {
            // Hiding runs the change callback, which drops the calibration view model.
            IsCalibrationManagerVisible = false;
        }

        #endregion

        #region Control2DManager

        /// <summary>
        /// Unlike the other two managers, the 2D view model is not rebuilt when this flag changes.
        /// </summary>
        [ObservableProperty] private bool _isControl2DManagerVisible;
        
        [ObservableProperty]
        private Control2DManagerViewModel _aesthetixControl2DManagerViewModel = new();

        /// <summary>
        /// OpenControl runs only when the manager becomes visible; hiding leaves the child view
        /// model untouched.
        /// </summary>
        partial void OnIsControl2DManagerVisibleChanged(bool value)
        {
            if (value && AesthetixControl2DManagerViewModel != null)
            {
                AesthetixControl2DManagerViewModel.OpenControl();
            }
        }

        [RelayCommand]
        [LogCommand]
        private void ShowControl2DManager()
        {
            // Unlike the calibration manager, this opens without any connection or busy check.
            if (_currentDevice is not null)
                _currentDevice.IsButtonEnabled = false;

            IsControl2DManagerVisible = true;
            if (_currentDevice is not null)
                _currentDevice.IsButtonEnabled = true;
        }
        

        [RelayCommand]
        [LogCommand]
        private void CloseControl2DManager()
        {
            // Also reached through RequestClose2DManagerMessage, which the constructor routes to
            // this command.
            IsControl2DManagerVisible = false;
        }



        /// <summary>
        /// Gets the currently selected module's ViewModel
        /// </summary>
        public AesthetixModuleBaseViewModel? CurrentModuleViewModel => NavService.CurrentModuleViewModel;

        [ObservableProperty] private bool _auxiliaryCameraFeedActive;
        
        public AesthetixDeviceViewModel()
        {
            // Without an Aesthetix device no device or calibration subscription is made, but
            // navigation and messenger registration still run.
            if (_currentDevice != null)
            {
                _currentDevice.PropertyChanged += AesthetixDevice_PropertyChanged;
                // A hardware status check is requested only for a device that is already
                // connected.
                if (_currentDevice.Connected)
                {
                    _currentDevice.CheckHardwareStatusCommand.Execute(null);
                }

                var licensedModules = _licenceService.GetLicensedModulesForAesthetixDevice(_currentDevice);
                // The handler is attached for any device, even one without a serial number;
                // Dispose detaches it the same way.
                _calibrationService.CalibrationsUpdated += _calibrationService_CalibrationsUpdated;
                if (_currentDevice.SerialNumber != null)
                {
                    // The calibration service receives the serial number together with the
                    // licensed module list fetched just above.
                    _calibrationService.SetCurrentDevice(_currentDevice.SerialNumber,
                        licensedModules);
                }
            }

            // The first visible module is opened before any quick-select message can arrive.
            NavigateToFirstVisibleModule();
            // The strong messenger holds this instance until Dispose unregisters it.
            StrongReferenceMessenger.Default.Register<QuickSelectIntentMessage>(this);

            // Subscribe to 2D manager close request
            WeakReferenceMessenger.Default.Register<RequestClose2DManagerMessage>(this, (r, m) =>
            {
                // This registration uses the weak messenger, which does not keep the view model
                // alive, and Dispose unregisters only the quick-select message.
                CloseControl2DManagerCommand.Execute(null);
            });
        }

        /// <summary>
        /// HardwareStatus and DeviceBusy here only read through to the device, so they must be
        /// re-raised when the device reports a change.
        /// </summary>
        private void AesthetixDevice_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Either device property raises both wrappers, since a status change can also change
            // the busy state shown.
            if (e.PropertyName == nameof(AesthetixDevice.HardwareStatus) ||
                e.PropertyName == nameof(AesthetixDevice.DeviceBusy))
            {
                OnPropertyChanged(nameof(DeviceBusy));
                OnPropertyChanged(nameof(HardwareStatus));
            }
        }

        private void _calibrationService_CalibrationsUpdated(object? sender, EventArgs e)
        {
            // Any calibration update recomputes the icon for the module currently held by the
            // result service.
            UpdateCalibrationIcon();
        }

        public void Dispose()
        {
            if (_currentDevice != null)
            {
                // Detaching the handler stops the device from keeping this view model alive
                // through its event.
                _currentDevice.PropertyChanged -= AesthetixDevice_PropertyChanged;
            }

            _calibrationService.CalibrationsUpdated -= _calibrationService_CalibrationsUpdated;
            // Setting null releases the calibration manager view model; the licence manager view
            // model is left as it is.
            AesthetixCalibrationManagerViewModel = null;
            AesthetixControl2DManagerViewModel?.Dispose();
            StrongReferenceMessenger.Default.Unregister<QuickSelectIntentMessage>(this);
        }

        /// <summary>
        /// The default of 2 is the first module bar tab in the layout used by GetIndexForModule,
        /// after visual demo (0) and 2D control (1).
        /// </summary>
        [ObservableProperty] private int _selectedModuleIndex = 2;

        /// <summary>
        /// Null while the hardware is disconnected or no module is cached, as set by
        /// UpdateCalibrationIcon.
        /// </summary>
        [ObservableProperty] private CalibrationStatus? _calibrationIcon;

 

        private void UpdateCalibrationIcon()
        {
            // Clearing first means an early return leaves no icon from the previous module.
            CalibrationIcon = null;
            // The pattern matches only a non-null device with IsHardwareConnected false; with no
            // device at all the method continues.
            if (_currentDevice is { IsHardwareConnected: false }) return;

            // Use the cached module from AesthetixResultService
            if (AesthetixResultService.Instance.CurrentModule is { } currentModule)
                CalibrationIcon = _calibrationService.GetCalibrationStatusByModule(currentModule);
            else
                _ = TamsResultService.Instance.CurrentModule;
        }

        /// <summary>
        /// Any module value not listed, including one outside these cases, falls back to Surface
        /// Brilliance.
        /// </summary>
        private void NavigateToFirstVisibleModule()
        {
            switch (ModuleBar.FirstVisibleModule)
            {
                case AesthetixModuleNames.SurfaceBrilliance:
                    NavService.NavigateToModule<SurfaceBrillianceModuleViewModel>();
                    break;
                case AesthetixModuleNames.EffectFinish:
                    NavService.NavigateToModule<EffectFinishModuleViewModel>();
                    break;
                case AesthetixModuleNames.Texture:
                    NavService.NavigateToModule<TextureModuleViewModel>();
                    break;
                case AesthetixModuleNames.CrossCutAdhesion:
                    NavService.NavigateToModule<CrossCutAdhesionModuleViewModel>();
                    break;
                case AesthetixModuleNames.LinearScratch:
                    NavService.NavigateToModule<ScratchLinearModuleViewModel>();
                    break;
                case AesthetixModuleNames.PolishingQuality:
                    NavService.NavigateToModule<PolishingQualityModuleViewModel>();
                    break;
                case AesthetixModuleNames.BoringThickness:
                    NavService.NavigateToModule<BoringThicknessModuleViewModel>();
                    break;
                default:
                    NavService.NavigateToModule<SurfaceBrillianceModuleViewModel>();
                    break;
            }
        }

        /// <summary>
        /// Navigates to CrossCutAdhesion module and refreshes child ViewModel binding
        /// This ensures the CrossCutAdhesionControl receives the new ViewModel
        /// </summary>
        public void ChangeToCrossCutAdhesionModule()
        {
            // CurrentModuleViewModel is a pass-through of NavService and raises no notification of
            // its own, so bindings see the new module only because of the next line.
            NavService.NavigateToModule<CrossCutAdhesionModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            // The icon is recomputed after navigation so it follows whatever module the result
            // service now holds.
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to SurfaceBrilliance module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToSurfaceBrillianceModule()
        {
            NavService.NavigateToModule<SurfaceBrillianceModuleViewModel>();
            // Same three steps as every ChangeTo method: navigate, notify the binding, refresh the
            // icon.
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to ScratchLinear module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToScratchLinearModule()
        {
            NavService.NavigateToModule<ScratchLinearModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to PolishingQuality module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToPolishingQualityModule()
        {
            NavService.NavigateToModule<PolishingQualityModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to EffectFinish module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToEffectFinishModule()
        {
            NavService.NavigateToModule<EffectFinishModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to Texture module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToTextureModule()
        {
            NavService.NavigateToModule<TextureModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to Boring Thickness module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToBoringThicknessModule()
        {
            NavService.NavigateToModule<BoringThicknessModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// Navigates to Visual Demo module and refreshes child ViewModel binding
        /// </summary>
        public void ChangeToVisualDemoModule()
        {
            // Visual Demo is not in the module bar, so this is the only shown way to reach it; its
            // tab index is 0.
            NavService.NavigateToModule<VisualDemoModuleViewModel>();
            OnPropertyChanged(nameof(CurrentModuleViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        ///     Checks if instrument is connected
        ///     If not, will print warning message box
        /// </summary>
        public bool IsInstrumentConnected()
        {
            // A null device fails this pattern, so having no Aesthetix device counts as not
            // connected and shows the same warning.
            if (_currentDevice is not { Connected: true })
            {
                RLog.Info("No connected Device.");
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_Please_Connect_Device", "Jalsavo Aesthetix",
                    MessageIcons.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Checks if instrument is busy
        ///     If so, will print warning message box
        /// </summary>
        public bool IsInstrumentBusy()
        {
            // A null device does not match, so having no device counts as not busy and no dialog
            // is shown.
            if (_currentDevice is { DeviceBusy: true })
            {
                RLog.Info("Device Busy.");
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_Device_Is_Busy", MessageIcons.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Maps a module ViewModel to its corresponding TabControl index
        /// </summary>
        public int GetIndexForModule(object moduleViewModel)
        {
            // The array order is the tab order; index 1 holds typeof(string), so a module view
            // model only lands there if it is a string.
            Type[] moduleTypes =
            [
                typeof(VisualDemoModuleViewModel),
                typeof(string), // Placeholder for 2D Control tab
                typeof(SurfaceBrillianceModuleViewModel),
                typeof(EffectFinishModuleViewModel),
                typeof(TextureModuleViewModel),
                typeof(CrossCutAdhesionModuleViewModel),
                typeof(ScratchLinearModuleViewModel),
                typeof(PolishingQualityModuleViewModel),
                typeof(BoringThicknessModuleViewModel)
            ];

            var moduleType = moduleViewModel.GetType();
            // IsAssignableFrom also matches subclasses, and the first matching entry wins; for
            // example a TextureModuleViewModel returns 4.
            for (var i = 0; i < moduleTypes.Length; i++)
                if (moduleTypes[i].IsAssignableFrom(moduleType))
                    return i;

            // A type that matches no entry falls back to tab 2, the same tab used for Surface
            // Brilliance.
            return 2; // Default to Surface Brilliance
        }

        #endregion

        #endregion

        /// <summary>
        /// Called for each QuickSelectIntentMessage while registered, which is from construction
        /// until Dispose. A module that is not visible gives a negative index and leaves the
        /// selection unchanged; the third visible module gives index 2 and selects tab 4.
        /// </summary>
        public void Receive(QuickSelectIntentMessage message)
        {
            // Ctrl+1…9 selects the tab of that module bar module; the tabs before the module bar's are the visual demo and the 2D table
            if (ModuleBar.IndexOfVisible(message.Value) is var index and >= 0) SelectedModuleIndex = 2 + index;
        }
    }
}
