/*
 * Maps a device status to a brush by comparing the value's ToString text. Most states use brush
 * properties that can be set from XAML, but the offline colour is looked up as an application
 * resource by key on every conversion, so a resource change can take effect the next time the
 * binding converts.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppearanceElementsApp.Core.Base.Converters;

public class DeviceStatusToBrushConverter : IValueConverter
{
    public Brush OnlineBrush { get; set; } = Brushes.Green;
    public Brush ErrorBrush { get; set; } = Brushes.Orange;
    public Brush UnknownBrush { get; set; } = Brushes.White;
    public Brush DefaultBrush { get; set; } = Brushes.Gray;
    
    public string OfflineBrushKey { get; set; } = "NormalText";

    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        // For "Offline", OfflineBrushKey is resolved through Application.Current.TryFindResource.
        // If no resource has that key, or the resource is not a Brush, white is used. A null
        // value, or any text not listed, gets DefaultBrush.
        return value?.ToString() switch
        {
            "Online" => OnlineBrush,
            "Offline" => Application.Current.TryFindResource(OfflineBrushKey) as Brush ?? Brushes.White,
            "Error" => ErrorBrush,
            "Unknown" => UnknownBrush,
            _ => DefaultBrush
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
