/*
 * Rounds a bound double or float to the nearest int, in one direction only.
 */
using System.Globalization;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters;

[ValueConversion(typeof(double), typeof(int))]
public class DoubleToIntConverter : IValueConverter {
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return 0;

        // Only boxed double and float are recognised, so a boxed int or decimal, or a numeric
        // string, becomes 0.
        var n = value as double? ?? (value as float?) ?? 0;

        // Math.Round defaults to banker's rounding, so 2.5 gives 2 and 3.5 gives 4.
        return (int) Math.Round(n, 0);
    }

    /// <inheritdoc />
    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
