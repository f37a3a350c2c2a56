/*
 * Turns any value into display text: null becomes a dash, date and time types use fixed patterns,
 * collections are formatted per item, and floating or decimal numbers get two decimals plus an
 * optional unit.
 */
using System.Globalization;

namespace PdfExport.Helpers
{
    public static class ValueConverter
    {
        public static string ToFormattedString(this object? value, string? unit = null, int? index = null)
        {
            if (value is null)
            {
                return " - ";
            }
            if (value is DateTime dt)
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss");

            }
            if (value is DateOnly dolt)
            {
                return dolt.ToString("yyyy-MM-dd");

            }

            if (value is TimeOnly tolt)
            {
                return tolt.ToString("HH:mm:ss");

            }

            if (value is System.Collections.IEnumerable enumerable and not string)
            {
                var list = enumerable.Cast<object?>().ToList();
                // An in-range index picks one item, e.g. index 1 of [2.5, 3.0] gives "3.00"; a
                // negative or too-large index joins all items with "; ".
                if (index is not null and >= 0 && index < list.Count)
                {
                    return list[index.Value].ToFormattedString(unit);
                }
                return string.Join("; ", list.Select(item => item.ToFormattedString(unit)));
            }

            if (value is float or double or decimal)
            {
                // Infinite double or float values are shown as 0.00.
                if (value is double dbl)
                {
                    if (double.IsInfinity(dbl))
                    {
                        value = 0d;
                    }
                }
                else if (value is float flt)
                {
                    if (float.IsInfinity(flt))
                    {
                        value = 0d;
                    }
                }

                var unitStr = string.IsNullOrEmpty(unit) ? "" : " " + unit;
                // Invariant culture keeps the decimal point a dot, e.g. 3.14159 with unit "kg"
                // gives "3.14 kg".
                string formattedString = ((IFormattable)value).ToString("F2", CultureInfo.InvariantCulture) + unitStr;
                return formattedString;


            }
            return value.ToString();
        }

    }
}
