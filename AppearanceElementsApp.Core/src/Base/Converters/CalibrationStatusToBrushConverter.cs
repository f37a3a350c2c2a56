/*
 * Maps a calibration status to one of four brushes that can be set from XAML by comparing the
 * value's ToString text, and converts in one direction only.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AppearanceElementsApp.Core.Base.Converters;

public class CalibrationStatusToBrushConverter : IValueConverter
{
    public Brush ValidBrush { get; set; } = Brushes.Green;
    public Brush ExpiredBrush { get; set; } = Brushes.Orange;
    public Brush UnknownBrush { get; set; } = Brushes.Gray;
    public Brush DefaultBrush { get; set; } = Brushes.Gray;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value gives a null string and falls through to DefaultBrush. Matching is
        // case-sensitive, so "valid" or "VALID" also get DefaultBrush rather than ValidBrush.
        return value?.ToString() switch
        {
            "Valid" => ValidBrush,
            "Expired" => ExpiredBrush,
            "Unknown" => UnknownBrush,
            _ => DefaultBrush
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
