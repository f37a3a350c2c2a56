/*
 * Models one Aesthetix instrument as an observable object whose generated properties carry the
 * JSON keys set by the Newtonsoft attributes, and whose methods turn user actions into commands
 * sent through the AesthetixCommunications instance it creates. InitializeDevice drives startup:
 * it may launch the kernel process on reserved loopback ports, opens communications and requests a
 * full status. If the kernel then reports connected hardware without a licence, it refreshes the
 * licence once and restarts the kernel. Seven part statuses each recompute Status through their
 * change hooks. Calibration and recalculation methods block the calling thread, polling DeviceBusy
 * until it reads false or a timeout passes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Backend.Communications;
using AppearanceElementsApp.Backend.Testing;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Dialog;
using AppearanceElementsApp.UI.Stores;
using Jalsavo.SeltaVex.Services.Network;
using Jalsavo.SeltaVex.Services.Processes;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using static Jalsavo.SeltaVex.Services.Ioc.Ioc;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixDevice : DeviceBase
    {
        // internal stuff
        private readonly IDialogService _dialogService = Resolve<IDialogService>();
        /// <summary>
        /// Resolved once from the static service locator while the object is built, because field
        /// initialisers run before the constructor body; some methods below call Resolve again
        /// directly instead of using these fields.
        /// </summary>
        private readonly IAesthetixModuleService _moduleService = Resolve<IAesthetixModuleService>();
        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property, named without the
        /// underscore and capitalised, that raises change notifications. The property: target puts
        /// the JsonProperty attribute on that generated property, so the quoted string is the JSON
        /// key used when this object is serialised or populated.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("drill")]
        private BoringThicknessParameters _boringThicknessParameters;
        [ObservableProperty]
        [property: JsonProperty("crosscut")]
        private CrossCutParameters _crossCutParameters;
        /// <summary>
        /// Created in the constructor with this device passed in and never reassigned. Every
        /// command below goes out through it, and Connected reads its two thread states.
        /// </summary>
        public readonly AesthetixCommunications Communications;
        [ObservableProperty]
        [property: JsonProperty("flags")]
        private Dictionary<string, bool> _flags;
        [ObservableProperty]
        [property: JsonProperty("calibration")]
        private FactorySetupFlags _factorySetupFlags;
        /// <summary>
        /// Fires every 5000 ms, and its Elapsed handler OnTimedEvent turns the frame counts into
        /// rates. A System.Timers.Timer with no synchronising object raises Elapsed on a
        /// thread-pool thread, so the handler does not run on the UI thread.
        /// </summary>
        public readonly System.Timers.Timer FpsUpdateTimer = new System.Timers.Timer(5000);
        [ObservableProperty]
        [property: JsonProperty("watershed_morphology")]
        private double? _watershedMorphology;
        /// <summary>
        /// The JSON value passes through the converter named on the property. The field is nullable
        /// so that CopyParameters can treat null as unset, which lets FillMissingModuleParameters
        /// fill it.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("watershed_selection_percent")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.PercentFromDoubleJsonConverter))]
        private double? _watershedSelectionPercent;
        [ObservableProperty]
        [JsonProperty("watershed_threshold")]
        private double? _watershedThreshold;
        /// <summary>
        /// Set once TryRepairLicenceAndReconnect has tried a download and never cleared in this
        /// class, so each device object attempts the licence refresh at most once.
        /// </summary>
        private bool _licenceRefreshAttempted; // Internal Use
        /// <summary>
        /// Kept out of JSON. StartKernelAndConnect sets it to false before asking for a full
        /// status, and KernelReportsMissingLicence polls it until it turns true.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        private bool _initialised;
        /// <summary>
        /// This field and the six status fields after it each have a change hook that recomputes
        /// Status through UpdateDeviceStatusFromAllParts.
        /// </summary>
        [ObservableProperty]
        private StatusMessage _colorCalibrationStatus;
        [ObservableProperty]
        private StatusMessage _glossCalibrationStatus;
        [ObservableProperty]
        private StatusMessage _imageCalibrationStatus;
        [ObservableProperty]
        private StatusMessage _cameraStatus;
        [ObservableProperty]
        private StatusMessage _licenceStatus;
        [ObservableProperty] private StatusMessage _networkStatus;
        /// <summary>
        /// Starts as Disconnected rather than the type's default, which matches what ResetStatus
        /// restores. It also follows IsHardwareConnected through OnIsHardwareConnectedChanged.
        /// </summary>
        [ObservableProperty]
        private StatusMessage _hardwareStatus = StatusMessage.Disconnected;

        [ObservableProperty]
        [property: JsonProperty("spec_cam_open")]
        private bool _isSpecCamOpen;
        [ObservableProperty]
        [property: JsonProperty("aspec_cam_open")]
        private bool _isAspecCamOpen;  
        [ObservableProperty]
        [property: JsonProperty("spec_camera")]
        private bool _isSpecCameraRunning;
        [ObservableProperty]
        [property: JsonProperty("aspec_camera")]
        private bool _isAspecCameraRunning;
        [ObservableProperty]
        [property: JsonProperty("spec_auto")]
        private bool _isSpecAutoExposureEnabled;
        [ObservableProperty]
        [property: JsonProperty("aspec_auto")]
        private bool _isAspecAutoExposureEnabled;
        /// <summary>
        /// Not mapped to JSON. Each change is broadcast as an AutoExposureStateMessage on the UI
        /// dispatcher by OnIsAutoExposureRunningChanged.
        /// </summary>
        [ObservableProperty]
        private bool _isAutoExposureRunning;  
        
        /*
         * Image processing options
         */
        [ObservableProperty] private bool _crossCutGridShown;
        [ObservableProperty] private bool _miniGlossRoiShown;
        [ObservableProperty] private bool _scratchRoiShown;
        [ObservableProperty] private bool _sparkleRoiShown;
        [ObservableProperty] private bool _standardGlossRoiShown;
        [ObservableProperty] private bool _textureRoiShown;

        [ObservableProperty] private bool _specGlossOverlay;
        [ObservableProperty] private WriteableBitmap _imageSourceSpec;
        [ObservableProperty] private WriteableBitmap _imageSourceAspec;
        /// <summary>
        /// These are set from the running-camera flags when live view starts and cleared when it
        /// stops; see OnLiveViewStateChanged.
        /// </summary>
        [ObservableProperty] private bool _isAwaitingAspecFrame;
        [ObservableProperty] private bool _isAwaitingSpecFrame;
        /// <summary>
        /// Frames per second, recomputed on every timer tick from the frame counters below.
        /// </summary>
        [ObservableProperty] private double _specFps;
        [ObservableProperty] private double _aspecFps;
        /// <summary>
        /// Frame counts since the last timer tick. OnTimedEvent divides them by the interval in
        /// seconds and then resets them to zero.
        /// </summary>
        [ObservableProperty] private double _aspecFrames;
        [ObservableProperty] private double _specFrames;
        /// <summary>
        /// These are passed as the microSeconds argument of SetSpecIntegrationTime and
        /// SetAspecIntegrationTime whenever the property changes. The initial 1000 is written to
        /// the field directly, so it does not trigger a send.
        /// </summary>
        [ObservableProperty] private int _specIntegrationTime = 1000;
        [ObservableProperty] private int _aspecIntegrationTime = 1000;
        
        /*
         * Camera processing options (Overlays)
         * */
        [ObservableProperty] private bool _aspecOverlaysShownMaster = true;
        /// <summary>
        /// Toggling this starts or stops the live display on the kernel; see
        /// OnLiveViewStateChanged.
        /// </summary>
        [ObservableProperty] private bool _liveViewState;
        /// <summary>
        /// UpdateCalibrationValues sends GlossCalTarget, HeightCalTarget, RadianceFactor and
        /// VisualContrastCalTarget to the kernel as BSON.
        /// </summary>
        [ObservableProperty] [property: JsonProperty("gloss_cal_target")]
        private double _glossCalTarget;
        [ObservableProperty] [property: JsonProperty("height_cal_target")]
        private double _heightCalTarget;
        [ObservableProperty] [property: JsonProperty("radiance_factor")]
        private double _radianceFactor;
        [ObservableProperty] [property: JsonProperty("visual_contrast_cal_target")]
        private double _visualContrastCalTarget;
        [ObservableProperty] [property: JsonProperty("visual_gloss_cal_target")]
        private double _visualGlossCalTarget;
        [ObservableProperty] [property: JsonProperty("last_gloss_cal_date")]
        private DateTime _lastGlossCalibrationDate;
        [ObservableProperty] [property: JsonProperty("last_sfs_cal_date")]
        private DateTime _lastSFSCalibrationDate;
        [ObservableProperty] private bool _isButtonEnabled = true;
        [ObservableProperty] [property: JsonProperty("current_level")]
        private int _currentLevel;
        /// <summary>
        /// Its change hook sets HardwareStatus to Connected or Disconnected.
        /// KernelReportsMissingLicence also reads it, because a missing licence only counts when
        /// hardware is connected.
        /// </summary>
        [ObservableProperty] [property: JsonProperty("hardware_connected")]
        private bool _isHardwareConnected;
        /// <summary>
        /// Its change hook maps true to LicenceStatus Valid and false to Invalid.
        /// </summary>
        [ObservableProperty] [property: JsonProperty("license")]
        private bool _licence;
        [ObservableProperty] [property: JsonProperty("rev_date")]
        private string _revDate;

        /// <summary>
        /// The number in each JSON key matches the LedNames value, not the number in the field
        /// name. For example, LED_6 holds AspecRingAt0 = 6 and LED_1 holds AspecRingAt60 = 1.
        /// </summary>
        [ObservableProperty] [property: JsonProperty("LED_6")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led0State;

        [ObservableProperty] [property: JsonProperty("LED_1")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led60State;

        [ObservableProperty] [property: JsonProperty("LED_2")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led120State;

        [ObservableProperty] [property: JsonProperty("LED_3")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led180State;

        [ObservableProperty] [property: JsonProperty("LED_4")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led240State;

        [ObservableProperty] [property: JsonProperty("LED_5")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _led300State;

        [ObservableProperty] [property: JsonProperty("LED_LINE")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _ledLineState;

        [ObservableProperty] [property: JsonProperty("LED_POINT")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _ledSpotState;

        [ObservableProperty] [property: JsonProperty("spec")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.BoolFromIntJsonConverter))]
        private bool _ledSpecState;

        /// <summary>
        /// Set by ConfigureDeviceForModule from the user's configured module.
        /// </summary>
        [ObservableProperty] private AesthetixModule _currentModule;

        [ObservableProperty] [property: JsonProperty("description")]
        private string _description = "Unknown";
        [ObservableProperty] [property: JsonProperty("fw_version")]
        private string _firmwareVersion = "Unknown";
        [ObservableProperty] [property: JsonProperty("sw_version")]
        private string _kernelVersion = "Unknown";
        [ObservableProperty] [property: JsonProperty("name")]
        private string _name = "Unknown";

        /// <summary>
        /// Overrides the base property to give it the serial_number JSON key and an Unknown
        /// default. It is a plain auto-property, so it raises no change notification.
        /// </summary>
        [JsonProperty("serial_number")]
        public override string SerialNumber { get; set; } = "Unknown";

        /// <summary>
        /// Starts from the default crop. CopyParameters may replace it with the result of Clone on
        /// a preset's crop, and RecalculateTextureResult passes it to CreateRecalculationShell.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("altitude_crop")]
        private CenterPointRectangleRoi _altitudeCrop = MeasurementParametersJsonData.DefaultAltitudeCrop();

        /// <summary>
        /// Set when KernelStartUp launches the kernel. ShutdownCompleted and StopKernel check
        /// whether this process has exited.
        /// </summary>
        [ObservableProperty] private ActiveProcess _kernelProcess;
        [ObservableProperty] private string _kernelStage;

        /// <summary>
        /// True until a kernel is launched, so ShutdownCompleted holds before any start.
        /// KernelStartUp clears it before launching and the process Exited handler sets it again.
        /// While it is true, error output from the kernel is ignored.
        /// </summary>
        [ObservableProperty]
        private bool _kernelClosed = true;

        /// <summary>
        /// Nullable like the watershed fields, so that CopyParameters can tell an unset value from
        /// zero.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("scratch_selection")]
        private double? _scratchSelection;

        [ObservableProperty]
        [property: JsonProperty("scratch_sensitivity")]
        private int? _scratchSensitivity;

        [ObservableProperty]
        [property: JsonProperty("spot_radius")]
        private int? _spotRadius;

        /// <summary>
        /// List of current Metric IDs which are compatible with currently selected module.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<AesthetixMetricIds> _currentMetricIDs = new ObservableCollection<AesthetixMetricIds>();
        /// <summary>
        /// A plain bool, so CopyParameters copies it only when overwriting, and
        /// FillMissingModuleParameters never changes it.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("invert_map")]
        private bool _isWatershedMapInverted;

        /// <summary>
        /// The order matters here, because Communications must exist before Port is read from its
        /// KernelMainPort. That port is only the initial value: KernelStartUp replaces Port with
        /// the port it actually reserves.
        /// </summary>
        public AesthetixDevice()
        {
            // Device stuff
            Name = "Aesthetix Node";
            RefreshEnabled = true;
            // The image path is built from the application base directory, so it does not depend
            // on the current working directory.
            DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppContext.BaseDirectory, "UI", "Resources", "Images", "Aesthetix_Instrument.png")));
            FpsUpdateTimer.Elapsed += OnTimedEvent;
            Communications = new AesthetixCommunications(this);

            // Aesthetix stuff
            Type = DeviceType.Aesthetix;
            IPAddress = "127.0.0.1";
            Port = Communications.KernelMainPort.ToString();
        }

        /*
         *  Overrides
         */

        [JsonIgnore]
        public override bool ShutdownCompleted => KernelClosed || KernelProcess?.HasExited == true;

        /// <summary>
        /// Counts as connected in test mode, or when either the main or the image communications
        /// thread reports Running; both threads do not have to be running.
        /// </summary>
        [JsonIgnore]
        public override bool Connected => TestBackend.IsEnabled || Communications.MainCommsThreadActive == CommsStatus.Running ||  Communications.ImageCommsThreadActive == CommsStatus.Running;

        /// <summary>
        /// Gathers the seven part statuses into one array for UpdateDeviceStatus. Every status
        /// change hook calls this, so Status is recomputed after each change.
        /// </summary>
        private void UpdateDeviceStatusFromAllParts()
        {
            UpdateDeviceStatus(new[]
            {
                ColorCalibrationStatus,
                GlossCalibrationStatus,
                ImageCalibrationStatus,
                CameraStatus,
                LicenceStatus,
                NetworkStatus,
                HardwareStatus
            });
        }

        /// <summary>
        /// Each assignment below fires a change hook that recomputes Status. Only the last line
        /// leaves Status at Unknown; if it were moved earlier, the recomputation would overwrite
        /// it.
        /// </summary>
        public void ResetStatus()
        {
            ColorCalibrationStatus = StatusMessage.Unknown;
            GlossCalibrationStatus = StatusMessage.Unknown;
            ImageCalibrationStatus = StatusMessage.Unknown;
            CameraStatus = StatusMessage.Unknown;
            LicenceStatus = StatusMessage.Unknown;
            NetworkStatus = StatusMessage.Unknown;
            HardwareStatus = StatusMessage.Disconnected;
            Status = DeviceStatus.Unknown;
        }

        /// <summary>
        /// An Error in any passed status wins. Otherwise Online needs NetworkStatus Online and
        /// HardwareStatus Connected, both read from the properties rather than from the array, and
        /// every other combination gives Offline. Example: Network Online and Hardware Disconnected
        /// with no Error gives Offline.
        /// </summary>
        public void UpdateDeviceStatus(StatusMessage[] statusMessages)
        {
            if (statusMessages.Contains(StatusMessage.Error))
            {
                Status = DeviceStatus.Error;
                return;
            }

            if (NetworkStatus == StatusMessage.Online && HardwareStatus == StatusMessage.Connected)
            {
                Status = DeviceStatus.Online;
                return;
            }

            if (NetworkStatus != StatusMessage.Online || HardwareStatus != StatusMessage.Connected)
            {
                Status = DeviceStatus.Offline;
                return;
            }

            Status = DeviceStatus.Unknown;
        }

        /// <summary>
        /// Scale factors for the two cameras; the pixels-per-millimetre properties below are their
        /// reciprocals. With the defaults, 1 / 0.005 gives 200 pixels per millimetre for spec, and
        /// 1 / 0.0091522 gives about 109.26 for aspec. Because these are doubles, a zero here makes
        /// the reciprocal infinity rather than throwing.
        /// </summary>
        public double AspecMillimetersPerPixel { get; set; } = 0.0091522;
        public double SpecMillimetersPerPixel { get; set; } = 0.005;

        public double AspecPixelsPerMillimeter => 1 / AspecMillimetersPerPixel;
        public double SpecPixelsPerMillimeter => 1 / SpecMillimetersPerPixel;

        public void ResetAspecOverlayFlags()
        {
            CrossCutGridShown = false;
            MiniGlossRoiShown = false;
            ScratchRoiShown = false;
            SparkleRoiShown = false;
            StandardGlossRoiShown = false;
            TextureRoiShown = false;
        }

        public void ResetSpecOverlayFlags()
        {
            SpecGlossOverlay = false;
        }

        /// <summary>
        /// Runs every Interval milliseconds, off the UI thread. With the 5000 ms interval the
        /// divisor is 5, so 150 counted spec frames give 30 fps. The counters are then reset, so
        /// each tick reports only the frames of the last interval.
        /// </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            SpecFps = SpecFrames / (FpsUpdateTimer.Interval / 1000);
            AspecFps = AspecFrames / (FpsUpdateTimer.Interval / 1000);

            SpecFrames = 0;
            AspecFrames = 0;
        }

        /// <summary>
        /// Sends the time as text with the camera name first, for example "aspec 1000" for 1000
        /// microseconds. OnAspecIntegrationTimeChanged calls it, so setting AspecIntegrationTime is
        /// enough to send a value.
        /// </summary>
        public void SetAspecIntegrationTime(int microSeconds)
        {
            Communications.Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.TIME, $"aspec {microSeconds}");
        }

        public void SetSpecIntegrationTime(int microSeconds)
        {
            Communications.Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.TIME, $"spec {microSeconds}");
        }

        /// <summary>
        /// Raises IsAutoExposureRunning before the request, so the UI message goes out first. This
        /// method does not clear the flag.
        /// </summary>
        public void AutoExposeSpec()
        {
            IsAutoExposureRunning = true;
            Communications.Send_Data(COMMAND.AUTOEXPOSURE_REQUEST, SUBTYPE.SPEC, "");
        }

        public void AutoExposeAspec()
        {
            IsAutoExposureRunning = true;
            Communications.Send_Data(COMMAND.AUTOEXPOSURE_REQUEST, SUBTYPE.ASPEC, "");
        }

        /// <summary>
        /// Returns 0 on success, or -1 on timeout after showing an error dialog. It blocks the
        /// calling thread: DeviceBusy is set here, and the method spins until it reads false again,
        /// for up to 60 s per wait. SGU waits twice, so it can block for up to two minutes.
        /// </summary>
        public int Calibrate_Gloss(string type)
        {
            // The calibration stage is done when the device is no longer busy; this is passed to
            // SpinWait.SpinUntil.
            bool callBack()
            {
                return !DeviceBusy;
            }

            // Never returns true, so SpinUntil with it waits out its full timeout. In test mode
            // this acts as a fixed delay.
            bool TestBackend_Callback()
            {
                return false;
            }

            DeviceBusy = true;
            RLog.Info("{0} Gloss Calibration Start\r {@Calibration_Data}", type,
                JsonConvert.SerializeObject(FactorySetupFlags, Newtonsoft.Json.Formatting.Indented));
            // In test mode nothing is sent. The method waits 3 s, then clears DeviceBusy so the
            // final wait below succeeds at once.
            if (TestBackend.IsEnabled)
            {
                SpinWait.SpinUntil(TestBackend_Callback, 3000);
                DeviceBusy = false;
            }
            else
            {
                // VGU sends one WHITE request. SGU and SGU_Inline first send START and wait for it
                // to finish, and SGU then sends ASPEC. An unrecognised type sends nothing and goes
                // straight to the final wait with DeviceBusy still set.
                switch (type)
                {
                    //Narrow angle specular gloss
                    case "VGU":
                        Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.WHITE, "");
                        break;
                    //Standard specular gloss
                    case "SGU":
                        Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.START, "");
                        if (!SpinWait.SpinUntil(callBack, 60000))
                        {
                            RLog.Error("{0} Gloss Calibration Timeout Error", type);
                            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Calibrate", new[] {type});
                            DeviceBusy = false;
                            return -1;
                        }

                        // Busy is set again before the second request. Otherwise the final wait
                        // would see the false left by the START stage and return at once.
                        DeviceBusy = true;
                        Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.ASPEC, "");
                        break;
                    // SGU inline calibration
                    case "SGU_Inline":
                        Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.START, "");
                        if (!SpinWait.SpinUntil(callBack, 60000))
                        {
                            RLog.Error("{0} Gloss Calibration Timeout Error", type);
                            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Calibrate", new[] {type});
                            DeviceBusy = false;
                            return -1;
                        }

                        break;
                    default:

                        break;
                }
            }

            // This is the common final wait. For SGU_Inline it sees the false left by the START
            // stage and passes immediately.
            if (!SpinWait.SpinUntil(callBack, 60000))
            {
                RLog.Error("{0} Gloss Calibration Timeout Error", type);
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Calibrate", new[] {type});
                DeviceBusy = false;
                return -1;
            }

            RLog.Info("{0} Gloss Calibration Success", type);
            return 0;
        }

        /// <summary>
        /// Follows the same pattern as Calibrate_Gloss with a single RESET request. It returns 0 on
        /// success, or -1 after a 60 s wait with an error dialog naming SFS.
        /// </summary>
        public int Calibrate_Cell()
        {
            DeviceBusy = true;
            RLog.Info("Cell Calibration Start\r {@Calibration_Data}",
                JsonConvert.SerializeObject(FactorySetupFlags, Newtonsoft.Json.Formatting.Indented));
            if (TestBackend.IsEnabled)
            {
                SpinWait.SpinUntil(TestBackend_Callback, 3000);
                DeviceBusy = false;
            }
            else
            {
                Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.RESET, "");
            }

            if (!SpinWait.SpinUntil(() => !DeviceBusy, 60000))
            {
                RLog.Error("Cell Calibration Timeout Error");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Calibrate", new[] {"SFS"});
                DeviceBusy = false;
                return -1;
            }

            // Declared after its use, which C# allows for local functions anywhere in the
            // enclosing method. It never returns true, so the test-mode wait lasts the full 3 s.
            bool TestBackend_Callback()
            {
                return false;
            }

            RLog.Info("Cell Calibration Success");
            return 0;
        }

        /// <summary>
        /// Raised by DeviceTopButtonPressed with a null sender, so handlers cannot rely on the
        /// sender argument.
        /// </summary>
        public event EventHandler DeviceButtonPressedEvent;

        public void DeviceTopButtonPressed()
        {
            DeviceButtonPressedEvent?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Generates RemoveDeviceCommand. Nothing happens unless the user answers Yes, and No is
        /// the default button. DeviceDeletingMessage is sent only after Stop_Communications has
        /// completed.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private async Task RemoveDevice()
        {
            if (MessageBox.Show("Are you sure you want to remove " + Name + " ?", "Attention!", MessageBoxButton.YesNo,
                    MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                await Communications.Stop_Communications(false);
                StrongReferenceMessenger.Default.Send(new DeviceDeletingMessage(this));
            }
        }

        /// <summary>
        /// Sends a hardware status request without waiting for any reply.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void CheckHardwareStatus()
        {
            Communications.Send_Data(COMMAND.HARDWARE_REQUEST, SUBTYPE.STATUS, "");
        }

        /// <summary>
        /// Serialises four calibration targets to BSON and sends them as a PARAMETERS calibration
        /// request. The writer is disposed before ToArray so its output is complete;
        /// MemoryStream.ToArray still works after the writer closes the stream.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void UpdateCalibrationValues()
        {
            using (var stream = new MemoryStream())
            {
                using (var bDataWriter = new Newtonsoft.Json.Bson.BsonDataWriter(stream))
                {
                    new JsonSerializer().Serialize(bDataWriter, new CalibrationJsonData
                    {
                        GlossCalibrationTarget = GlossCalTarget,
                        VisualContrastCalibrationTarget = VisualContrastCalTarget,
                        RadianceFactor = RadianceFactor,
                        HeightCalibrationTarget = HeightCalTarget
                    });
                }

                Communications.Send_Data(COMMAND.CALIBRATION_REQUEST, SUBTYPE.PARAMETERS, stream.ToArray());
            }
        }

        /// <summary>
        /// Generates SendLedStateCommand, which SwitchLedById executes. The LED id travels as the
        /// payload, and the on or off state travels as the subtype.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void SendLedState(Led led)
        {
            Communications.Send_Data(COMMAND.HARDWARE_REQUEST, led.IsOn ? SUBTYPE.ON : SUBTYPE.OFF, led.Id);
        }

        /// <summary>
        /// Sends every measurement parameter group at once, whatever module is active.
        /// ApplyModuleParameters and FillMissingModuleParameters limit what they copy into the
        /// properties, not what this method sends.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void SetMeasurementParameters()
        {
            using var stream = new MemoryStream();
            // This inner using ends before ToArray, so the BSON writer is flushed and disposed
            // first. The outer using var keeps the stream alive until the method returns.
            using (var bDataWriter = new Newtonsoft.Json.Bson.BsonDataWriter(stream))
            {
                new JsonSerializer().Serialize(bDataWriter, new MeasurementParametersJsonData
                {
                    // Texture module.
                    WatershedThreshold = WatershedThreshold,
                    WatershedMorphology = WatershedMorphology,
                    WatershedSelectionPercent = WatershedSelectionPercent,
                    InvertMap = IsWatershedMapInverted,
                    AltitudeCrop = AltitudeCrop,
                    // Scratch modules (We also use the scratch modules for linear coherence.).
                    ScratchSelection = ScratchSelection,
                    ScratchSensitivity = ScratchSensitivity,
                    // Drill module.
                    SpotRadius = SpotRadius,
                    // Cross Cut module.
                    CrossCutParameters = CrossCutParameters,
                    // Boring
                    BoringThicknessParameters = BoringThicknessParameters
                });
            }

            Communications.Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.ROUGHNESS, stream.ToArray());
        }

        /// <summary>
        /// Pushes module preset values into the device so the next measurement uses them.
        /// Only parameter groups owned by the module are touched (e.g. applying a Texture
        /// preset can never change cross-cut settings).
        /// </summary>
        public void ApplyModuleParameters(Guid moduleId, MeasurementParametersJsonData source)
        {
            var groups = AesthetixModuleParameterOwnership.For(moduleId);
            if (groups == AesthetixParameterGroups.None)
            {
                RLog.Warning("Preset not applied: module {moduleId} owns no measurement parameters", moduleId);
                return;
            }

            // Overwrites every owned value that the source supplies, then sends the full parameter
            // set even when nothing changed.
            CopyParameters(groups, source, onlyMissing: false);
            SetMeasurementParameters();
        }

        /// <summary>
        /// Copies only unset values from the module defaults.
        /// </summary>
        public void FillMissingModuleParameters(Guid moduleId, MeasurementParametersJsonData defaults)
        {
            // Here, missing means null on the device. A module that owns no group returns
            // silently, without the warning that ApplyModuleParameters logs.
            var groups = AesthetixModuleParameterOwnership.For(moduleId);
            if (groups == AesthetixParameterGroups.None) return;

            // Only push to the device when something was actually missing, so the
            // defaults set used to field-populate a file does not clobber live settings.
            if (CopyParameters(groups, defaults, onlyMissing: true))
                SetMeasurementParameters();
        }

        /// <summary>
        /// For nullable value types, a null incoming value always keeps the current one, and when
        /// filling only missing values an existing current value also wins. Example: current 5 with
        /// incoming 7 gives 5 when filling and 7 when overwriting; current null with incoming 7
        /// gives 7 and sets changed in both modes. changed is only ever set to true, so a single
        /// taken value marks the whole copy as changed.
        /// </summary>
        private static T? CopyValue<T>(T? current, T? incoming, bool onlyMissing, ref bool changed) where T : struct
        {
            if (!incoming.HasValue || onlyMissing && current.HasValue) return current;
            changed = true;
            return incoming;
        }

        /// <summary>
        /// Applies the same rules to reference types, where null stands for unset. The generated
        /// setter compares the returned object with the current one, so returning current raises no
        /// notification.
        /// </summary>
        private static T CopyValue<T>(T current, T incoming, bool onlyMissing, ref bool changed) where T : class
        {
            if (incoming == null || onlyMissing && current != null) return current;
            changed = true;
            return incoming;
        }

        /// <summary>
        /// Copies values into the properties block by block for each group flag set in groups, and
        /// reports whether any value was taken from source. The groups combine as flags, so a
        /// module that owns Texture and Scratch gets both blocks.
        /// </summary>
        private bool CopyParameters(AesthetixParameterGroups groups, MeasurementParametersJsonData source, bool onlyMissing)
        {
            var changed = false;

            if (groups.HasFlag(AesthetixParameterGroups.Texture))
            {
                WatershedThreshold = CopyValue(WatershedThreshold, source.WatershedThreshold, onlyMissing, ref changed);
                WatershedMorphology = CopyValue(WatershedMorphology, source.WatershedMorphology, onlyMissing, ref changed);
                WatershedSelectionPercent = CopyValue(WatershedSelectionPercent, source.WatershedSelectionPercent, onlyMissing, ref changed);
                // IsWatershedMapInverted cannot hold an unset value, so it is copied only when
                // overwriting and only when the source gives a value.
                if (!onlyMissing && source.InvertMap.HasValue)
                {
                    IsWatershedMapInverted = source.InvertMap.Value;
                    changed = true;
                }

                // The crop is stored as Clone returns it, not as the source's own object. A null
                // crop in source gives a null incoming value, which keeps the current crop.
                AltitudeCrop = CopyValue(AltitudeCrop, source.AltitudeCrop?.Clone(), onlyMissing, ref changed);
            }

            if (groups.HasFlag(AesthetixParameterGroups.Scratch))
            {
                ScratchSelection = CopyValue(ScratchSelection, source.ScratchSelection, onlyMissing, ref changed);
                ScratchSensitivity = CopyValue(ScratchSensitivity, source.ScratchSensitivity, onlyMissing, ref changed);
                SpotRadius = CopyValue(SpotRadius, source.SpotRadius, onlyMissing, ref changed);
            }

            // Cross-cut and drill settings are whole objects, each taken from a Clone result in a
            // single step.
            if (groups.HasFlag(AesthetixParameterGroups.CrossCut))
                CrossCutParameters = CopyValue(CrossCutParameters, source.CrossCutParameters?.Clone(), onlyMissing, ref changed);

            // The Drill group covers only BoringThicknessParameters; SpotRadius, which
            // SetMeasurementParameters lists under the drill module, is copied in the Scratch
            // block above.
            if (groups.HasFlag(AesthetixParameterGroups.Drill))
                BoringThicknessParameters = CopyValue(BoringThicknessParameters, source.BoringThicknessParameters?.Clone(), onlyMissing, ref changed);

            return changed;
        }

        /// <summary>
        /// Sends, as a BSON PHASE_SHIFT_REQUEST, which cameras run and whether each uses auto
        /// exposure. OnLiveViewStateChanged calls it right after starting the display.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void Configure_Device_Live_View()
        {
            using (var stream = new MemoryStream())
            {
                using (var bDataWriter = new Newtonsoft.Json.Bson.BsonDataWriter(stream))
                {
                    new JsonSerializer().Serialize(bDataWriter, new LiveViewJsonData
                    {
                        IsAspecCameraRunning = IsAspecCameraRunning,
                        IsSpecCameraRunning = IsSpecCameraRunning,
                        IsAspecAutoExposureEnabled = IsAspecAutoExposureEnabled,
                        IsSpecAutoExposureEnabled = IsSpecAutoExposureEnabled
                    });
                }

                Communications.Send_Data(COMMAND.PHASE_SHIFT_REQUEST, SUBTYPE.PARAMETERS, stream.ToArray());
            }
        }

        /// <summary>
        /// Marks the next result as a recalculation, replaces LastAesthetixResult with a shell
        /// built from it using the current AltitudeCrop, and asks the kernel to update. It then
        /// blocks for up to 30 s until DeviceBusy reads false, and ends at once if it already does.
        /// On timeout it shows an error and clears IsRecalculation and DeviceBusy, so later
        /// commands are not left waiting.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void RecalculateTextureResult(object obj)
        {
            Communications.IsRecalculation = true;
            Communications.LastAesthetixResult =
                Communications.LastAesthetixResult.CreateRecalculationShell(AltitudeCrop);
            Communications.Send_Data(COMMAND.MEASUREMENT_REQUEST, SUBTYPE.UPDATE, "");

            if (!SpinWait.SpinUntil(() => !DeviceBusy, 30000))
            {
                Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Receive_Result",
                    MessageBoxImage.Error);
                Communications.IsRecalculation = false;
                DeviceBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow as RecalculateTextureResult, but the shell gets no crop; the wait
        /// is 30 s.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void RecalculateScratchResult(object obj)
        {
            Communications.IsRecalculation = true;
            Communications.LastAesthetixResult = Communications.LastAesthetixResult.CreateRecalculationShell(null);
            Communications.Send_Data(COMMAND.MEASUREMENT_REQUEST, SUBTYPE.UPDATE, "");

            if (!SpinWait.SpinUntil(() => !DeviceBusy, 30000))
            {
                Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Receive_Result",
                    MessageBoxImage.Error);
                Communications.IsRecalculation = false;
                DeviceBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow with no crop and a 5 s wait.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void RecalculateCrossCutResult(object obj)
        {
            Communications.IsRecalculation = true;
            Communications.LastAesthetixResult = Communications.LastAesthetixResult.CreateRecalculationShell(null);
            Communications.Send_Data(COMMAND.MEASUREMENT_REQUEST, SUBTYPE.UPDATE, "");

            if (!SpinWait.SpinUntil(() => !DeviceBusy, 5000))
            {
                Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Receive_Result",
                    MessageBoxImage.Error);
                Communications.IsRecalculation = false;
                DeviceBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow with no crop and a 5 s wait.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        private void RecalculateBoringThicknessResult(object obj)
        {
            Communications.IsRecalculation = true;
            Communications.LastAesthetixResult = Communications.LastAesthetixResult.CreateRecalculationShell(null);
            Communications.Send_Data(COMMAND.MEASUREMENT_REQUEST, SUBTYPE.UPDATE, "");

            if (!SpinWait.SpinUntil(() => !DeviceBusy, 5000))
            {
                Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Receive_Result",
                    MessageBoxImage.Error);
                Communications.IsRecalculation = false;
                DeviceBusy = false;
            }
        }
        
        /// <summary>
        /// Builds an Led whose Id is the enum number as text: AspecRingAll gives "10" and Specular
        /// gives "0". It runs the Led through SendLedStateCommand rather than calling SendLedState
        /// directly.
        /// </summary>
        public void SwitchLedById(LedNames ledId, bool state)
        {
            var led = new Led
            {
                Id = ((int)ledId).ToString(),
                IsOn = state
            };
            SendLedStateCommand.Execute(led);
        }

        public void AllRingLedsSwitch(bool state)
        {
            SwitchLedById(LedNames.AspecRingAll, state);
        }

        public void SpecLedSwitch(bool state)
        {
            SwitchLedById(AesthetixDevice.LedNames.Specular, state);
        }

        /// <summary>
        /// Sends four separate commands in this order: the whole ring, the specular LED, the line
        /// and the spot. The individual ring LEDs are not switched one by one.
        /// </summary>
        public void AllLedsSwitch(bool state)
        {
            SwitchLedById(AesthetixDevice.LedNames.AspecRingAll, state);
            SwitchLedById(AesthetixDevice.LedNames.Specular, state);
            SwitchLedById(AesthetixDevice.LedNames.AspecLine, state);
            SwitchLedById(AesthetixDevice.LedNames.AspecSpot, state);
        }

        /// <summary>
        /// Returns true when the device can be used. In test mode it fills fixed identity values
        /// and returns at once. Otherwise a failed start or connection returns false. A kernel that
        /// never reports during the licence check also counts as success, and only a report of
        /// connected hardware without a licence leads to the single repair attempt.
        /// </summary>
        public async Task<bool> InitializeDevice()
        {
            if (TestBackend.IsEnabled)
            {
                Name = "Aesthetix Test Name";
                SerialNumber = "Aesthetix Test SN";
                HardwareId = "Aesthetix Test Hw ID";
                // The simulated kernel reports its instrument at once, connected and online
                IsHardwareConnected = true;
                NetworkStatus = StatusMessage.Online;
                Initialised = true;
                return true;
            }

            if (!await StartKernelAndConnect())
            {
                return false;
            }

            if (!await KernelReportsMissingLicence())
            {
                return true;
            }

            return await TryRepairLicenceAndReconnect();
        }

        /// <summary>
        /// Used by the first start and by the restart in TryRepairLicenceAndReconnect. It returns
        /// false if the kernel fails to start or communications cannot open. Otherwise it requests
        /// a full status and applies the user's Surface Brilliance module setup when one is
        /// configured.
        /// </summary>
        private async Task<bool> StartKernelAndConnect()
        {
            // With auto start disabled no kernel is launched, and KernelProcess is not set here.
            // The dialog asks for a manual start before connecting.
            if (AppService.Instance.IsAesthetixKernelAutoStartEnabled)
            {
                await PrepareHalconLicence();

                if (!await KernelStartUp())
                {
                    return false;
                }
            }
            else
            {
                Resolve<IDialogService>().ShowMessageBox("LOC_Warning",
                    "Aesthetix Kernel auto start is disabled, to continue please manually start a kernel instance and make sure it is ready for communications before clicking OK.",
                    MessageBoxImage.Warning);
            }

            // Runs in both branches, so with auto start off it connects to whatever kernel is
            // listening on the current ports.
            if (!await Communications.Start_Communications())
            {
                return false;
            }

            // Cleared before the status request, so a true value seen later cannot be one left
            // over from before this connection.
            Initialised = false;
            Communications.Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.FULL_STATUS, "");
            Communications.Send_Data(COMMAND.HARDWARE_REQUEST, SUBTYPE.PERIOD, "software"u8.ToArray()); // magic value for version, no need to define an extra enum member for this

            // Runs only with a signed-in user. The module looked up is the one named
            // SurfaceBrilliance, and nothing is sent if the user has no configuration for it.
            if (UserService.Instance.CurrentUser is not null)
            {
                var userConfiguredModule = UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser, _moduleService.GetModuleByName(_moduleService.GetModuleName(AesthetixModuleNames.SurfaceBrilliance)));
                if (userConfiguredModule is not null)
                {
                    ConfigureDeviceForModule(userConfiguredModule);
                }
            }

            return true;
        }

        /// <summary>
        /// Prepares the Halcon licence store before the Aesthetix kernel is launched.
        /// Seeds the store from the installation folder once there is nothing stored yet,
        /// then waits for a refresh that is already running.
        /// </summary>
        private static async Task PrepareHalconLicence()
        {
            // Seeding uses the same root folder that KernelStartUp passes as HALCONROOT.
            var licenceStore = Resolve<HardwareLicenceStore>();
            licenceStore.SeedFromInstallation(ResolveHalconRoot());

            // Let a run-once refresh that has already been started finish first, so the
            // kernel (and every camera) starts against one, complete licence set.
            await licenceStore.WaitForRefresh(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// The kernel tells us whether it accepted the hardware licence, so check that
        /// instead of the registry. The licence is known by the time it has broadcast
        /// its hardware report. Returns false if the kernel does not report in time, so
        /// that path falls through to the existing timeout handling.
        /// </summary>
        private async Task<bool> KernelReportsMissingLicence()
        {
            // Polls every 50 ms for up to 10 s. Example: if Initialised turns true after 1.2 s
            // with IsHardwareConnected true and Licence false, the result is true. If hardware is
            // not connected, the result is false whatever Licence says.
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(10);
            while (!Initialised)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }

                await Task.Delay(50);
            }

            return IsHardwareConnected && !Licence;
        }

        /// <summary>
        /// The kernel has rejected its hardware licence. Once only per run, download
        /// the current licence for this instrument and restart the kernel with it.
        /// Because the licence path is fixed at kernel start, the restart is the part
        /// that makes a freshly downloaded licence usable.
        /// </summary>
        private async Task<bool> TryRepairLicenceAndReconnect()
        {
            // A second rejection in the same run ends with an error dialog instead of another
            // download.
            if (_licenceRefreshAttempted)
            {
                RLog.Error("The Aesthetix kernel still reports no hardware licence after a refresh.");
                _dialogService.ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Aesthetix_Licence_Rejected",
                    MessageIcons.Cancel);
                return false;
            }

            // Set before the download, so a failure below still counts as the one attempt.
            _licenceRefreshAttempted = true;

            RLog.Warning("The Aesthetix kernel reports no hardware licence. Downloading the current licence and restarting the kernel.");

            var refreshed = await Resolve<HardwareLicenceStore>().Refresh();
            if (!refreshed)
            {
                _dialogService.ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Aesthetix_Licence_Download_Failed",
                    MessageIcons.Cancel);
                return false;
            }

            // KernelStartUp reads HALCON_LICENSE_FILE from the store when it launches, so a
            // downloaded file reaches only a newly launched kernel.
            await StopKernel();

            if (!await StartKernelAndConnect())
            {
                return false;
            }

            // A timeout here counts as success, as it does in InitializeDevice.
            if (await KernelReportsMissingLicence())
            {
                RLog.Error("The Aesthetix kernel rejected the freshly downloaded hardware licence. This instrument is not covered by it.");
                _dialogService.ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Aesthetix_Licence_Rejected",
                    MessageIcons.Cancel);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the running kernel so it can be started again with a new command line.
        /// </summary>
        private async Task StopKernel()
        {
            // A failure to stop the threads is logged and does not prevent the restart.
            try
            {
                await Communications.Stop_Communications(true);
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Stopping the Aesthetix communication threads before the kernel restart failed.");
            }

            // Waits up to 10 s, in 100 ms steps, for the process to exit. A null KernelProcess
            // skips the wait.
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(10);
            while (KernelProcess is { HasExited: false } && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
            }

            try
            {
                // Kill can throw, for example if the process exits between the check and the call;
                // that is logged and the method carries on.
                if (KernelProcess is { HasExited: false })
                {
                    RLog.Warning("The Aesthetix kernel did not exit on request. Killing it before the restart.");
                    KernelProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Killing the Aesthetix kernel before the restart failed.");
            }

            // Set whatever happened above, so ShutdownCompleted reports true afterwards.
            KernelClosed = true;
        }

        /// <summary>
        /// The Halcon root folder. It holds the Halcon library folder and the h-id file
        /// that carries the installed hardware licence, whatever the facility is called.
        /// </summary>
        private static string ResolveHalconRoot()
        {
            // Looks in the lib folder beside the running executable and returns the first
            // subfolder holding an h-id file, or the lib folder itself if none does.
            // Directory.GetDirectories does not guarantee an order, so with several matching
            // folders the choice is not fixed.
            var installLibRoot = Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), "lib");
            if (!Directory.Exists(installLibRoot))
            {
                // No Halcon installation: the kernel start fails on its own and says so
                return installLibRoot;
            }

            // Derive the path from whatever "HDevelopXX" folder is in ".../lib/".
            foreach (var dir in Directory.GetDirectories(installLibRoot))
            {
                if (File.Exists(Path.Combine(dir, "h-id")))
                {
                    return dir;
                }
            }

            return installLibRoot;
        }

        /// <summary>
        /// Sends a hardware RESET with no payload. Unlike Calibrate_Cell, it does not wait for the
        /// device.
        /// </summary>
        public void ResetCameras()
        {
            Communications.Send_Data(COMMAND.HARDWARE_REQUEST, SUBTYPE.RESET, "");
        }

        /// <summary>
        /// Turns the module's active metric IDs into flags on one AesthetixMetricIdsJson, sends it,
        /// and records the IDs as CurrentMetricIDs after the send. A duplicate ID just sets the
        /// same flag again, and IDs without a case below are ignored.
        /// </summary>
        public void ConfigureDeviceForModule(UserConfiguredAesthetixModule userConfiguredModule)
        {
            var activeMetrics = userConfiguredModule.ActiveMetricIds;
            CurrentModule = userConfiguredModule.Module;
            var measurementRequestJson = new AesthetixMetricIdsJson();
            foreach (var metricId in activeMetrics)
            {
                switch (metricId)
                {
                    case AesthetixMetricIds.Bloom:
                        measurementRequestJson.Bloom = true;
                        break;
                    case AesthetixMetricIds.Cell:
                        measurementRequestJson.Cell = true;
                        break;
                    case AesthetixMetricIds.ContrastHaze:
                        measurementRequestJson.Contrast = true;
                        break;
                    // Cross-cut is the one metric that sets two flags.
                    case AesthetixMetricIds.CrossCut:
                        measurementRequestJson.CrossCut = true;
                        measurementRequestJson.CrossCutMultiLed = true;
                        break;
                    case AesthetixMetricIds.Gloss:
                        measurementRequestJson.Gloss = true;
                        break;
                    case AesthetixMetricIds.Grit:
                        measurementRequestJson.Grit = true;
                        break;
                    case AesthetixMetricIds.Haze:
                        measurementRequestJson.Haze = true;
                        break;
                    case AesthetixMetricIds.PciWaviness:
                        measurementRequestJson.PciWaviness = true;
                        break;
                    case AesthetixMetricIds.Roughness:
                        measurementRequestJson.Roughness = true;
                        break;
                    case AesthetixMetricIds.ScratchLinear:
                        measurementRequestJson.ScratchLinear = true;
                        break;
                    case AesthetixMetricIds.ScratchRadial:
                        measurementRequestJson.ScratchRadial = true;
                        break;
                    case AesthetixMetricIds.Sharpness:
                        measurementRequestJson.Sharpness = true;
                        break;
                    case AesthetixMetricIds.Sparkle:
                        measurementRequestJson.Sparkle = true;
                        break;
                    case AesthetixMetricIds.Spot:
                        measurementRequestJson.Spot = true;
                        break;
                    case AesthetixMetricIds.Surface:
                        measurementRequestJson.SurfaceImage = true;
                        break;
                    case AesthetixMetricIds.Tension:
                        measurementRequestJson.Tension = true;
                        break;
                    case AesthetixMetricIds.VisualContrast:
                        measurementRequestJson.VisualContrast = true;
                        break;
                    case AesthetixMetricIds.VisualGloss:
                        measurementRequestJson.VisualGloss = true;
                        break;
                    case AesthetixMetricIds.VisualHaze:
                        measurementRequestJson.VisualHaze = true;
                        break;
                    case AesthetixMetricIds.Waviness:
                        measurementRequestJson.Waviness = true;
                        break;
                    case AesthetixMetricIds.Drill:
                        measurementRequestJson.Drill = true;
                        break;
                    case AesthetixMetricIds.MicroPeaks:
                        measurementRequestJson.MicroPeaks = true;
                        break;
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (Newtonsoft.Json.Bson.BsonDataWriter bSonDataWriter =
                       new Newtonsoft.Json.Bson.BsonDataWriter(ms))
                {
                    new JsonSerializer().Serialize(bSonDataWriter, measurementRequestJson);
                }

                // Sends command data in BSON format
                Communications.Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.PARAMETERS, ms.ToArray());
                CurrentMetricIDs = activeMetrics;
            }
        }

        /// <summary>
        /// Returns a Task but runs synchronously, blocking the calling thread in 300 ms sleeps. The
        /// wait ends when the kernel prints its stage 3 line, reports an error, exits, or stays
        /// silent for 60 s. Before returning it sets NetworkStatus to Online or Error, and any
        /// exception ends in false with NetworkStatus Error.
        /// </summary>
        private Task<bool> KernelStartUp()
        {
            try
            {
                // Both flags are captured by the output callbacks, which can change them while the
                // loop below reads them.
                var kernelStartUp = true;
                var kernelError = false;
                var stopwatch = Stopwatch.StartNew();

                var halconRoot = ResolveHalconRoot();
                var kernelFolder = Path.Combine(AppContext.BaseDirectory, "Aesthetix_Kernel", "bin");
                var exe = Path.Combine(kernelFolder, "Aesthetix.exe");
                var defaultLogFilePath = AppService.Instance.LogFilename;
                const string kernelToken = "ae.log";
                // The kernel log path is the app log path with ae.log replaced by a name carrying
                // the current UTC ticks, so each launch gets its own file: "...\ae.log" becomes
                // "...\aex-kernel-<ticks>.log". If the app log name does not contain ae.log,
                // Replace leaves the path unchanged.
                var uniqueKernelLogFileName = $"aex-kernel-{DateTimeOffset.UtcNow.Ticks}.log";
                var logFilepath = defaultLogFilePath.Replace(kernelToken, uniqueKernelLogFileName);

                // Reserve the ports passed to the kernel up front so launching it cannot race
                // another loopback listener, which left it exiting during startup.
                var portReservation = Resolve<IFreePortService>().ReserveLoopbackPorts(
                    new[] { 45681, 45680 });

                // On failure no process is started, and NetworkStatus Error feeds into Status
                // through its change hook.
                if (!portReservation.Success)
                {
                    RLog.Error("Unable to open a TCP port for the Aesthetix Kernel:\n" + portReservation.FailureDetails);
                    _dialogService.ShowMessageBox(
                        "LOC_Error",
                        "LOC_Error_Kernel_Port_Unavailable",
                        new[] { portReservation.FailureDetails },
                        MessageIcons.Cancel);
                    NetworkStatus = StatusMessage.Error;
                    return Task.FromResult(false);
                }

                // A fallback port is only logged; the kernel still starts on whatever port was
                // assigned.
                foreach (var selection in portReservation.Ports)
                {
                    if (!selection.IsPreferredPort)
                    {
                        RLog.Warning(
                            "Preferred Aesthetix Kernel port {SelectionPreferredPort} is unavailable, using system-assigned port {SelectionPort} instead. {SelectionPreferredPortConflict}",
                            selection.PreferredPort,
                            selection.Port,
                            selection.PreferredPortConflict);
                    }
                }

                // The first reserved entry becomes the main port and the second the live-view
                // image port. Both are stored on Communications before it connects, and Port shows
                // the main one.
                var mainPort = portReservation.Ports[0].Port;
                var imagePort = portReservation.Ports[1].Port;
                Communications.KernelMainPort = mainPort;
                Communications.KernelImagePort = imagePort;
                Port = mainPort.ToString();
                var args =
                    $"-p password -s \"{AppService.SettingsPath}\" -e \"{logFilepath}\" " +
                    $"--bind 127.0.0.1:{mainPort} " +
                    $"--bind_live_view 127.0.0.1:{imagePort}";

                // Halcon locates the licence via HALCONROOT, and HALCONARCH is also
                // required by the Halcon runtime.
                var halconEnv = new Dictionary<string, string>
                {
                    ["HALCONROOT"] = halconRoot,
                    ["HALCONARCH"] = "x64-win64",
                    ["PATH"] = Path.Combine(halconRoot, "bin", "x64-win64")
                };

                // Without a stored licence the variable is not set, and only the root folder
                // points the kernel at a licence.
                var licenceStore = Resolve<HardwareLicenceStore>();
                if (licenceStore.HasLicence)
                {
                    halconEnv["HALCON_LICENSE_FILE"] = licenceStore.LicenceFile;
                }
                else
                {
                    RLog.Warning(
                        "No hardware licence in {LicenceStoreLicenceDirectory}. Leaving Aesthetix Kernel to find the installed licence itself.",
                        licenceStore.LicenceDirectory);
                }

                // Cleared before launch so that error output during startup is acted on, and so
                // the Exited handler can mark a later exit.
                KernelClosed = false;
                var processesService = Resolve<IProcessesService>();
                // The first callback tracks startup stages from each output line. The second
                // treats any non-empty line as fatal and kills the kernel.
                KernelProcess = processesService.StartProcess(exe, args, kernelFolder, halconEnv, true,
                    data =>
                    {
                        // Restarted on every line, so the 60 s limit below counts from the last
                        // line the kernel printed, not from launch. A kernel that prints every 10
                        // s never times out.
                        stopwatch.Restart();

                        if (data.Contains("STAGE 1"))
                        {
                            KernelStage = "Stage 1: Starting";
                        }

                        // Stopping the stopwatch freezes the elapsed time, so the timeout cannot
                        // fire until another line restarts it.
                        if (data.Contains("force opening camera"))
                        {
                            RLog.Error("Kernel is force opening a camera.");
                            stopwatch.Stop();
                        }

                        if (data.Contains("STAGE 2"))
                        {
                            KernelStage = "Stage 2: Hardware Initialized";
                        }

                        // Only this exact marker ends the wait with success; the stage 1 and stage
                        // 2 markers just update KernelStage.
                        if (data.Contains("STAGE 3 :: COMMS READY"))
                        {
                            KernelStage = "Stage 3: Communications Ready";
                            kernelStartUp = false;
                        }
                    },
                    data =>
                    {
                        // Once KernelClosed is set, for example by StopKernel or by the Exited
                        // handler, error output no longer marks a failure or kills the process.
                        if (KernelClosed || string.IsNullOrEmpty(data)) return;

                        RLog.Error("Aesthetix error data received: " + data);
                        kernelError = true;
                        KernelProcess?.Kill();
                    });

                // Marks the kernel as closed when the process exits; both the startup loop and
                // ShutdownCompleted read this flag.
                KernelProcess.Exited += (_, _) => { KernelClosed = true; };
                var lastKernelStage = "";

                // Wait for the Kernel to start up
                while (kernelStartUp && !kernelError)
                {
                    // Logs each stage once, when the polled value differs from the last one
                    // logged. A stage that is replaced within one 300 ms sleep is never logged.
                    if (KernelStage != lastKernelStage)
                    {
                        RLog.Info("Aesthetix Kernel: " + KernelStage);
                        lastKernelStage = KernelStage;
                    }
                    Thread.Sleep(300);

                    // The kernel is our process; one that exits is not going to broadcast
                    // a communications-ready stage, so stop waiting for one.
                    if (KernelClosed)
                    {
                        RLog.Info("Aesthetix Kernel process exited during startup; aborting wait.");
                        kernelError = true;
                        break;
                    }

                    // Example: the kernel prints stage 2 and then nothing more. About 60 s after
                    // that line this check fires, and the start is reported as failed.
                    if (stopwatch.ElapsedMilliseconds >= 60000)
                    {
                        RLog.Error($"Kernel start timeout after {stopwatch.ElapsedMilliseconds}ms");
                        kernelError = true;
                        break;
                    }
                }

                stopwatch.Stop();
                if (kernelError)
                {
                    RLog.Warning($"Kernel start aborted after {stopwatch.ElapsedMilliseconds}ms");
                }
                else
                {
                    RLog.Info($"Kernel started successfully in {stopwatch.ElapsedMilliseconds}ms");
                }

                // Setting NetworkStatus here fires its change hook, so Status is recomputed before
                // the method returns.
                NetworkStatus = kernelError ? StatusMessage.Error : StatusMessage.Online;
                return Task.FromResult(!kernelError);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Failed to start Aesthetix Kernel.");
                NetworkStatus = StatusMessage.Error;
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Stops communications and then sets the two statuses. Each change recomputes Status,
        /// which ends as Offline unless another part reports Error.
        /// </summary>
        [Log]
        public override async Task Shutdown()
        {
            await Communications.Stop_Communications(true);
            HardwareStatus = StatusMessage.None; // To be consumed by the GUI as a kernel shutdown confirmation.
            NetworkStatus = StatusMessage.Disconnected;
        }

        /// <summary>
        /// The seven hooks below all recompute Status in the same way. Generated setters call them
        /// only when the value actually changes.
        /// </summary>
        partial void OnColorCalibrationStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnGlossCalibrationStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnImageCalibrationStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnCameraStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnLicenceStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnNetworkStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        partial void OnHardwareStatusChanged(StatusMessage value)
        {
            UpdateDeviceStatusFromAllParts();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the send on the UI thread and blocks the caller until it
        /// finishes, so subscribers can touch UI objects even when the flag changes on another
        /// thread.
        /// </summary>
        partial void OnIsAutoExposureRunningChanged(bool value)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                StrongReferenceMessenger.Default.Send(new AutoExposureStateMessage(value));
            });
        }

        /// <summary>
        /// Each change sends the new time to the kernel. Setting the same value again sends
        /// nothing, because the generated setter skips equal values.
        /// </summary>
        partial void OnSpecIntegrationTimeChanged(int value)
        {
            SetSpecIntegrationTime(value);
        }

        partial void OnAspecIntegrationTimeChanged(int value)
        {
            SetAspecIntegrationTime(value);
        }

        /// <summary>
        /// Both images are cleared first, so no frame from an earlier session stays on screen.
        /// </summary>
        partial void OnLiveViewStateChanged(bool value)
        {
            ImageSourceAspec = null;
            ImageSourceSpec = null;
            if (value)
            {
                // Starting awaits a frame only from cameras that are running, and turns auto
                // exposure off before the configuration is sent. The configuration sent after the
                // display request therefore carries auto exposure off.
                IsAwaitingAspecFrame = IsAspecCameraRunning;
                IsAwaitingSpecFrame = IsSpecCameraRunning;
                IsAspecAutoExposureEnabled = false;
                IsSpecAutoExposureEnabled = false;
                Communications.Send_Data(COMMAND.DISPLAY_REQUEST, SUBTYPE.START, "");
                Configure_Device_Live_View();
                return;
            }

            // Stopping clears the frame waits and tells the kernel to stop the display; the camera
            // and exposure flags are left as they are.
            IsAwaitingAspecFrame = false;
            IsAwaitingSpecFrame = false;
            Communications.Send_Data(COMMAND.DISPLAY_REQUEST, SUBTYPE.STOP, "");
        }

        /// <summary>
        /// Chains into OnHardwareStatusChanged, so a hardware report also updates Status.
        /// </summary>
        partial void OnIsHardwareConnectedChanged(bool value)
        {
            HardwareStatus = value ? StatusMessage.Connected : StatusMessage.Disconnected;
        }

        partial void OnLicenceChanged(bool value)
        {
            LicenceStatus = value ? StatusMessage.Valid : StatusMessage.Invalid;
        }

        /// <summary>
        /// Id holds the LedNames number as text, as built by SwitchLedById.
        /// </summary>
        public struct Led
        {
            public string Id;
            public bool IsOn;
        }

        /// <summary>
        /// The values match the numbers in the LED JSON keys; for example, AspecRingAt0 is 6 and
        /// LED_6 holds its state. AllRingLedsSwitch and AllLedsSwitch use AspecRingAll for the
        /// ring.
        /// </summary>
        public enum LedNames
        {
            Specular = 0,
            AspecRingAt60 = 1,
            AspecRingAt120 = 2,
            AspecRingAt180 = 3,
            AspecRingAt240 = 4,
            AspecRingAt300 = 5,
            AspecRingAt0 = 6,
            AspecLine = 7,
            AspecSpot = 8,
            AspecRingAll = 10
        }
    }
}
