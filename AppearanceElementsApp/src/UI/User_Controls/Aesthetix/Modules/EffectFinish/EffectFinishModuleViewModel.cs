/*
 * Drives the effect-finish module: it toggles the device's ring and spot LEDs, runs a timer-driven
 * chase animation around the ring, builds arc geometry for the ring display, and switches between
 * a table view and a live camera preview for measurement. Activation hooks up the device button,
 * the animation timer and the messenger. Deactivation undoes each of these and, when a device is
 * present, shuts down its cameras, LEDs and overlays. A preview starts either from the measurement
 * command or from a TakeMeasurementWithPreviewIntentMessage, which is acted on only while the
 * module is active. Pressing the device button starts measurements after the same license check
 * the preview uses.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Services;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome6;
using System;
using System.Collections.Generic;
using Timer = System.Timers.Timer;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.EffectFinish;

public partial class EffectFinishModuleViewModel : AesthetixModuleBaseViewModel,
    IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
    #region LED Animation

    [ObservableProperty] private bool _isLedAnimationActive;

    /// <summary>
    /// Raises LedAnimation while the animation is toggled on. Its handler is attached in
    /// OnActivated and detached by StopLedAnimation.
    /// </summary>
    private readonly Timer _ledAnimationTimer;
    // Use the list defined in Constants for consistency
    private readonly List<AesthetixDevice.LedNames> _ledAnimationIdOrder =
        Constants.AesthetixLedIdOrder;
    /// <summary>
    /// Index into _ledAnimationIdOrder of the LED the animation last lit. It stays within
    /// 0..Count-1 between ticks.
    /// </summary>
    private int _currentLedIndex;

    #endregion

    #region Visibility Configuration (Override Base Defaults)

    public override bool IsLeftPanelVisible => true;
    public override bool IsRightPanelVisible => true;

    public ObservableCollection<ArcSegmentModel> AspecArcs { get; }

    #endregion

    #region Event Handlers

    private void AesthetixDevice_DeviceButtonPressedEvent(object? sender, EventArgs e)
    {
        if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.EffectFinish)))
            TakeMultipleMeasurements();
    }

    /// <summary>
    /// Each tick turns off the LED at the current index, advances one step with wraparound, and
    /// lights the next one, so a single LED chases around the ring. With a six-entry order and
    /// index 5, LED 5 goes off, the index wraps to 0 and LED 0 goes on.
    /// </summary>
    private void LedAnimation(object? sender, ElapsedEventArgs e)
    {
        // Turn off the previously lit LED
        AesthetixDevice?.SwitchLedById(_ledAnimationIdOrder[_currentLedIndex++], false);

        // Reset the index if it reaches the end of the list
        if (_currentLedIndex >= _ledAnimationIdOrder.Count)
        {
            _currentLedIndex = 0;
        }

        // Turn on the next LED
        AesthetixDevice?.SwitchLedById(_ledAnimationIdOrder[_currentLedIndex], true);
    }

    #endregion

    #region LED animation commands

    [RelayCommand]
    [LogCommand]
    private void ToggleLedAnimation()
    {
        // The flag flips first so the timer state always follows the new value.
        IsLedAnimationActive = !IsLedAnimationActive;
        if (IsLedAnimationActive)
        {
            _ledAnimationTimer.Start();
        }
        else
        {
            _ledAnimationTimer.Stop();
        }
    }

    [RelayCommand]
    [LogCommand]
    private void AllLedsOn()
    {
        AesthetixDevice?.AllRingLedsSwitch(true);
    }

    [RelayCommand]
    [LogCommand]
    private void AllLedsOff()
    {
        AesthetixDevice?.AllRingLedsSwitch(false);
    }

    [RelayCommand]
    [LogCommand]
    private void ToggleSpotLed()
    {
        // Passes the inverse of the device's stored spot state. Because the call is
        // null-conditional, that state is only read when a device exists. The ring toggles below
        // follow the same pattern.
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecSpot, !AesthetixDevice.LedSpotState);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle0Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt0, !AesthetixDevice.Led0State);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle60Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt60, !AesthetixDevice.Led60State);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle120Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt120, !AesthetixDevice.Led120State);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle180Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt180, !AesthetixDevice.Led180State);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle240Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt240, !AesthetixDevice.Led240State);
    }

    [RelayCommand]
    [LogCommand]
    private void Toggle300Led()
    {
        AesthetixDevice?.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt300, !AesthetixDevice.Led300State);
    }

    #endregion

    #region Navigation

    public void GenerateAspecArcs(double centerX, double centerY, double radius, int arcCount, double gapDegrees)
    {
        AspecArcs.Clear();

        // Each arc gets an equal share of the circle minus the gap. With arcCount 6 and gapDegrees
        // 10, the sweep is 50 degrees.
        double arcSweepAngle = (360.0 / arcCount) - gapDegrees;

        for (int i = 0; i < arcCount; i++)
        {
            // Half a gap is placed before the first arc so the gaps sit symmetrically. Continuing
            // the example, arc 0 spans 5 to 55 degrees and arc 1 spans 65 to 115.
            double startAngle = (i * (arcSweepAngle + gapDegrees)) + (gapDegrees / 2);
            double endAngle = startAngle + arcSweepAngle;

            // Degrees are converted to radians. Because WPF's y axis points down, increasing
            // angles run clockwise from the positive x axis.
            Point startPoint = new Point(
                centerX + radius * Math.Cos(startAngle * Math.PI / 180),
                centerY + radius * Math.Sin(startAngle * Math.PI / 180));

            Point endPoint = new Point(
                centerX + radius * Math.Cos(endAngle * Math.PI / 180),
                centerY + radius * Math.Sin(endAngle * Math.PI / 180));

            // A circular arc uses the radius for both axes. IsLargeArc makes the renderer take the
            // longer path when the sweep exceeds half a circle.
            AspecArcs.Add(new ArcSegmentModel
            {
                StartPoint = startPoint,
                EndPoint = endPoint,
                ArcSize = new Size(radius, radius),
                IsLargeArc = arcSweepAngle > 180
            });
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToMeasurementView()
    {
        if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.EffectFinish))) return;
        
        // The preview only starts on a connected instrument that is not busy.
        if (!IsInstrumentConnected() || IsInstrumentBusy()) return;

        IsPreviewVisible = true;
        
        if (AesthetixDevice is not null)
        {
            // This is the 50ms exposure you want for the preview
            AesthetixDevice.AspecIntegrationTime = 50000; 
            // All ring LEDs light the sample for the preview while the camera, FPS timer, live
            // view and sparkle ROI overlay are switched on.
            AesthetixDevice.AllRingLedsSwitch(true);
            AesthetixDevice.FpsUpdateTimer.Start();
            AesthetixDevice.IsAspecCameraRunning = true;
            AesthetixDevice.LiveViewState = true;
            AesthetixDevice.SparkleRoiShown = true;
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToTableView()
    {
        // Stop preview and stop camera if hardware is active
        if (AesthetixDevice is { IsHardwareConnected: true })
        {
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);
        }

        // Cleared even without connected hardware, so the table view always returns.
        IsPreviewVisible = false;
    }

    #endregion

    #region Module Lifecycle & Cleanup

    protected override void OnActivated()
    {
        if (AesthetixDevice != null)
        {
            AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
        }

        // Removing before adding keeps exactly one handler attached if the module is activated
        // again without an intervening deactivation.
        _ledAnimationTimer.Elapsed -= LedAnimation;
        _ledAnimationTimer.Elapsed += LedAnimation;

        // With the strong-reference messenger, this registration keeps the view model reachable
        // until UnregisterAll runs in OnDeactivated.
        StrongReferenceMessenger.Default.RegisterAll(this);

        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        // 1. Unregister from Messages
        StrongReferenceMessenger.Default.UnregisterAll(this);

        // 2. Clear Tab-Specific UI State
        IsPreviewVisible = false;

        if (AesthetixDevice != null)
        {
            // 3. Hardware Cleanup: Stop sensors, clear buffers, and reset overlay flags
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.IsSpecCameraRunning = false;
            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);

            // Ensures ROI, Grids, and Center Dots are hidden when switching tabs
            AesthetixDevice.ResetSpecOverlayFlags();
            AesthetixDevice.ResetAspecOverlayFlags();

            // 4. Event Cleanup
            AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
        }

        // 5. Stop Tab-Specific Resources
        StopLedAnimation();
        
        base.OnDeactivated();
    }

    public override void Dispose()
    {
        StopLedAnimation();
        _ledAnimationTimer.Dispose();
        base.Dispose();
    }

    private void StopLedAnimation()
    {
        _ledAnimationTimer.Stop();
        _ledAnimationTimer.Elapsed -= LedAnimation;
        // Clearing the flag here means the toggle command starts from off after the next
        // activation or after disposal.
        IsLedAnimationActive = false;
    }

    public void Receive(TakeMeasurementWithPreviewIntentMessage message)
    {
        if (IsActive)
        {
            // Runs the same command as the UI, so the license, connection and busy checks also
            // apply to message-triggered previews.
            NavigateToMeasurementViewCommand.Execute(null);
        }
    }

    #endregion
}
