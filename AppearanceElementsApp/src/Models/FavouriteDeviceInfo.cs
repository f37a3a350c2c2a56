using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Models;

/// <summary>
/// Represents a favourite device entry for persistence
/// </summary>
public class FavouriteDeviceInfo
{
    /// <summary>
    /// The device serial number
    /// </summary>
    public string SerialNumber { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of device
    /// </summary>
    public DeviceType DeviceType { get; set; }
       
    /// <summary>
    /// When this device was added to favourites
    /// </summary>
    public DateTime Added { get; set; }
    
    /// <summary>
    /// Last time this device was used
    /// </summary>
    public DateTime LastUsed { get; set; }
}
