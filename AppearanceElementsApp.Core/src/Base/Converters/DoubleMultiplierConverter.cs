/*
 * Multiplies a bound number by the converter parameter. For example, a value of 200 with the
 * parameter "0.5" gives 100.0, and a missing parameter gives 0.
 */
using System.Globalization;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters;

[ValueConversion(typeof(double), typeof(double))]
public class DoubleMultiplierConverter: IValueConverter {


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a boxed double, such as a boxed int or a string, is parsed from its
        // text using the binding culture, so "0,5" reads as one half under a comma-decimal
        // culture. A null value becomes 0, and text that cannot be parsed throws FormatException.
        var n = value as double? ?? double.Parse((value?.ToString() ?? "0"), culture);
        var m = parameter as double? ?? double.Parse((parameter?.ToString() ?? "0"), culture);

        return n * m;
    }

    public object ConvertBack(object values, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Unable to convert back double multiplier.");
    }
}
