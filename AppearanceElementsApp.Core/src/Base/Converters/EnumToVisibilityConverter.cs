using Jalsavo.SeltaVex.Logger;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters;

/// <summary>
/// Converts a value representing an enum member into a Visibility value.
/// Returns <see cref="Visibility.Visible"/> if the value equals the enum parameter; otherwise <see cref="Visibility.Collapsed"/>.
/// </summary>
public class EnumToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || parameter == null)
            return Visibility.Collapsed;

        var enumType = value.GetType();

        if (!enumType.IsEnum)
            return Visibility.Collapsed;

        try
        {
            // Enum.Parse matches names case-sensitively and also accepts numeric text, so "2"
            // matches the member whose value is 2. A parameter that cannot be parsed is logged and
            // the element is collapsed.
            var enumValue = Enum.Parse(enumType, parameter.ToString()!);
            return value.Equals(enumValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception e)
        {
            RLog.Warning(e, "EnumToVisibilityConverter could not parse '{Parameter}' as {EnumType}.", parameter, enumType.Name);
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
