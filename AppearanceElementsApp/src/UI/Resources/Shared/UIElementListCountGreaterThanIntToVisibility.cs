/*
 * Hides the target once a UIElement list holds more items than the integer passed as the converter
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.UI.Resources.Shared
{
    public class UIElementListCountGreaterThanIntToVisibility: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be integer text; null or non-numeric text makes int.Parse throw.
            var strNumber = int.Parse((string)parameter);
            // The bound value must be a List<UIElement>; any other type throws on the cast.
            var list = (List<UIElement>)value;
            var listCount = list.Count();
            // With parameter "3", four elements give Collapsed, while three stay Visible because
            // equal is not greater.
            return listCount > strNumber ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object? values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return double.Parse(parameter.ToString());
        }
    }
}
