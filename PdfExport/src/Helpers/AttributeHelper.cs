/*
 * Reads values from an object's public properties by reflection, keeping only properties that
 * carry a given attribute and keying each value by the name that attribute supplies. One path
 * builds a flat name-to-value map. The other groups non-empty values into per-section lists of
 * CoverProperty for the cover page.
 */
using PdfExport.Attributes;
using System.Reflection;

namespace PdfExport.Helpers
{
    internal static class AttributeHelper
    {
        /// <summary>
        /// Null values are kept here, and two properties whose attributes give the same Name make
        /// Add throw ArgumentException.
        /// </summary>
        internal static Dictionary<string, object> GetProperties<T>(object obj) where T : NamedAttribute
        {
            var dictionary = new Dictionary<string, object>();
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                var customAttribute = property.GetCustomAttribute<T>();
                if (customAttribute is null) { continue; }

                var name = customAttribute.Name;
                var value = property.GetValue(obj);

                dictionary.Add(name, value);
            }

            return dictionary;
        }

        internal static Dictionary<string, List<CoverProperty>> GetCoverProperties(object obj)
        {
            var dictionary = new Dictionary<string, List<CoverProperty>>();
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                var customAttribute = property.GetCustomAttribute<PdfCoverAttribute>();
                if (customAttribute is null) { continue; }

                var section = customAttribute.Section;
                var name = customAttribute.Name;
                var value = property.GetValue(obj);
                
                // Null and empty-string values are dropped, so a section whose properties are all
                // blank never gets an entry.
                if (value is null) { continue; }
                
                if (value is string { } stringValue && string.IsNullOrEmpty(stringValue)) { continue; }

                var coverProperty = new CoverProperty(name, value);

                // The first property seen for a section creates its list, and later ones append to
                // it.
                if (dictionary.ContainsKey(section))
                {
                    dictionary[section].Add(coverProperty);
                }
                else
                {
                    dictionary.Add(section, new List<CoverProperty>(1) { coverProperty } );
                }
            }

            return dictionary;
        }
    }
}
