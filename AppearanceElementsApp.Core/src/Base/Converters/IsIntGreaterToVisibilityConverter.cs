using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters
{
    /// <summary>
    /// Converts an int value into a Visibility value.
    /// Returns Visibility.Visible if the int value is greater than the parameter. Otherwise, returns Visibility.Collapsed.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility), ParameterType = typeof(int))]
    public class IsIntGreaterToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts an int value into a Visibility value.
        /// </summary>
        /// <param name="value">The int value to convert.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Returns a Visibility value based on the given int value.
        /// If the int value > converter parameter, Visibility.Visible is returned,
        /// otherwise Visibility.Collapsed is returned.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return Visibility.Collapsed;

            // A parameter set in XAML usually arrives as a string, which Convert.ToInt32 parses
            // using the current culture. A parameter that is not numeric makes it throw.
            var parameterAsInt = parameter is int paramInt ? paramInt : System.Convert.ToInt32(parameter);
            // The comparison is strict, and the value must be a boxed int; long or double values
            // give Collapsed. Example: value 3 with parameter "3" is Collapsed, value 4 is
            // Visible.
            return value is int intValue && intValue > parameterAsInt ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">Throws a <see cref="NotSupportedException"/>.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
