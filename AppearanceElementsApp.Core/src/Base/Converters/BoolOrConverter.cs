using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace AppearanceElementsApp.Core.Base.Converters
{
    /// <summary>
    /// Converts multiple Boolean values into a single Boolean value, where true is returned if any of the given bool values are true.
    /// </summary>
    [ValueConversion(typeof(bool[]), typeof(bool))]
    [SuppressMessage("ReSharper", "RedundantTypeArgumentsOfMethod")]
    public class BoolOrConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts multiple Boolean values to a single Boolean value.
        /// </summary>
        /// <param name="values">The Boolean values to convert.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A single Boolean value that is the result of combining all input Boolean values using true values.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) 
        {
            // Check if any of the given bool values are true.
            return values != null && values.Any(value => value is bool && (bool)value);
        }

        /// <summary>
        /// Converts a single Boolean value back by passing it on to every target.
        /// </summary>
        /// <exception cref="ArgumentException">Throws an <see cref="ArgumentException"/> if a target type is not a Boolean type or object.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Create an array to hold the output values.
            var results = new object[targetTypes.Length];

            // Loop through all target types.
            for (var i = 0; i < targetTypes.Length; i++)
            {
                // Throw exception if a provided target type is not supported.
                if (targetTypes[i] != typeof(bool) && targetTypes[i] != typeof(bool?) && targetTypes[i] != typeof(object))
                {
                    // Targets typed bool, bool? or object all accept a boxed bool. Any other
                    // target type aborts the whole conversion, so no partial array is returned.
                    // Every source receives the same value: converting back true sets all of them
                    // true. A null or non-bool value gives false to each, which makes the OR false
                    // as well.
                    throw new ArgumentException($"BoolOrConverter: Unable to convert back at index {i}. " +
                                                $"Expected type is bool but it was {targetTypes[i].Name}.");
                }

                // Each target receives the value passed in.
                results[i] = value is bool && (bool)value;
            }

            // Return the array of constructed values.
            return results;
        }
    }
}
