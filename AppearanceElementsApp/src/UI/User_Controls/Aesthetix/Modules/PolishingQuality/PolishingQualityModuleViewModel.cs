/*
 * Controls the Polishing Quality module: it switches the device LEDs, starts and stops the live
 * camera preview, and runs preview measurements or recalculations off the UI thread. OnActivated
 * subscribes to the device button event and the messenger. OnDeactivated undoes both and turns off
 * the camera, LEDs and overlays, so activation and deactivation must stay paired. A
 * TakeMeasurementWithPreviewIntentMessage opens the measurement view through the same command the
 * UI uses.
 */
using System;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.PolishingQuality;

/// <summary>
/// ViewModel for the Aesthetix Polishing Quality measurement module.
/// </summary>
public partial class PolishingQualityModuleViewModel : AesthetixModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
    #region Private Fields

    [ObservableProperty] private bool _isScratchOverlayShown;
    [ObservableProperty] private bool _isScratchHorizontalOverlayShown = true;
    [ObservableProperty] private bool _isScratchVerticalOverlayShown = true;
    /// <summary>
    /// Records whether the spot LED is lit. The LED commands use it to decide whether the spot or
    /// the ring LEDs must be switched off first.
    /// </summary>
    private bool _isSpotActive;

    #endregion
    #region Public Properties
    public override bool IsLeftPanelVisible => true;

    public override bool IsRightPanelVisible => true;
    #endregion


    /// <summary>
    /// Passes the current user's configuration for the Polishing Quality module to the base class.
    /// The null-forgiving operator only silences the warning, so a user must already be signed in.
    /// </summary>
    public PolishingQualityModuleViewModel() : base(
        UserService.GetUserConfigAesthetixModuleByModule(
            UserService.Instance.CurrentUser!,
            Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.PolishingQuality)))
    {}

    #region Device Events

    /// <summary>
    /// A press of the device's hardware button starts multiple measurements, but only when the
    /// module's license check passes.
    /// </summary>
    private void AesthetixDevice_DeviceButtonPressedEvent(object? sender, EventArgs e)
    {
        if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.PolishingQuality)))
        {
            TakeMultipleMeasurements();
        }
    }

    #endregion

    #region Commands

    [RelayCommand]
    [LogCommand]
    private void TakePreviewMeasurement()
    {
        // Parameters are pushed to the device before the measurement runs on a background thread.
        // The module configuration is checked inside the thread, so a null configuration skips the
        // measurement.
        SetMeasurementParameters();
        if (UserService.Instance.CurrentUser != null && AesthetixDevice != null)
        {
            AesthetixDevice.DeviceBusy = true;
            AsyncHelper.RunInThread(() =>
            {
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
                // The existing PreviewResult is recalculated first. The device's last result is
                // then read back as the new preview, so these two steps must stay in this order.
                AesthetixDevice.RecalculateScratchResultCommand.Execute(PreviewResult);
                PreviewResult = AesthetixDevice.Communications.LastAesthetixResult;
            });
        }
    }
    [RelayCommand]
    [LogCommand]
    private void AllLedsOn()
    {
        // The spot LED is turned off before the ring LEDs come on, so the two lighting modes are
        // not lit together.
        if (_isSpotActive)
        {
            _isSpotActive = false;
            AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecSpot, false);
        }

        AesthetixDevice?.AllRingLedsSwitch(true);
    }

    [RelayCommand]
    [LogCommand]
    private void ToggleSpotLed()
    {
        // The ring LEDs are switched off only on entering spot mode. Repeated calls just send the
        // spot-on command again.
        if (!_isSpotActive)
        {
            AesthetixDevice?.AllRingLedsSwitch(false);
        }

        _isSpotActive = true;
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecSpot, true);
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToMeasurementView()
    {
        if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.PolishingQuality)))
            return;

        // The preview is shown only when the instrument is connected and idle. Otherwise the
        // command does nothing after passing the license check.
        if (IsInstrumentConnected() && !IsInstrumentBusy())
        {
            IsPreviewVisible = true;

            if (AesthetixDevice != null)
            {
                // Sets a fixed integration time, lights the ring LEDs and shows the scratch ROI,
                // then starts the FPS timer, camera and live view.
                AesthetixDevice.AspecIntegrationTime = 50000;
                AesthetixDevice.AllRingLedsSwitch(true);
                AesthetixDevice.ScratchRoiShown = true;
                AesthetixDevice.FpsUpdateTimer.Start();
                AesthetixDevice.IsAspecCameraRunning = true;
                AesthetixDevice.LiveViewState = true;
            }
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToTableView()
    {
        // Hardware is stopped only when it is connected. The preview is hidden in every case.
        var aesthetixDevice = AesthetixDevice;
        if (aesthetixDevice != null && aesthetixDevice.IsHardwareConnected)
        {
            AesthetixDevice!.LiveViewState = false;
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
            // After the defaults are written to the device, SetMeasurementParameters sends them.
            // When there is no device, that call does nothing.
            AesthetixDevice.ScratchSelection = 100.0;
            AesthetixDevice.ScratchSensitivity = 5;
            AesthetixDevice.SpotRadius = 100;
        }

        SetMeasurementParameters();
    }

    [RelayCommand]
    [LogCommand]
    private void SetMeasurementParameters()
    {
        AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
    }

    #endregion
    #region Lifecycle

    protected override void OnActivated()
    {
        if (AesthetixDevice != null)
        {
            AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
        }

        // RegisterAll subscribes for every IRecipient interface this class implements. Because the
        // messenger holds strong references, it must be undone in OnDeactivated or the view model
        // stays alive.
        StrongReferenceMessenger.Default.RegisterAll(this);
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);
        IsPreviewVisible = false;

        if (AesthetixDevice != null)
        {
            AesthetixDevice.ScratchRoiShown = false;
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);
            AesthetixDevice.ResetAspecOverlayFlags();
            // Removing the handler prevents a duplicate subscription, and duplicate measurements,
            // on the next activation.
            AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
        }

        base.OnDeactivated();
    }

    public void Receive(TakeMeasurementWithPreviewIntentMessage message)
    {
        // Messages arriving while the view model is inactive are ignored. Otherwise the command
        // path applies the usual license and connection checks.
        if (IsActive)
        {
            NavigateToMeasurementViewCommand.Execute(null);
        }
    }

    #endregion
}
