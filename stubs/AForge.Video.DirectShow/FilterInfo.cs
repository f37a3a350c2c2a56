// Stand-in for AForge.Video.DirectShow's device enumeration (FilterCategory, FilterInfo,
// FilterInfoCollection). DirectShow does not exist here, so a category lists no devices.
using System.Collections.ObjectModel;

namespace AForge.Video.DirectShow;

/// <summary>DirectShow filter categories.</summary>
public static class FilterCategory
{
    /// <summary>Video capture devices (CLSID_VideoInputDeviceCategory).</summary>
    public static readonly Guid VideoInputDevice = new("860BB310-5D01-11d0-BD3B-00A0C911CE86");
}

/// <summary>A DirectShow device: its moniker and friendly name.</summary>
public class FilterInfo(string monikerString, string name)
{
    public string MonikerString { get; } = monikerString;

    public string Name { get; } = name;
}

/// <summary>
/// The devices of one filter category.
/// </summary>
public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
{
    /// <summary>Lists the devices of <paramref name="category"/>.</summary>
    public FilterInfoCollection(Guid category) : base(FindDevices(category))
    {
    }

    /// <summary>Enumerates the devices of a category: none, as there is no DirectShow here.</summary>
    private static List<FilterInfo> FindDevices(Guid category) => new();
}
