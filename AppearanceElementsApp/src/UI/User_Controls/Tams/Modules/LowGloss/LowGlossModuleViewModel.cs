/*
 * View model for the low-gloss module, built from the current user's configuration for that
 * module. One command turns the connected device's LED and live view on and shows the preview;
 * another turns them off and hides it. While active, it listens on the strong-reference messenger,
 * and a preview-measurement intent message runs the first command.
 */
using AppearanceElementsApp.Base;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.LowGloss;

public partial class LowGlossModuleViewModel
   : TamsModuleBaseViewModel,
     IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
   public LowGlossModuleViewModel() : base(UserService.GetUserConfigTamsModuleByModule(
      UserService.Instance.CurrentUser,
      Ioc.Resolve<ITamsModuleService>().GetModule(TamsModuleNames.LowGloss)))
   {
   }

   public override bool IsLeftPanelVisible => true;
   public override bool IsRightPanelVisible => true;


   [RelayCommand]
   [LogCommand]
   private async Task NavigateToMeasurementViewAsync()
   {
      // Does nothing unless an instrument is connected and idle. The preview is shown even when no
      // device or command channel exists.
      if (IsInstrumentConnected() && !IsInstrumentBusy())
      {
         IsPreviewVisible = true;

         if (TamsDevice != null)
         {
            if (CommsService.Instance.ConnectedDevice != null && CommsService.Instance.Command != null)
            {
               // One list holding state = true is sent to both the led and liveview commands.
               List<Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter> parameters = [];
               parameters.Add(new Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter
                  { Key = "state", Value = true });

               await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led",
                  parameters);

               // IsLedOn is set only after the led command has completed.
               TamsDevice.IsLedOn = true;

               await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview",
                  parameters);
            }
         }
      }
   }


   [RelayCommand]
   [LogCommand]
   private async Task NavigateToTableView()
   {
      // No connection-state or busy check is made here.
      if (TamsDevice != null)
      {
         if (CommsService.Instance.ConnectedDevice != null && CommsService.Instance.Command != null)
         {
            List<Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter> parameters = [];
            parameters.Add(new Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter
               { Key = "state", Value = false });

            await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led",
               parameters);

            TamsDevice.IsLedOn = false;

            await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview",
               parameters);
         }
      }

      // Hides the preview even without a device, after any device commands have finished.
      IsPreviewVisible = false;
   }


   #region Lifecycle

   protected override void OnActivated()
   {
      // RegisterAll subscribes to every message type this class receives. The strong-reference
      // messenger then keeps it alive until UnregisterAll runs.
      StrongReferenceMessenger.Default.RegisterAll(this);
      base.OnActivated();
   }

   protected override void OnDeactivated()
   {
      StrongReferenceMessenger.Default.UnregisterAll(this);
      base.OnDeactivated();
   }

   #endregion


   #region Messages

   public void Receive(TakeMeasurementWithPreviewIntentMessage message)
   {
      // Messages arriving while inactive are ignored.
      if (IsActive)
      {
         NavigateToMeasurementViewCommand.Execute(null);
      }
   }

   #endregion
}
