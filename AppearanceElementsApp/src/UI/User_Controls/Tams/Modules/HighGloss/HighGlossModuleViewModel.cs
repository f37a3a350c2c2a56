/*
 * Drives a module screen that switches between a table view and a live measurement preview by
 * turning the instrument's LED and live view on or off through the shared comms service. The base
 * is built from the current user's config for the HighGloss module. The view model listens for
 * preview measurement requests only while active and answers them by running the same command that
 * opens the preview.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Entities;
using System.Threading.Tasks;



namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.HighGloss;

public partial class HighGlossModuleViewModel : TamsModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
    public override bool IsLeftPanelVisible => true;
    public override bool IsRightPanelVisible => true;

    public HighGlossModuleViewModel() : 
        base(UserService.GetUserConfigTamsModuleByModule(
            UserService.Instance.CurrentUser, 
            Ioc.Resolve<ITamsModuleService>().GetModule(TamsModuleNames.HighGloss)))
    { }

    /// <summary>
    /// The preview opens whenever the instrument is connected and idle, even if no device or
    /// command channel exists and no device commands are sent.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task NavigateToMeasurementViewAsync()
    {
        if (IsInstrumentConnected() && !IsInstrumentBusy())
        {
            IsPreviewVisible = true;
            if (TamsDevice != null && CommsService.Instance.ConnectedDevice != null && CommsService.Instance.Command != null) 
            {
                // One list holding state=true is reused for both the "led" and "liveview"
                // commands, which run one after the other.
                var parameters = new List<DeviceOperationParameter>
                {
                    new DeviceOperationParameter { Key = "state", Value = true }
                };
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);

                // Each device flag is set only after its awaited command returns, so an exception
                // leaves that flag and the ones after it unchanged.
                TamsDevice.IsLedOn = true;
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview", parameters);
                TamsDevice.LiveViewActive = true;
                Console.WriteLine("liveview start");
            }
        }
    }

    /// <summary>
    /// No connection or busy check is made here, so leaving the preview always hides it, unless an
    /// awaited device command throws first, which leaves IsPreviewVisible true.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task NavigateToTableView()
    {
        if (TamsDevice != null && CommsService.Instance.ConnectedDevice != null && CommsService.Instance.Command != null)
        { 
            var parameters = new List<DeviceOperationParameter>
            {
                new DeviceOperationParameter { Key = "state", Value = false }
            };
            await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);
            
            TamsDevice.IsLedOn = false;
            await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview", parameters);
            TamsDevice.LiveViewActive = false;
            Console.WriteLine("liveview stop");
        }
        IsPreviewVisible = false;
    }

    protected override void OnActivated()
    {
        // The strong messenger holds this object until UnregisterAll runs in OnDeactivated;
        // without that call it would stay alive and keep receiving messages.
        StrongReferenceMessenger.Default.RegisterAll(this);
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);
        base.OnDeactivated();
    }

    public void Receive(TakeMeasurementWithPreviewIntentMessage message)
    {
        // Messages that arrive while inactive are dropped, and Execute starts the async command
        // without awaiting it.
        if (IsActive)
        {
            NavigateToMeasurementViewCommand.Execute(null);
        }
    }
}
