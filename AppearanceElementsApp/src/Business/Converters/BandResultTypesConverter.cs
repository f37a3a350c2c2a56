/*
 * Turns a BandProperties value into display text naming which of the Sa, RaX, RaY and RSM flags on
 * its Band are set, as a one-way WPF binding converter.
 */
using AppearanceElementsApp.Models;
using System.Globalization;
using System.Windows.Data;

namespace AppearanceElementsApp.Business.Converters
{
    public class BandResultTypesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a BandProperties, including null, yields an empty string
            // rather than the dash.
            if (value is not BandProperties properties)
                return string.Empty;

            var activeTypes = new List<string>();

            if (properties.Band is not null)
            {
                if (properties.Band.Sa) activeTypes.Add("Sa");
                if (properties.Band.RaX) activeTypes.Add("RaX");
                if (properties.Band.RaY) activeTypes.Add("RaY");
                if (properties.Band.RSM) activeTypes.Add("RSM");
            }

            // Flags appear in checking order, so Sa and RSM set gives "Sa, RSM"; a null Band or no
            // flags gives "-".
            return activeTypes.Count > 0 ? string.Join(", ", activeTypes) : "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
