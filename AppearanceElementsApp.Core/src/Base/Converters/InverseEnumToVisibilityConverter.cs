/*
 * Keeps an element visible unless a bound enum value equals the enum member named by the converter
 * parameter. Every case that cannot be compared leaves the element Visible: a null value or
 * parameter, a value that is not an enum, or a parameter that does not parse.
 */
using Jalsavo.SeltaVex.Logger;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters;

/// <summary>
/// Inverse of <see cref="EnumToVisibilityConverter"/>.
/// Returns <see cref="Visibility.Collapsed"/> when the value equals the enum parameter;
/// otherwise <see cref="Visibility.Visible"/>.
/// </summary>
public class InverseEnumToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Visible is the fallback here, opposite to EnumToVisibilityConverter, so a missing value
        // never hides the element.
        if (value == null || parameter == null)
            return Visibility.Visible;

        var enumType = value.GetType();

        if (!enumType.IsEnum)
            return Visibility.Visible;

        try
        {
            // The parameter's text is parsed against the value's own enum type, so passing "Idle"
            // from XAML works without naming the type. A numeric string also parses, as the member
            // with that number.
            var enumValue = Enum.Parse(enumType, parameter.ToString()!);
            return value.Equals(enumValue) ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception e)
        {
            // An unknown member name throws inside Enum.Parse. The exception is logged as a
            // warning and the element stays visible, so a misspelt parameter shows the element
            // rather than hiding it.
            RLog.Warning(e, "InverseEnumToVisibilityConverter could not parse '{Parameter}' as {EnumType}.", parameter, enumType.Name);
            return Visibility.Visible;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
