// Stand-in for Syncfusion.Data's IPropertyAccessProvider: reads a property of a record by its
// mapping name (a property path such as "Meta.Name").
using System.Collections.Concurrent;
using System.Reflection;

namespace Syncfusion.Data;

/// <summary>
/// Reads the values of records' properties by name.
/// </summary>
public interface IPropertyAccessProvider
{
    /// <summary>Returns the value at <paramref name="propertyName"/> of <paramref name="record"/>, or null.</summary>
    object? GetValue(object? record, string propertyName);
}

/// <summary>
/// Reads properties through reflection, caching the property lookups.
/// </summary>
internal sealed class ReflectionPropertyAccessProvider : IPropertyAccessProvider
{
    private static readonly ConcurrentDictionary<(Type, string), PropertyInfo?> _properties = new();

    public object? GetValue(object? record, string propertyName)
    {
        object? value = record;
        foreach (string part in propertyName.Split('.'))
        {
            if (value is null)
            {
                return null;
            }

            PropertyInfo? property = _properties.GetOrAdd((value.GetType(), part), key => key.Item1.GetProperty(key.Item2));
            if (property is null)
            {
                return null;
            }

            value = property.GetValue(value);
        }

        return value;
    }
}
