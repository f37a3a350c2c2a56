/*
 * Backs a device manager panel: it lists favourite devices held by the shared DeviceService, lets
 * the user discover, add, remove, inspect and connect devices, and moves between pages by setting
 * CurrentDisplay. Device state lives in the DeviceService, NavigationService and CommsService
 * singletons; this class reads through to them and relays their PropertyChanged events, so it must
 * be disposed to unsubscribe. Connecting runs ConnectToAvailableDevice, then ConnectDevice, which
 * disconnects the current device, picks connection parameters by type, connects through
 * CommsService on a worker thread and binds the SDK object; the device then becomes CurrentDevice,
 * the view navigates, and CloseRequested fires. ID devices carry a JSON configuration kept per
 * type and serial in the app's ID config folder; importing copies the chosen file there and loads
 * it into the connected SDK device, and each later connection reapplies the stored file.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using AppearanceElementsApp.Base;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Tams.Business;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.Sdk.Devices.Id.Business.AcquisitionStrategies;
using Microsoft.Win32;

namespace AppearanceElementsApp.UI.User_Controls.DeviceManager;

public partial class DeviceManagerControlViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Resolved from the container when each instance is constructed; the localization service is
    /// static, so it is resolved once when the type is first used.
    /// </summary>
    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
    private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();
    private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
    
    // Device Manager variables
    public ObservableObject CurrentSubViewModel => NavigationService.Instance.CurrentSubViewModel;
    /// <summary>
    /// These pass-through properties have no backing state here; the view only sees their changes
    /// because DevService_PropertyChanged raises them again under the same names.
    /// </summary>
    public DeviceBase CurrentDevice => DeviceService.Instance.CurrentDevice;
    public ObservableCollection<DeviceBase> FavouriteDeviceList => DeviceService.Instance.FavouriteDeviceList;
    public bool IsFavouriteDeviceListRefreshing => DeviceService.Instance.IsFavouriteDeviceListRefreshing;
    public bool IsAesthetixListRefreshing => DeviceService.Instance.IsAesthetixRefreshing;
    public bool IsIdListRefreshing => DeviceService.Instance.IsIdRefreshing;
    /// <summary>
    /// Derived from both refresh flags, so it never raises its own change; the relay raises IsBusy
    /// whenever either flag changes. DeviceBrowserReturn uses it to block leaving a page while
    /// discovery runs.
    /// </summary>
    public bool IsBusy => IsAesthetixListRefreshing || IsIdListRefreshing;
    
    /// <summary>
    /// The toolkit source generator turns each annotated field into a public property (for example
    /// IsDeviceInfoOpen) that raises PropertyChanged on set.
    /// </summary>
    [ObservableProperty]
    private bool _isAddDeviceSerialNumberVisible;
    /// <summary>
    /// Set to white after a serial passes validation and to red after it fails in
    /// AddTamsDeviceManually; it stays null until the first attempt.
    /// </summary>
    [ObservableProperty]
    private SolidColorBrush _serialValid;
    [ObservableProperty]
    private bool _isDeviceInfoOpen;
    [ObservableProperty]
    private bool _isViewerOptionsOpen;
    [ObservableProperty]
    private string _deviceSerial;
    [ObservableProperty]
    private DeviceBase _deviceInformation;
    [ObservableProperty]
    private AesthetixDevice _selectedAesthetixDevice;
    [ObservableProperty]
    private DisplayType _currentDisplay = DisplayType.Available;
    /// <summary>
    /// Each instance gets its own collection, seeded with an Aesthetix placeholder whose
    /// SerialNumber doubles as its display label; the constructor appends a Tams entry when
    /// licensed.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DeviceBase> _availableViewerDevices = 
        [
            new AesthetixDevice()
            {
                SerialNumber = "Aesthetix",
            }
        ];
    /// <summary>
    /// Same seed as the viewer list, but the constructor also appends one entry per ID type, so
    /// only configuration can reach the ID pages.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DeviceBase> _availableConfigDevices = 
        [
            new AesthetixDevice()
            {
                SerialNumber = "Aesthetix",
            }
        ];
    /// <summary>
    /// Filled by the Discover commands, and each one clears its list first so a repeated discovery
    /// replaces results rather than adding to them.
    /// </summary>
    public ObservableCollection<AesthetixDevice> AesthetixDeviceList { get; } = [];
    public ObservableCollection<IdDeviceAdaptor> IdDeviceList { get; } = [];
    
    /// <summary>
    /// Raised only after a successful connection or a confirmed viewer switch, so the host can
    /// close the panel once navigation has happened.
    /// </summary>
    public event EventHandler CloseRequested;
    
    public DeviceManagerControlViewModel(bool refresh)
    {
        // Subscribes to singletons that outlive this object; Dispose must remove both handlers or
        // the singletons keep this instance alive and keep driving it.
        DeviceService.Instance.PropertyChanged += DevService_PropertyChanged;
        NavigationService.Instance.PropertyChanged += NavService_PropertyChanged;

        IsDeviceInfoOpen = false;

        // Tams entries are offered only when a stored licence has the Tams module id; with none,
        // both lists keep only the seeded Aesthetix entry and the ID entries below.
        if (_licenceService.GetStoredLicences(false).Item1.Any(l => l.ModuleId == TamsModuleIds.Tams.ToString()))
        {
            AvailableViewerDevices.Add(new TamsDeviceAdaptor()
            {
                SerialNumber = "Tams",
            });
            AvailableConfigDevices.Add(new TamsDeviceAdaptor()
            {
                SerialNumber = "Tams",
            });
        }

        // The ID instruments need no licence: each variant opens its connection screen (SelectedDeviceType)
        foreach (DeviceType idType in new[] { DeviceType.IdInline, DeviceType.IdMini, DeviceType.IdMock })
        {
            // The serial label is the enum name, for example "IdMini", which SelectedDeviceType
            // later maps to DisplayType.IdMini through the adaptor's Type.
            AvailableConfigDevices.Add(new IdDeviceAdaptor(idType) { SerialNumber = idType.ToString() });
        }

        if (refresh)
        {
            // Fire-and-forget, so the constructor returns before the refresh ends; InitialRefresh
            // logs any failure itself because no caller observes the task.
            _ = InitialRefresh();
        }
    }

    private async Task InitialRefresh()
    {
        try
        {
            await RefreshFavouriteDeviceList();
        }
        catch (Exception e)
        {
            RLog.Error(e, "Initial favourite device refresh failed.");
        }
    }

    private void OnCloseRequested()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
    
    [RelayCommand]
    [LogCommand]
    void ShowViewerOptions()
    {
        IsViewerOptionsOpen = true;
    }
    
    [RelayCommand]
    [LogCommand]
    void HideViewerOptions()
    {
        IsViewerOptionsOpen = false;
    }
    
    /// <summary>
    /// Invokes method to refresh Favourite Device List in DeviceService
    /// </summary>
    [RelayCommand]
    [LogCommand]
    async Task RefreshFavouriteDeviceList()
    {
        // Closes the info pane first, because the device it shows may no longer be in the
        // refreshed list.
        IsDeviceInfoOpen = false;
        await DeviceService.Instance.RefreshFavouriteDeviceList();
    }

    /// <summary>
    /// Remove the device from the Favourite device list
    /// </summary>
    /// <param name="device">A Device</param>
    [RelayCommand]
    [LogCommand]
    async Task RemoveFavouriteDevice(DeviceBase device)
    {
        await DeviceService.Instance.RemoveFavouriteDevice(device);

        // Reference comparison: the pane closes only when the removed object is the one on
        // display, but DeviceInformation itself is left set.
        if (DeviceInformation == device)
        {
            IsDeviceInfoOpen = false;
        }
    }

    /// <summary>
    /// Opens the device info
    /// </summary>
    /// <param name="device">A device</param>
    [RelayCommand]
    [LogCommand]
    void OpenDeviceInfo(DeviceBase device)
    {
        // Acts as a toggle: clicking the device already on display closes the pane and clears it,
        // and clicking any other device switches the pane to that device.
        if (IsDeviceInfoOpen && device == DeviceInformation)
        {
            IsDeviceInfoOpen = false;
            DeviceInformation = null;
        }
        else
        {
            IsDeviceInfoOpen = true;
            DeviceInformation = device;
        }
    }

    /// <summary>
    /// Connects to the available device from the favourite list
    /// </summary>
    /// <param name="device">A device</param>
    [RelayCommand]
    [LogCommand]
    async Task ConnectToAvailableDevice(DeviceBase device)
    {
        // Devices that are not Online are ignored with no feedback; a failed connect marks the
        // device Error so the list shows it, and on success LastUsed is stamped in UTC before the
        // device becomes current.
        if (Equals(device.Status, DeviceStatus.Online))
        {
            if (await ConnectDevice(device))
            {
                device.LastUsed = DateTime.UtcNow;
                DeviceService.Instance.CurrentDevice = device;
                NavigationService.Instance.NavigateToDeviceView(DeviceService.Instance.CurrentDevice);
                OnCloseRequested();
            }
            else
            {
                device.Status = DeviceStatus.Error;
            }
        }
    }

    /// <summary>
    /// Connects to the device from the connected viewer page
    /// </summary>
    /// <param name="device">A device</param>
    [RelayCommand]
    [LogCommand]
    void ConnectToViewerDevice(DeviceBase device)
    {
        if (device == null)
        {
            return;
        }

        // The confirmation text is the serial followed by the localized viewer word, for example
        // "Tams" plus that word; declining leaves everything unchanged.
        if (!_dialogService.ShowYesNoMessageBox("LOC_Confirm_Device_Selection", "LOC_Confirm_Device_Switch", device.SerialNumber + " " + _localizationService.GetStringFromKey("LOC_Viewer"))) return;
        
        // Unlike ConnectToAvailableDevice, this does not call ConnectDevice, so no hardware
        // connection is opened and the previous device is not disconnected.
        DeviceService.Instance.CurrentDevice = device;
        NavigationService.Instance.NavigateToDeviceView(device);
        OnCloseRequested();
    }

    /// <summary>
    /// Changes the current display to the device type page
    /// </summary>
    [RelayCommand]
    [LogCommand]
    void OpenDeviceTypePage()
    {
        CurrentDisplay = DisplayType.SelectType;
    }

    /// <summary>
    /// Changes to the specified device type selection menu
    /// </summary>
    /// <param name="device">A device</param>
    [RelayCommand]
    [LogCommand]
    void SelectedDeviceType(DeviceBase device)
    {
        // A null device reaches the default branch through the null-conditional, and Optimap is
        // accepted but leaves the page unchanged; only Aesthetix starts discovery, which runs
        // fire-and-forget while the page is already shown.
        switch (device?.Type)
        {
            case DeviceType.Optimap:
                break;
            case DeviceType.Aesthetix:
                CurrentDisplay = DisplayType.Aesthetix;
                _ = DiscoverAesthetixDevice();
                break;
            case DeviceType.Tams:
                CurrentDisplay = DisplayType.Tams;
                break;
            case DeviceType.IdInline:
                CurrentDisplay = DisplayType.IdInline;
                break;
            case DeviceType.IdMini:
                CurrentDisplay = DisplayType.IdMini;
                break;
            case DeviceType.IdMock:
                CurrentDisplay = DisplayType.IdMock;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Return from device selection to device management
    /// </summary>
    [RelayCommand]
    [LogCommand]
    void DeviceBrowserReturn()
    {
        if (IsBusy)
        {
            return;
        }
        // From the type list it goes back to the available list; from any other page, including
        // Available itself, it goes to the type list. For example, Aesthetix goes to SelectType,
        // then SelectType goes to Available.
        CurrentDisplay = CurrentDisplay == DisplayType.SelectType ? DisplayType.Available : DisplayType.SelectType;
    }
    
    [RelayCommand]
    [LogCommand]
    async Task DiscoverAesthetixDevice()
    {
        AesthetixDeviceList.Clear();
        AesthetixDevice discoveredDevice = await DeviceService.Instance.GetAvailableAesthetixDevice(true);
        // A found device is listed unless it is null, has the serial "AEX8000000", or is both
        // already a favourite and Online; a favourite that is not Online is listed again.
        if (discoveredDevice != null && !(FavouriteDeviceList.Any(favouriteDevice => favouriteDevice.SerialNumber == discoveredDevice?.SerialNumber) && discoveredDevice?.Status == DeviceStatus.Online) && discoveredDevice.SerialNumber != "AEX8000000")
        {
            AesthetixDeviceList.Add(discoveredDevice);
        }
    }

    /// <summary>
    /// Adds an Aesthetix device to the favourite device list
    /// </summary>
    /// <param name="aesthetixDevice">An Aesthetix device</param>
    [RelayCommand]
    [LogCommand]
    void AddAesthetixDevice(AesthetixDevice aesthetixDevice)
    {
        // The device leaves the discovery list once it is a favourite, and the panel returns to
        // the available list.
        DeviceService.Instance.AddFavouriteDevice(aesthetixDevice);
        AesthetixDeviceList.Remove(aesthetixDevice);
        CurrentDisplay = DisplayType.Available;
    }

    /// <summary>
    /// Adds a TAMS device to the favourite device list using the serial number entered
    /// </summary>
    [RelayCommand]
    [LogCommand]
    async Task AddTamsDeviceManually()
    {
        // DeviceSerialValidation returns the serial to use, or null when invalid; on success the
        // input box is cleared before the lookup, so even a later failed lookup needs the serial
        // retyped.
        string serial = DeviceService.Instance.DeviceSerialValidation(DeviceSerial);
        if (serial != null)
        {
            SerialValid = Brushes.White;
            DeviceSerial = "";
        }
        else
        {
            SerialValid = Brushes.Red;
            return;
        }
        // A serial already in the favourites stops here silently, with no lookup and no page
        // change.
        if (FavouriteDeviceList.Any(d => d.SerialNumber == serial))
        {
            return;
        }
        // The page returns to the available list only when the lookup reports success; on false
        // the user stays on the Tams page.
        if (await DeviceService.Instance.GetTamsDevice(serial))
        {
            CurrentDisplay = DisplayType.Available;
        }
    }

    /// <summary>
    /// Discovers ID Inline devices not in the favourite device list
    /// </summary>
    [RelayCommand]
    [LogCommand]
    async Task DiscoverIdInlineDevice()
    {
        IdDeviceList.Clear();
        // A null result is treated as no devices; any device whose serial matches a favourite is
        // filtered out.
        List<IdDeviceAdaptor> devices = await DeviceService.Instance.GetAvailableIdDevices(DeviceType.IdInline);
        if (devices != null)
        {
            foreach (var discoveredDevice in devices)
            {
                if (!FavouriteDeviceList.Any(favouriteDevice => favouriteDevice.SerialNumber == discoveredDevice?.SerialNumber))
                {
                    IdDeviceList.Add(discoveredDevice);
                }
            }
        }
    }
    
    /// <summary>
    /// Discovers ID Mini devices not in the favourite device list
    /// </summary>
    [RelayCommand]
    [LogCommand]
    async Task DiscoverIdMiniDevice()
    {
        IdDeviceList.Clear();
        List<IdDeviceAdaptor> devices = await DeviceService.Instance.GetAvailableIdDevices(DeviceType.IdMini);
        if (devices != null)
        {
            foreach (var discoveredDevice in devices)
            {
                if (!FavouriteDeviceList.Any(favouriteDevice => favouriteDevice.SerialNumber == discoveredDevice?.SerialNumber))
                {
                    IdDeviceList.Add(discoveredDevice);
                }
            }
        }
    }
    
    /// <summary>
    /// Discovers ID Mock devices not in the favourite device list
    /// </summary>
    [RelayCommand]
    [LogCommand]
    async Task DiscoverIdMockDevice()
    {
        IdDeviceList.Clear();
        List<IdDeviceAdaptor> devices = await DeviceService.Instance.GetAvailableIdDevices(DeviceType.IdMock);
        if (devices != null)
        {
            foreach (var discoveredDevice in devices)
            {
                if (!FavouriteDeviceList.Any(favouriteDevice => favouriteDevice.SerialNumber == discoveredDevice?.SerialNumber))
                {
                    IdDeviceList.Add(discoveredDevice);
                }
            }
        }
    }

    /// <summary>
    /// Adds an ID device to the favourite device list
    /// </summary>
    /// <param name="idDevice">An ID device</param>
    [RelayCommand]
    [LogCommand]
    async Task AddIdDevice(IdDeviceAdaptor idDevice)
    {
        // The device becomes a favourite only when ImportIdConfig returns 0, which needs a serial,
        // a chosen file and a connected SDK device; a cancelled dialog or failed import leaves it
        // in the discovery list.
        int importResult = await ImportIdConfig(idDevice);
        if (importResult == 0)
        {
            DeviceService.Instance.AddFavouriteDevice(idDevice);
            IdDeviceList.Remove(idDevice);
            CurrentDisplay = DisplayType.Available;
        }
    }
    
    [RelayCommand]
    [LogCommand]
    async Task ExportIdConfig(IdDeviceAdaptor idDevice)
    {
        // Without a serial there is no local file name to read or write, so the command does
        // nothing.
        if (string.IsNullOrWhiteSpace(idDevice.SerialNumber))
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Export ID configuration file",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            AddExtension = true,
            DefaultExt = ".json",
            FileName = $"{idDevice.Type}_{idDevice.SerialNumber}.json",
            OverwritePrompt = true
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // CreateDirectory does nothing when the folder exists, but the SDK export below writes
        // into it.
        Directory.CreateDirectory(AppService.IdConfigSettings);
        string configPath = GetIdConfigFilePath(idDevice.Type.GetValueOrDefault(), idDevice.SerialNumber);

        if (idDevice.SdkDevice != null)
        {
            // With a live SDK device the configuration is written twice, first refreshing the
            // local store and then to the user's chosen file.
            await idDevice.SdkDevice.ExportConfigurationAsync(configPath);
            await idDevice.SdkDevice.ExportConfigurationAsync(dialog.FileName);
        }
        else if (File.Exists(configPath))
        {
            // Without a connection, the last stored file is exported; overwrite is allowed because
            // the dialog already asked about overwriting.
            File.Copy(configPath, dialog.FileName, true);
        }
        else
        {
            RLog.Warning("No ID configuration available to export for " + idDevice.SerialNumber + ".");
        }
    }

    [RelayCommand]
    [LogCommand]
    async Task<int> ImportIdConfig(IdDeviceAdaptor idDevice)
    {
        if (string.IsNullOrWhiteSpace(idDevice.SerialNumber))
        {
            // Returns an int status: 0 means the configuration was stored and loaded into the
            // device, and -1 covers a missing serial, a cancelled dialog, no SDK device and a
            // failed import.
            return -1;
        }

        var dialog = new OpenFileDialog
        {
            Title = "Select ID configuration file",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        if (dialog.ShowDialog() != true)
        {
            return -1;
        }

        Directory.CreateDirectory(AppService.IdConfigSettings);
        string configPath = GetIdConfigFilePath(idDevice.Type.GetValueOrDefault(), idDevice.SerialNumber);
        // The chosen file is copied into the app's store before loading, replacing any earlier one
        // for the same type and serial, so ApplyIdConfigStateFromDisk can reapply it on later
        // connections.
        File.Copy(dialog.FileName, configPath, true);

        if (idDevice.SdkDevice != null)
        {
            try
            {
                await idDevice.SdkDevice.ImportConfigurationAsync(configPath);
            }
            catch (Exception e)
            {
                // A failed import shows the exception message and marks the configuration Error,
                // though the copied file stays on disk.
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Id_Config_Import_Failed", e.Message);
                idDevice.ConfigStatus = StatusMessage.Error;
                return -1;
            }

            idDevice.ConfigStatus = StatusMessage.OK;
            return 0;
        }

        // With no connected SDK device the file is stored but not loaded, and the caller treats it
        // as a failure.
        return -1;
    }

    /// <summary>
    /// Strips file-name-invalid characters from the serial and prefixes the enum name; for example
    /// IdMini with serial "AB:12" becomes "IdMini_AB12.json" in the ID config folder.
    /// </summary>
    private static string GetIdConfigFilePath(DeviceType deviceType, string serialNumber)
    {
        char[] invalidChars = Path.GetInvalidFileNameChars();
        string safeSerial = new string(serialNumber.Where(c => !invalidChars.Contains(c)).ToArray());
        string fileName = $"{deviceType}_{safeSerial}.json";
        return Path.Combine(AppService.IdConfigSettings, fileName);
    }

    /// <summary>
    /// Sets ConfigStatus to None when no stored file exists, Error when the serial is blank, no SDK
    /// device is bound or loading throws, and OK once the stored file loads; only OK returns 0.
    /// </summary>
    private async Task<int> ApplyIdConfigStateFromDisk(IdDeviceAdaptor idDevice)
    {
        if (string.IsNullOrWhiteSpace(idDevice.SerialNumber))
        {
            idDevice.ConfigStatus = StatusMessage.Error;
            return -1;
        }

        string configPath = GetIdConfigFilePath(idDevice.Type.GetValueOrDefault(), idDevice.SerialNumber);
        if (File.Exists(configPath))
        {
            try
            {
                if (idDevice.SdkDevice != null)
                {
                    await idDevice.SdkDevice.ImportConfigurationAsync(configPath);
                }
                else
                {
                    idDevice.ConfigStatus = StatusMessage.Error;
                    return -1;
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Id_Config_Import_Failed", e.Message);
                idDevice.ConfigStatus = StatusMessage.Error;
                return -1;
            }

            idDevice.ConfigStatus = StatusMessage.OK;
            return 0;
        }

        idDevice.ConfigStatus = StatusMessage.None;
        return -1;
    }

    /// <summary>
    /// Connects to a device returning the connection result
    /// </summary>
    /// <param name="device">A device</param>
    /// <returns>True if device is connected</returns>
    private async Task<bool> ConnectDevice(DeviceBase device)
    {
        // Only one device is kept connected: whatever is current is disconnected first, even when
        // connecting to the same device again.
        DeviceBase currentDevice = DeviceService.Instance.CurrentDevice;
        if (currentDevice != null)
        {
            await DisconnectDevice(currentDevice);
        }

        // Aesthetix needs no connection through CommsService, so it succeeds at once after the
        // previous device has been disconnected.
        if (device.Type == DeviceType.Aesthetix)
        {
            return true;
        }

        ConnectedDevice connectedDevice;
        // Each ID type picks its camera transport: Inline uses GigE Vision, Mini uses USB HID, and
        // Mock uses the mock transport; other types, such as Tams, connect with an empty parameter
        // list.
        List<DeviceOperationParameter> connectionParameters = device.Type switch
        {
            DeviceType.IdInline => new List<DeviceOperationParameter>
            {
                new DeviceOperationParameter
                {
                    Key = "connectionType",
                    Value = CameraConnectionType.GigEVision
                }
            },
            DeviceType.IdMini => new List<DeviceOperationParameter>
            {
                new DeviceOperationParameter
                {
                    Key = "connectionType",
                    Value = CameraConnectionType.UsbHid
                }
            },
            DeviceType.IdMock => new List<DeviceOperationParameter>
            {
                new DeviceOperationParameter
                {
                    Key = "connectionType",
                    Value = CameraConnectionType.Mock
                }
            },
            _ => []
        };

        try
        {
            // The connection runs through AsyncHelper.RunInThread; when CommsService has no device
            // manager the result is null, which the check below reports as a failure.
            connectedDevice = await AsyncHelper.RunInThread(async () =>
                CommsService.Instance.Devices == null
                    ? null
                    : await CommsService.Instance.Devices.ConnectDevice(device.Identifier, connectionParameters));
        }
        catch (Exception e)
        {
            RLog.Error(e, "Connecting to device " + device.SerialNumber + " failed.");
            return false;
        }

        if (connectedDevice == null)
        {
            return false;
        }

        // Binds the SDK object only when its runtime type matches the adaptor; any other pairing
        // still returns true without setting CommsService.ConnectedDevice.
        switch (device)
        {
            case IdDeviceAdaptor idDevice when connectedDevice is Jalsavo.Sdk.Devices.Id.Business.IdDevice idDeviceSdk:
                idDevice.SdkDevice = idDeviceSdk;
                idDevice.HardwareStatus = StatusMessage.Connected;
                CommsService.Instance.ConnectedDevice = idDeviceSdk;
                // Reapplies the configuration stored on disk; its result only changes ConfigStatus
                // and never fails the connection.
                await ApplyIdConfigStateFromDisk(idDevice);
                break;
            case TamsDeviceAdaptor tamsDevice when connectedDevice is TamsDevice:
                tamsDevice.HardwareStatus = StatusMessage.Connected;
                CommsService.Instance.ConnectedDevice = connectedDevice;
                break;
        }

        return true;
    }

    /// <summary>
    /// Disconnects an ID or TAMS device
    /// </summary>
    /// <param name="device">A device</param>
    private static async Task DisconnectDevice(DeviceBase device)
    {
        // Only Tams and ID adaptors that have an Identifier are disconnected; Aesthetix and
        // devices without an identifier pass through untouched.
        switch (device)
        {
            case TamsDeviceAdaptor tamsDevice when tamsDevice.Identifier != null:
                await DisconnectionDevice(tamsDevice.Identifier);
                // Set to Disconnected even if the call below failed, because DisconnectionDevice
                // logs errors and does not rethrow.
                tamsDevice.HardwareStatus = StatusMessage.Disconnected;
                break;
            case IdDeviceAdaptor idInlineDevice when idInlineDevice.Identifier != null:
                await DisconnectionDevice(idInlineDevice.Identifier);
                idInlineDevice.HardwareStatus = StatusMessage.Disconnected;
                break;
        }
    }
    
    /// <summary>
    /// Internal and static, so it can be called without an instance; a missing device manager makes
    /// it a no-op, and exceptions are logged as warnings rather than raised.
    /// </summary>
    internal static async Task DisconnectionDevice(string identifier)
    {
        try
        {
            if (CommsService.Instance.Devices != null)
            {
                await AsyncHelper.RunInThread(async () =>
                    await CommsService.Instance.Devices.DisconnectDevice(identifier));
            }
        }
        catch (Exception e)
        {
            RLog.Warning(e, "Disconnecting device " + identifier + " failed.");
        }
    }

    /// <summary>
    /// Re-raises only the sub view model change, so bindings to the pass-through property refresh.
    /// </summary>
    private void NavService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CurrentSubViewModel))
        {
            OnPropertyChanged(nameof(CurrentSubViewModel));
        }
    }

    private void DevService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // The case labels are this class's property names and rely on DeviceService raising
            // the same names; the two refresh flags have different names here, so they map
            // explicitly and also raise IsBusy.
            case nameof(IsFavouriteDeviceListRefreshing):
                OnPropertyChanged(nameof(IsFavouriteDeviceListRefreshing));
                break;
            case nameof(DeviceService.IsAesthetixRefreshing):
                OnPropertyChanged(nameof(IsAesthetixListRefreshing));
                OnPropertyChanged(nameof(IsBusy));
                break;
            case nameof(DeviceService.IsIdRefreshing):
                OnPropertyChanged(nameof(IsIdListRefreshing));
                OnPropertyChanged(nameof(IsBusy));
                break;
            case nameof(FavouriteDeviceList):
                OnPropertyChanged(nameof(FavouriteDeviceList));
                break;
            case nameof(CurrentDevice):
                OnPropertyChanged(nameof(CurrentDevice));
                break;
        }
    }

    /// <summary>
    /// Detaches from both singletons; after this the pass-through properties still read current
    /// values but no longer raise changes.
    /// </summary>
    public void Dispose()
    {
        DeviceService.Instance.PropertyChanged -= DevService_PropertyChanged;
        NavigationService.Instance.PropertyChanged -= NavService_PropertyChanged;
    }
}
