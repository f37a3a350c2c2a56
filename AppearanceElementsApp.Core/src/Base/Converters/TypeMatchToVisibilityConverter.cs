/*
 * Maps a value to Visible when it, or its runtime type, equals the Type passed as the converter
 * parameter; any other case, including a missing parameter, gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters;

[ValueConversion(typeof(Type), typeof(Visibility), ParameterType = typeof(Type))]
public class TypeMatchToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is not Type parameterType)
        {
            return Visibility.Collapsed;
        }

        // The check is exact type equality, so a subclass of the parameter type, or a null value,
        // yields Collapsed.
        return value switch
        {
            Type typeValue => typeValue == parameterType ? Visibility.Visible : Visibility.Collapsed,
            not null => value.GetType() == parameterType ? Visibility.Visible : Visibility.Collapsed,
            _ => Visibility.Collapsed
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
