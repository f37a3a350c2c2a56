/*
 * Lets a demo screen drive a connected device. Each command builds one "state" parameter and sends
 * a named device command ("surfacetype", "fringe", "focus" or "led") through CommsService, but
 * only when both a command channel and a connected device exist. Activation awaits "led",
 * "liveview" and "focus" in that order, and deactivation turns LED and live view off. The four
 * counters record how far the fringe cycling has gone. The image commands copy or save a
 * BitmapSource and report the outcome with a timed toast.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Models.Toasts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Entities;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using static Jalsavo.Sdk.Devices.Tams.Business.TamsCommunication;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.VisualDemo
{
    public partial class VisualDemoModuleViewModel : TamsModuleBaseViewModel
    {
        /// <summary>
        /// Starts true. OnActivated sets it true after sending, ToggleLED sets it only after a
        /// send, and OnDeactivated always sets it false.
        /// </summary>
        [ObservableProperty]
        private bool _isLedOn = true;

        /// <summary>
        /// ToggleFocus compares this with the literal "Surface", so any other value makes the next
        /// toggle send surface focus.
        /// </summary>
        [ObservableProperty]
        private string _focusState = "Surface";

        private int _screenType;

        /// <summary>
        /// The numeric code that ToggleFringe sends as a string in the "fringe" command. It is
        /// derived from whichever counter was advanced last.
        /// </summary>
        private int _tamsFringePattern = 0;

        /// <summary>
        /// After any ToggleFringe call, at most one of the four counters is nonzero, because each
        /// branch zeroes the other three.
        /// </summary>
        [ObservableProperty]
        int _oTFCount;

        [ObservableProperty]
        int _verticalCount;

        [ObservableProperty]
        int _horizontalCount;

        [ObservableProperty]
        int _wavinessCount;

        /// <summary>
        /// Hands the base class the current user's configuration for the VisualDemo module, found
        /// through the ITamsModuleService resolved from the container.
        /// </summary>
        public VisualDemoModuleViewModel() : base(UserService.GetUserConfigTamsModuleByModule(UserService.Instance.CurrentUser,
                Ioc.Resolve<ITamsModuleService>().GetModule(Models.Enums.TamsModuleNames.VisualDemo)))
        {
        }

        [RelayCommand]
        [LogCommand]
        private async Task ChangeSurfaceType(string type)
        {
            // The type string is passed on unchanged as the state value, and no local property is
            // updated.
            List<DeviceOperationParameter> parameters = new()
            {
                new DeviceOperationParameter() { Key = "state", Value = type }
            };
            if (CommsService.Instance.ConnectedDevice != null && CommsService.Instance.Command != null)
            {
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "surfacetype", parameters);
            }
        }

        protected override async void OnActivated()
        {
            // The same state=true list serves both "led" and "liveview" before it is replaced for
            // "focus".
            List<DeviceOperationParameter> parameters = new()
            {
                new DeviceOperationParameter() { Key = "state", Value = true }
            };
            if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
            {
                // The sends are awaited one after another. FocusState and IsLedOn are set only
                // inside this guarded block, so with no device they keep their previous values.
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview", parameters);

                parameters = new()
                {
                    new DeviceOperationParameter() { Key = "state", Value = SUBTYPE.surface }
                };
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "focus", parameters);
                FocusState = "Surface";
                IsLedOn = true;
            }
            // Runs only after the awaited device commands have finished.
            base.OnActivated();
        }

        protected override async void OnDeactivated()
        {
            List<DeviceOperationParameter> parameters = new()
            {
                new DeviceOperationParameter() { Key = "state", Value = false }
            };
            if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
            {
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "liveview", parameters);
            }

            // Set outside the guard, so the LED shows as off even when nothing was sent.
            IsLedOn = false;

            // Drops every messenger registration held for this instance.
            StrongReferenceMessenger.Default.UnregisterAll(this);

            base.OnDeactivated();
        }

        [RelayCommand]
        [LogCommand]
        private async Task ToggleFringe(string commandParameter)
        {
            // A parameter that matches no case leaves the counters unchanged and resends the
            // previous _tamsFringePattern.
            switch (commandParameter)
            {
                case "C":
                    OTFCount = 0;
                    VerticalCount = 0;
                    HorizontalCount = 0;
                    WavinessCount = 0;
                    _tamsFringePattern = 0;
                    break;

                case "M":
                    VerticalCount = 0;
                    HorizontalCount = 0;
                    WavinessCount = 0;

                    // Cycles 1 to 8. From 0, for example after another mode, it starts at 1, and
                    // from 8 it wraps to 1. The pattern code equals the count.
                    OTFCount = OTFCount == 8 ? 1 : OTFCount + 1;

                    _tamsFringePattern = OTFCount;
                    break;

                case "V":
                    OTFCount = 0;
                    HorizontalCount = 0;
                    WavinessCount = 0;

                    VerticalCount = VerticalCount == 4 ? 1 : VerticalCount + 1;

                    // Cycles 1 to 4, giving codes 14 to 17. For example, the third press gives 3 +
                    // 13 = 16.
                    _tamsFringePattern = VerticalCount + 13;
                    break;

                case "H":
                    OTFCount = 0;
                    VerticalCount = 0;
                    WavinessCount = 0;

                    HorizontalCount = HorizontalCount == 4 ? 1 : HorizontalCount + 1;

                    // Cycles 1 to 4, giving codes 18 to 21.
                    _tamsFringePattern = HorizontalCount + 17;
                    break;

                case "W":
                    OTFCount = 0;
                    VerticalCount = 0;
                    HorizontalCount = 0;

                    WavinessCount = WavinessCount == 2 ? 1 : WavinessCount + 1;

                    // Alternates 1 and 2, giving codes 10 and 11.
                    _tamsFringePattern = WavinessCount + 9;
                    break;
            }

            // The fringe code goes out as a string, while "led" and "liveview" receive a bool.
            List<DeviceOperationParameter> parameters = new()
            {
                new DeviceOperationParameter() { Key = "state", Value = _tamsFringePattern.ToString() }
            };
            if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
            {
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "fringe", parameters);
            }
        }

        [RelayCommand]
        [LogCommand]
        private async Task ToggleFocus()
        {
            List<DeviceOperationParameter> parameters = new();
            // FocusState flips whether or not a device is available, and the parameter carries the
            // new focus target.
            if (FocusState == "Surface")
            {
                parameters.Add(new DeviceOperationParameter() { Key = "state", Value = SUBTYPE.screen });
                FocusState = "Screen";
            }
            else
            {
                parameters.Add(new DeviceOperationParameter() { Key = "state", Value = SUBTYPE.surface });
                FocusState = "Surface";
            }
            if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
            {
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "focus", parameters);
            }
        }

        [RelayCommand]
        [LogCommand]
        private async Task ToggleLED()
        {
            // The new value is computed first but stored in IsLedOn only after the command has
            // been awaited, and it is not stored at all without a device.
            bool switchedOn = !IsLedOn;
            List<DeviceOperationParameter> parameters = new()
            {
                new DeviceOperationParameter() { Key = "state", Value = switchedOn }
            };
            if (CommsService.Instance.Command != null && CommsService.Instance.ConnectedDevice != null)
            {
                await CommsService.Instance.Command.ExecuteCommand(CommsService.Instance.ConnectedDevice, "led", parameters);

                IsLedOn = switchedOn;
            }
        }

        #region Copy/Save Image

        [RelayCommand]
        [LogCommand]
        private static void CopyImageToClipboard(BitmapSource source)
        {
            // With a null source nothing is copied and no toast is shown.
            if (source == null) return;

            Clipboard.SetImage(source);
            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Copied_To_Clipboard"));
        }

        [RelayCommand]
        [LogCommand]
        private static void SaveImageToFile(BitmapSource source)
        {
            if (source == null) return;

            var dialog = new SaveFileDialog
            {
                DefaultExt = ".png",
                Filter = "PNG|*.png|BMP|*.bmp|JPEG|*.jpg"
            };

            // ShowDialog returns bool?, and only an explicit true goes on. Cancelling or closing
            // the dialog does nothing.
            var result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    var filename = dialog.FileName;
                    // The encoder is chosen by an exact match on the chosen file's extension.
                    // Anything else, such as ".jpeg" or ".PNG", is encoded as PNG.
                    BitmapEncoder encoder = Path.GetExtension(filename) switch
                    {
                        ".png" => new PngBitmapEncoder(),
                        ".bmp" => new BmpBitmapEncoder(),
                        ".jpg" => new JpegBitmapEncoder(),
                        _ => new PngBitmapEncoder(),
                    };
                    // FileMode.Create overwrites an existing file. The using declaration disposes
                    // the stream when the try block ends.
                    using var stream = new FileStream(filename, FileMode.Create);
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    encoder.Save(stream);
                    ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Save_Complete"));
                }
                catch (Exception ex)
                {
                    // Any failure while creating, encoding or writing the file shows an error
                    // toast and is logged. The exception is not rethrown.
                    ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Save_Error"));
                    RLog.Error(ex, $"Saving Live View Image Error.");
                }
            }
        }

        #endregion
    }
}
