/*
 * View model for the texture module: it moves an Aesthetix device between a table view and a live
 * measurement preview, and runs preview measurements or texture recalculations on a background
 * thread. Each result is passed to the shared results service to compute image data. The base
 * constructor gets the current user's configuration of the texture module. Activation subscribes
 * to the device's hardware button and registers with the messenger, so a preview-intent message
 * opens the measurement view; deactivation undoes both and stops the camera, timer and LEDs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Helpers;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Models.Aesthetix;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Texture
{
    public partial class TextureModuleViewModel : AesthetixModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>, IDisposable
    {
        /// <summary>
        /// Shared singleton; preview and recalculation both hand PreviewResult to it for image
        /// data.
        /// </summary>
        [ObservableProperty]
        private AesthetixResultService _resultsService = AesthetixResultService.Instance;
        [ObservableProperty]
        private bool _isCellOverlayShown = true;
        /// <summary>
        /// The texture module is found by id through the IoC container, and the current user's
        /// configuration of that module is passed to the base.
        /// </summary>
        public TextureModuleViewModel() : base(
            AppearanceElementsApp.Business.Services.App.UserService.GetUserConfigAesthetixModuleByModule(
                AppearanceElementsApp.Business.Services.App.UserService.Instance.CurrentUser,
                Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<AppearanceElementsApp.Business.Services.Aesthetix.IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.Texture)))
        {
            FillMissingParametersWithDefaults();
        }
        public override bool IsLeftPanelVisible => true;
        public override bool IsRightPanelVisible => true;
        protected override bool RecordsMapSize => true;
        /// <summary>
        /// OnDeactivated runs only while active, so the event handler and messenger registration
        /// are removed before base disposal without running deactivation twice.
        /// </summary>
        public void Dispose()
        {
            if (IsActive)
            {
                OnDeactivated();
            }
            base.Dispose();
        }
        /// <summary>
        /// Subscribed only between OnActivated and OnDeactivated; a press takes multiple
        /// measurements once the texture license check passes.
        /// </summary>
        private void AesthetixDevice_DeviceButtonPressedEvent(object sender, EventArgs e)
        {
            if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.Texture)))
            {
                TakeMultipleMeasurements();
            }
        }

        [RelayCommand]
        [LogCommand]
        private void TakePreviewMeasurement()
        {
            // Parameters are pushed to the device first, so the preview uses the current settings.
            SetMeasurementParameters();

            if (AppearanceElementsApp.Business.Services.App.UserService.Instance.CurrentUser != null && AesthetixDevice != null)
            {
                // The device is marked busy on the calling thread, before the background work
                // starts.
                AesthetixDevice.DeviceBusy = true;

                AsyncHelper.RunInThread(() =>
                {
                    // Checked when the thread runs, not when the command was invoked.
                    if (CurrentUserConfiguredModule != null)
                    {
                        Take_A_Preview_Measurement(AesthetixDevice, CurrentUserConfiguredModule);
                        // Runs after the measurement on the same thread, so image data comes from
                        // PreviewResult as it stands once the measurement returns.
                        ResultsService.CalculateImageData(PreviewResult);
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
                    // The existing PreviewResult is recalculated, then replaced by the device's
                    // last result before image data is computed.
                    AesthetixDevice.RecalculateTextureResultCommand.Execute(PreviewResult);
                    PreviewResult = AesthetixDevice.Communications.LastAesthetixResult;
                    ResultsService.CalculateImageData(PreviewResult);
                });
            }
        }

        [RelayCommand]
        [LogCommand]
        private void SetWaterShedDefaults()
        {
            if (AesthetixDevice != null)
            {
                // Resets threshold to 0, morphology to 3, selection to 70 percent, the default
                // altitude crop and a non-inverted map.
                AesthetixDevice.WatershedThreshold = 0.0;
                AesthetixDevice.WatershedMorphology = 3;
                AesthetixDevice.WatershedSelectionPercent = 70;
                AesthetixDevice.AltitudeCrop = MeasurementParametersJsonData.DefaultAltitudeCrop();
                AesthetixDevice.IsWatershedMapInverted = false;
            }
            // Applies the reset values; with no device this does nothing.
            SetMeasurementParameters();
        }

        [RelayCommand]
        [LogCommand]
        private void SetMeasurementParameters()
        {
            AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
        }

        [RelayCommand]
        [LogCommand]
        private void ToggleWatershedMapInverted()
        {
            // Changes no value itself; it re-sends the device's current parameters, the same as
            // SetMeasurementParameters.
            AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToMeasurementView()
        {
            // Checks run in order (license, connection, busy) and any failure leaves the preview
            // state unchanged.
            if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.Texture)))
            {
                return;
            }
            else if (!IsInstrumentConnected())
            {
                return;
            }
            else if (IsInstrumentBusy())
            {
                return;
            }
            IsPreviewVisible = true;
            if (AesthetixDevice != null)
            {
                // A fixed integration time is set before the ring LEDs and live view start.
                AesthetixDevice.AspecIntegrationTime = 50000;
            }
            AesthetixDevice?.AllRingLedsSwitch(true);
            if (AesthetixDevice != null)
            {
                AesthetixDevice.TextureRoiShown = true;
                AesthetixDevice.FpsUpdateTimer.Start();
                AesthetixDevice.IsAspecCameraRunning = true;
                AesthetixDevice.LiveViewState = true;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToTableView()
        {
            // The device is touched only while hardware is connected, but the preview is hidden
            // either way.
            if (AesthetixDevice != null && AesthetixDevice.IsHardwareConnected)
            {
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
            }
            IsPreviewVisible = false;
        }

        protected override void OnActivated()
        {
            if (AesthetixDevice != null)
            {
                AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
            }
            // Strong references keep this instance registered until UnregisterAll in
            // OnDeactivated.
            StrongReferenceMessenger.Default.RegisterAll(this);
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // Unregisters first, so no preview-intent message is handled during teardown.
            StrongReferenceMessenger.Default.UnregisterAll(this);
            IsPreviewVisible = false;
            if (AesthetixDevice != null)
            {
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
                AesthetixDevice.ResetAspecOverlayFlags();
                AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
            }
            
            base.OnDeactivated();
        }

        public void Receive(TakeMeasurementWithPreviewIntentMessage message)
        {
            // Runs the same license, connection and busy checks as a user navigation.
            if (IsActive)
            {
                NavigateToMeasurementViewCommand.Execute(null);
            }
        }
    }
}
