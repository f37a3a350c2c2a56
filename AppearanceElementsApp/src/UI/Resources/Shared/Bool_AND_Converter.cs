/*
 * Multi-binding converter that returns true only when every bound value is true, and returns false
 * as soon as one value is false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.UI.Resources.Shared
{
    [ValueConversion(typeof(bool[]), typeof(bool))]
    public class Bool_AND_Converter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any unset or null input returns true before any cast is tried, and an empty array
            // also returns true.
            if (values.Contains(DependencyProperty.UnsetValue) || values.Contains(null))
                return true;

            foreach (var item in values)
            {
                // Each value is cast to bool, so a non-bool input throws InvalidCastException.
                if (!(bool)item)
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
