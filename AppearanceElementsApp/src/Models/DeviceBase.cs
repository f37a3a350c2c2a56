/*
 * Abstract base for devices, holding observable state such as busy, selection, status, name,
 * network address and image, and requiring subclasses to supply shutdown and connection status.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models;

public abstract partial class DeviceBase : ObservableObject
{
    [ObservableProperty] private bool _deviceBusy;
    [ObservableProperty] private bool _isSelected;
    /// <summary>
    /// New devices start offline until the status is changed.
    /// </summary>
    [ObservableProperty] private DeviceStatus _status = DeviceStatus.Offline;
    [ObservableProperty] private string _name;
    [ObservableProperty] private DateTime _lastUsed;
    /// <summary>
    /// The generated HardwareId property serializes under the JSON name hardware_id through
    /// Newtonsoft.Json.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("hardware_id")]
    private string _hardwareId;
    [ObservableProperty] private string _description;
    [ObservableProperty] private DeviceType? _type;
    [ObservableProperty] private string? _iPAddress;
    [ObservableProperty] private string? _port;
    [ObservableProperty] private string? _identifier;
    [ObservableProperty] private bool _refreshEnabled;
    [ObservableProperty] private ImageSource? _deviceImage;

    /// <summary>
    /// Virtual so subclasses can supply the serial number differently.
    /// </summary>
    public virtual string SerialNumber { get; set; }

    public abstract Task Shutdown();
    public abstract bool ShutdownCompleted { get; }
    public abstract bool Connected { get; }
}
