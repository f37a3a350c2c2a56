/*
 * Coordinates the TAMS device screen: it passes the current device's status and busy flag to the
 * view, picks which measurement module is shown, and opens or closes the licence, calibration and
 * algorithm manager panels. The device adaptor is captured once at construction, and its
 * PropertyChanged events are relayed as changes to this view model's own computed properties.
 * Quick-select messages and module switches both work through tab indices, where the module bar's
 * entries start at index 2. The constructor registers with the strong-reference messenger and
 * subscribes to the device, so Dispose must be called to undo both.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.LicenceManager;
using AppearanceElementsApp.UI.User_Controls.Shared.ModuleBar;
using AppearanceElementsApp.UI.User_Controls.Tams.TamsCalibrationManager;
using AppearanceElementsApp.UI.User_Controls.Tams.AlgorithmManager;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.HighGloss;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.LowGloss;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.VisualDemo;

namespace AppearanceElementsApp.UI.Views.TamsDeviceView
{
    // The view model for the tams device view, covers all the algos and modes of tams
    public partial class TamsDeviceViewModel : ObservableObject, IRecipient<QuickSelectIntentMessage>, IDisposable
    {
        public NavigationService NavService => NavigationService.Instance;
        /// <summary>
        /// Computed from the device with no backing field, so the view only sees new values when
        /// TamsDevicePropertyChanged raises this property's change notification; a missing device
        /// reads as Disconnected.
        /// </summary>
        public StatusMessage HardwareStatus => _currentDevice?.HardwareStatus ?? StatusMessage.Disconnected;
        public bool DeviceBusy => _currentDevice?.DeviceBusy ?? false;
        /// <summary>
        /// Reads straight through to the navigation service, so each ChangeTo method has to raise
        /// the change for this property by hand after navigating.
        /// </summary>
        public TamsModuleBaseViewModel CurrentAlgoViewModel => NavService.CurrentAlgoViewModel;
        public TamsResultService ResultsService { get; } = TamsResultService.Instance;
        private readonly ITamsModuleService _tamsModuleService = Ioc.Resolve<ITamsModuleService>();
        private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();
        private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
        /// <summary>
        /// Taken once at construction; it is null when there is no current device or it is not a
        /// TamsDeviceAdaptor, and every member here treats null as not connected and not busy.
        /// </summary>
        private readonly TamsDeviceAdaptor? _currentDevice = DeviceService.Instance.CurrentDevice as TamsDeviceAdaptor;
        /// <summary>
        /// Each visible entry's position in this bar maps to tab index 2 plus that position, as
        /// Receive does.
        /// </summary>
        public ModuleBarViewModel<TamsModuleNames> ModuleBar { get; } = new("Tams",
            new (TamsModuleNames, string)[] {
                (TamsModuleNames.HighGloss, $"{Localise.LOC_High_Gloss_Module_Name}"),
                (TamsModuleNames.LowGloss, $"{Localise.LOC_Low_Gloss_Module_Name}"),
            });

        [ObservableProperty]
        public partial UserConfiguredTamsModule? CurrentUserConfiguredAlgorithm { get; set; }

        [ObservableProperty]
        public partial bool ModuleEditorOpen { get; set; }

        [ObservableProperty]
        public partial bool IsLicenceManagerVisible { get; set; }

        [ObservableProperty]
        public partial bool IsCalibrationManagerVisible { get; set; }

        [ObservableProperty]
        public partial bool IsAlgorithmManagerVisible { get; set; }

        [ObservableProperty]
        public partial TamsCalibrationManagerViewModel? TamsCalibrationManagerViewModel { get; set; }

        [ObservableProperty]
        public partial AlgorithmManagerViewModel? AlgorithmManagerViewModel { get; set; }

        [ObservableProperty]
        public partial bool IsLicenceManagerShown { get; set; }

        [ObservableProperty]
        public partial LicenceManagerViewModel? LicenceManagerViewModel { get; set; }

        /// <summary>
        /// Starts on tab 2, which GetIndexForModule gives for the high gloss module.
        /// </summary>
        [ObservableProperty]
        private int _selectedModuleIndex = 2;

        /// <summary>
        /// Current calibration status icon to display next to device name.
        /// </summary>
        [ObservableProperty]
        public partial CalibrationStatus? CalibrationIcon { get; set; }
        
        public TamsDeviceViewModel()
        {
            // Without a device there is nothing to subscribe to and no licences are checked.
            if (_currentDevice != null)
            { _currentDevice.PropertyChanged += TamsDevicePropertyChanged;
              _licenceService.CheckLicences(_currentDevice);
            }
            // The strong messenger keeps this instance reachable until Dispose unregisters it.
            StrongReferenceMessenger.Default.Register<QuickSelectIntentMessage>(this);
            // Opens on low gloss only when the module bar shows it first; otherwise, high gloss is
            // shown by default.
            if (ModuleBar.FirstVisibleModule == TamsModuleNames.LowGloss)
            {
                NavigationService.Instance.NavigateToAlgo<LowGlossModuleViewModel>();
                return;
            }
            NavigationService.Instance.NavigateToAlgo<HighGlossModuleViewModel>();
        }

        private void TamsCommunications_AlgorithmUpdated(object sender, string e)
        {
            switch (e)
            {
                case "HighGloss":
                    SelectedModuleIndex = 2;
                    break;
                case "LowGloss":
                    SelectedModuleIndex = 3;
                    break;
            }
        }

        private void TamsDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Either device property changing raises both, because both wrappers read the same
                // adaptor and the handler does not tell which one moved.
                case nameof(TamsDeviceAdaptor.HardwareStatus):
                case nameof(TamsDeviceAdaptor.DeviceBusy):
                    OnPropertyChanged(nameof(DeviceBusy));
                    OnPropertyChanged(nameof(HardwareStatus));
                    break;
            }
        }


        public void Dispose()
        {
            if (_currentDevice != null)
            {
                _currentDevice.PropertyChanged -= TamsDevicePropertyChanged;
            }

            // Dropping the calibration panel's view model raises its change so a bound view lets
            // go of it.
            TamsCalibrationManagerViewModel = null;
            StrongReferenceMessenger.Default.Unregister<QuickSelectIntentMessage>(this);
        }
        private async Task LoadAndSetBandConfigAsync(TamsDeviceAdaptor tamsDevice)
        {
            if (string.IsNullOrEmpty(tamsDevice.SerialNumber)) return; // nothing else to do. Doesn't have a serial

            var algoService = Ioc.Resolve<IAlgorithmService>();
            var algos = (await algoService.GetAlgorithmsAsync(tamsDevice.SerialNumber)).Where(a => a.IsSelected)
                .ToList();
            if (algos.Count > 0) // has saved in db
            {
                tamsDevice.SetBandConfig(algos); // updates the  visible algos on the device.
                return;
            }


        }
        private void UpdateCalibrationIcon()
        {
            CalibrationIcon = null;

            if (_currentDevice?.Connected != true)
            {
                return;
            }
        }

        partial void OnIsCalibrationManagerVisibleChanged(bool value)
        {
            // Each time the panel opens it gets a fresh view model, and closing drops it, so no
            // calibration state carries over between openings.
            TamsCalibrationManagerViewModel = value ? new TamsCalibrationManagerViewModel() : null;
        }

        partial void OnIsAlgorithmManagerVisibleChanged(bool value)
        {
            if (value)
            {
                // Wiring the panel's CloseCommand to the generated CloseAlgorithmManagerCommand
                // means closing from inside sets IsAlgorithmManagerVisible to false, which in turn
                // clears this view model.
                AlgorithmManagerViewModel = new AlgorithmManagerViewModel { CloseCommand = CloseAlgorithmManagerCommand };
                return;
            }
            AlgorithmManagerViewModel = null;
        }

        partial void OnIsLicenceManagerShownChanged(bool value)
        {
            LicenceManagerViewModel = value ? new LicenceManagerViewModel() : null;
        }

        [RelayCommand]
        [LogCommand]
        private void ShowLicenceManager()
        {
            IsLicenceManagerShown = true;
        }

        [RelayCommand]
        [LogCommand]
        private void CloseLicenceManager()
        {
            IsLicenceManagerShown = false;
        }
        
        [RelayCommand]
        [LogCommand]
        private void ShowCalibrationManager()
        {
            // The connection check runs before the busy check, so with no device the user sees
            // only the connect warning; each failed check shows its own dialog and the panel stays
            // closed.
            if (!IsInstrumentConnected())
            {
                return;
            }
            if (IsInstrumentBusy())
                {
                    return;
                }
                IsCalibrationManagerVisible = true;
        }

        [RelayCommand]
        [LogCommand]
        private void CloseCalibrationManager()
        {
            IsCalibrationManagerVisible = false;
        }

        [RelayCommand]
        [LogCommand]
        private void ShowAlgorithmManager()
        {
            IsAlgorithmManagerVisible = true;
        }

        [RelayCommand]
        [LogCommand]
        private void CloseAlgorithmManager()
        {
            IsAlgorithmManagerVisible = false;
        }
        
        public void Receive(QuickSelectIntentMessage message)
        {
            // Ctrl+1…9 selects the tab of that module bar module; the tabs before the module bar's are the visual demo and a free one
            if (ModuleBar.IndexOfVisible(message.Value) is var index and >= 0) SelectedModuleIndex = 2 + index;
        }

        public void ChangeToVisualDemoModule()
        {
            // Navigation happens first, so the change notification raised next already carries the
            // new module view model.
            NavService.NavigateToAlgo<VisualDemoModuleViewModel>();
            OnPropertyChanged(nameof(CurrentAlgoViewModel));
            UpdateCalibrationIcon();
        }

        public void ChangeToHighGlossModule()
        {
            // Same order as the other module switches: navigate, notify CurrentAlgoViewModel, then
            // refresh the calibration icon.
            NavService.NavigateToAlgo<HighGlossModuleViewModel>();
            OnPropertyChanged(nameof(CurrentAlgoViewModel));
            UpdateCalibrationIcon();
        }


        public void ChangeToLowGlossModule()
        {
            NavService.NavigateToAlgo<LowGlossModuleViewModel>();
            OnPropertyChanged(nameof(CurrentAlgoViewModel));
            UpdateCalibrationIcon();
        }

        /// <summary>
        /// returns true if there is a device connected
        /// </summary>
        /// <returns></returns>
        public bool IsInstrumentConnected()
        {
            // With no device, Connected lifts to null, the negation stays null and ?? turns it
            // into true, so a missing device is reported the same way as a disconnected one.
            if (!_currentDevice?.Connected ?? true)
            {
                RLog.Info("No connected Device.");
                // Shows a modal warning as a side effect, so callers should not call this just to
                // poll the state.
                _dialogService.ShowMessageBox(Localise.LOC_Warning, Localise.LOC_Please_Connect_Device, "Fabrikam TAMS",
                    MessageIcons.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ask if the device is busy, returns true if busy
        /// </summary>
        /// <returns></returns>
        public bool IsInstrumentBusy()
        {
            // A missing device counts as not busy; like the connection check, a busy device shows
            // a warning dialog before the method returns true.
            if (_currentDevice?.DeviceBusy ?? false)
            {
                RLog.Info("Device Busy.");
                _dialogService.ShowMessageBox(Localise.LOC_Warning, Localise.LOC_Device_Is_Busy, MessageIcons.Warning);
                return true;
            }
            return false;
        }

        public static int GetIndexForModule(object moduleViewModel)
        {
            // Array positions match tab indices: 0 is the visual demo, 1 has no module view model,
            // 2 is high gloss and 3 is low gloss.
            Type[] moduleTypes = [typeof(VisualDemoModuleViewModel), typeof(string), typeof(HighGlossModuleViewModel), typeof(LowGlossModuleViewModel)];

            var t = moduleViewModel.GetType();
            for (var i = 0; i < moduleTypes.Length; i++)
            {
                // IsAssignableFrom also accepts subclasses, and the first match in array order
                // wins; for example, a LowGlossModuleViewModel returns 3.
                if (moduleTypes[i].IsAssignableFrom(t))
                {
                    return i;
                }
            }
            // Any type not in the array falls back to the high gloss tab.
            return 2;
        }

    }
}
