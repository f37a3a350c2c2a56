/*
 * View model for the surface brilliance module, built on the current user's configuration for that
 * module. Opening the measurement view checks the licence, the connection and whether the
 * instrument is busy, then sets camera integration times, overlays and LEDs, and starts the
 * cameras, the FPS timer and live view. Switching to the table view or deactivating stops all of
 * these again. Activation subscribes to the device button and to messenger messages, and
 * deactivation removes both, so the hardware button and preview requests only act while the module
 * is active.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Services.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.SurfaceBrilliance;

public partial class SurfaceBrillianceModuleViewModel : AesthetixModuleBaseViewModel,
    IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
    public SurfaceBrillianceModuleViewModel() : base(UserService.GetUserConfigAesthetixModuleByModule(
        UserService.Instance.CurrentUser,
        Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.SurfaceBrilliance)))
    {
    }

    public override bool IsLeftPanelVisible => true;
    public override bool IsRightPanelVisible => true;
    [ObservableProperty]
    private bool _isSpecLedsOn;

    [ObservableProperty]
    private bool _isAspecLedsOn;

    /// <summary>
    /// The device's hardware button starts a series of measurements, but only when the module
    /// licence check passes.
    /// </summary>
    private void AesthetixDevice_DeviceButtonPressedEvent(object sender, EventArgs e)
    {
        if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.SurfaceBrilliance)))
        {
            TakeMultipleMeasurements();
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToMeasurementView()
    {
        if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.SurfaceBrilliance)))
            return;
        if (!IsInstrumentConnected())
            return;
        if (IsInstrumentBusy())
            return;

        // The preview flag is set before the null check, so the preview shows even when no device
        // object exists.
        IsPreviewVisible = true;

        if (AesthetixDevice != null)
        {
            // Sets the spec time to 1 * 1000 = 1000 and the aspec time to 5 * 10000 = 50000, in
            // the device's own units.
            AesthetixDevice.SpecIntegrationTime = (int)(1 * 1000);
            AesthetixDevice.AspecIntegrationTime = (int)(5 * 10000);

            AesthetixDevice.SpecGlossOverlay = true;
            AesthetixDevice.StandardGlossRoiShown = true;
            AesthetixDevice.MiniGlossRoiShown = true;

            SetAspecLeds(true);
            SetSpecLeds(true);

            AesthetixDevice.FpsUpdateTimer.Start();

            AesthetixDevice.IsAspecCameraRunning = true;
            AesthetixDevice.IsSpecCameraRunning = true;

            AesthetixDevice.LiveViewState = true;
        }
    }

    /// <summary>
    /// Device shutdown only runs when hardware is connected, but the preview is hidden in every
    /// case.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void NavigateToTableView()
    {
        if (AesthetixDevice is { IsHardwareConnected: true })
        {
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.IsSpecCameraRunning = false;

            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);
        }

        IsPreviewVisible = false;
    }

    [RelayCommand]
    [LogCommand]
    private void ToggleSpecLeds() => SetSpecLeds(!IsSpecLedsOn);
    [RelayCommand]
    [LogCommand]
    private void ToggleAspecLeds() => SetAspecLeds(!IsAspecLedsOn);

    /// <summary>
    /// All ring LEDs are switched off first, so turning on lights exactly the four aspec ring LEDs
    /// at 60, 120, 240 and 300, and turning off leaves every ring LED dark.
    /// </summary>
    private void SetAspecLeds(bool state)
    {
        AesthetixDevice?.AllRingLedsSwitch(false);
        if (state)
        {
            AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt60, true);
            AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt120, true);
            AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt240, true);
            AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt300, true);
        }

        // The flag follows the requested state even when there is no device, so the toggle
        // commands keep flipping it.
        IsAspecLedsOn = state;
    }

    private void SetSpecLeds(bool state)
    {
        AesthetixDevice?.SpecLedSwitch(state);
        IsSpecLedsOn = state;
    }

    /// <summary>
    /// Resetting the spec overlay flags here gives each activation a fresh start before the
    /// measurement view sets them again.
    /// </summary>
    protected override void OnActivated()
    {
        if (AesthetixDevice != null)
        {
            AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
            AesthetixDevice.ResetSpecOverlayFlags();
        }
        StrongReferenceMessenger.Default.RegisterAll(this);
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        // Unregistering first means a preview request that arrives during teardown no longer
        // reaches Receive.
        StrongReferenceMessenger.Default.UnregisterAll(this);

        IsPreviewVisible = false;
        if (AesthetixDevice != null)
        {
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.IsSpecCameraRunning = false;

            AesthetixDevice.FpsUpdateTimer.Stop();

            AesthetixDevice.AllLedsSwitch(false);
            AesthetixDevice.ResetSpecOverlayFlags();
            AesthetixDevice.ResetAspecOverlayFlags();
            // Unsubscribing here pairs with the subscription in OnActivated, so repeated
            // activation does not attach the handler twice.
            AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
        }

        base.OnDeactivated();
    }

    /// <summary>
    /// A preview request is ignored unless the module is active, and then it runs the same guarded
    /// path as choosing the measurement view.
    /// </summary>
    public void Receive(TakeMeasurementWithPreviewIntentMessage message)
    {
        if (IsActive)
        {
            NavigateToMeasurementViewCommand.Execute(null);
        }
    }
}
