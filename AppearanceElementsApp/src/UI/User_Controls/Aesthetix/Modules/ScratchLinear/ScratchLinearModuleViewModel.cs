/*
 * View model for the linear scratch module. It switches between a table view and a live camera
 * preview, and it starts preview or recalculated measurements on a background thread. While
 * active, it listens for the device's hardware button and for preview-intent messages, and pushes
 * scratch parameters to the device before each measurement. OnActivated attaches these listeners
 * and OnDeactivated detaches them. OnDeactivated also turns off the preview, camera, LEDs and
 * overlays.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.UI.Resources.Shared;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome6;
using Jalsavo.SeltaVex.Helpers;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using Jalsavo.SeltaVex.Services.Ioc;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.ScratchLinear
{
    public partial class ScratchLinearModuleViewModel : AesthetixModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>
    {
        #region Properties
        [ObservableProperty] private bool _isScratchOverlayShown;


        public override bool IsLeftPanelVisible => true;
        public override bool IsRightPanelVisible => true;
        #endregion

        #region Constructors
        /// <summary>
        /// The base receives the current user's configuration for the module whose id is
        /// LinearScratch. The service that provides that module is resolved from the container.
        /// </summary>
        public ScratchLinearModuleViewModel() : base(UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser, Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.LinearScratch)))
        {
        }
        #endregion
        #region Methods
        #region Event Methods
        /// <summary>
        /// Runs only while subscribed, that is, between OnActivated and OnDeactivated. A press
        /// measures only when the license check for the module passes.
        /// </summary>
        private void AesthetixDevice_DeviceButtonPressedEvent(object sender, EventArgs e)
        {
            if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.LinearScratch)))
            {
                TakeMultipleMeasurements();
            }
        }
        #endregion

        #region Command Methods

        [RelayCommand]
        [LogCommand]
        private void TakePreviewMeasurement()
        {
            // Parameters are pushed first so the preview uses the scratch settings currently on
            // the device.
            SetMeasurementParameters();
            if (UserService.Instance.CurrentUser != null && AesthetixDevice != null)
            { 
                // The busy flag is set on the calling thread before the background work is queued.
                AesthetixDevice.DeviceBusy = true;
                AsyncHelper.RunInThread(() =>
                {
                    // The configured module is checked inside the background work. When it is
                    // null, the device stays marked busy and no measurement runs.
                    if (CurrentUserConfiguredModule != null)
                    {
                        Take_A_Preview_Measurement(AesthetixDevice, CurrentUserConfiguredModule);
                    }
                });
            }
        }

        [RelayCommand]
        [LogCommand]
        private void RecalculateMeasurement()
        {
            SetMeasurementParameters();
            if (AesthetixDevice != null)
            {
                AesthetixDevice.DeviceBusy = true;
                AsyncHelper.RunInThread(() =>
                {
                    // The recalculation must finish before LastAesthetixResult is read. Reading
                    // the result first would copy the previous result into the preview.
                    AesthetixDevice.RecalculateScratchResultCommand.Execute(null);
                    PreviewResult = AesthetixDevice.Communications.LastAesthetixResult;
                });
            }
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToMeasurementView()
        {
            // The guards run in order: license, connection, then busy. A failure at any step
            // leaves the preview hidden and the device untouched.
            if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.LinearScratch)))
            {
                return;
            }

            if (!IsInstrumentConnected())
            {
                return;
            }

            if (IsInstrumentBusy())
            {
                return;
            }

            IsPreviewVisible = true;

            if (AesthetixDevice != null)
            {
                // The device is configured with a fixed integration time, ring LEDs, the scratch
                // ROI and the FPS timer. The camera and live view are switched on last.
                AesthetixDevice.AspecIntegrationTime = 50000;
                AesthetixDevice.AllRingLedsSwitch(true);
                AesthetixDevice.ScratchRoiShown = true;
                AesthetixDevice.FpsUpdateTimer.Start();
                AesthetixDevice.IsAspecCameraRunning = true;
                AesthetixDevice.LiveViewState = true;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToTableView()
        {
            var device = AesthetixDevice;
            // Hardware is only stopped when a device exists and reports a connection. The preview
            // is hidden in every case.
            if (device?.IsHardwareConnected == true)
            {
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
            }

            IsPreviewVisible = false;
        }

        [RelayCommand]
        [LogCommand]
        private void SetScratchDefaults()
        {
            if (AesthetixDevice != null)
            {
                // Fixed defaults are applied: selection 100, sensitivity 5 and spot radius 100.
                // They are then pushed to the device.
                AesthetixDevice.ScratchSelection = 100;
                AesthetixDevice.ScratchSensitivity = 5;
                AesthetixDevice.SpotRadius = 100;

            }
            SetMeasurementParameters();
        }

        [RelayCommand]
        [LogCommand]
        private void SetMeasurementParameters()
        {
            // Does nothing when there is no device, so callers may invoke it unconditionally.
            AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
        }
        #endregion
        #endregion

        #region Override Methods

        protected override void OnActivated()
        {
            if (AesthetixDevice != null)
            {
                AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
            }
            
            // RegisterAll registers this instance for every IRecipient it implements. The
            // strong-reference messenger holds the instance until UnregisterAll in OnDeactivated.
            StrongReferenceMessenger.Default.RegisterAll(this);
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // Unregistering first stops further preview-intent messages from arriving while the
            // hardware is shut down.
            StrongReferenceMessenger.Default.UnregisterAll(this);
            IsPreviewVisible = false;

            if (AesthetixDevice != null)
            {

                // Reverses the preview setup, resets the overlay flags and detaches the button
                // handler attached in OnActivated.
                AesthetixDevice.ScratchRoiShown = false;
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
                AesthetixDevice.ResetAspecOverlayFlags();
                AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
            }
            base.OnDeactivated();
        }
        #endregion

        public void Receive(TakeMeasurementWithPreviewIntentMessage message)
        {
            // The message is ignored when the view model is inactive. Otherwise it takes the same
            // guarded path as the navigate command.
            if (IsActive)
            {
                NavigateToMeasurementViewCommand.Execute(null);
            }
        }
        #region Properties
        /// <summary>
        /// Both the horizontal and vertical scratch overlays start shown.
        /// </summary>
        [ObservableProperty] 
        private bool _isScratchHorizontalOverlayShown = true;

        [ObservableProperty] 
        private bool _isScratchVerticalOverlayShown = true;
        #endregion
    }
}
