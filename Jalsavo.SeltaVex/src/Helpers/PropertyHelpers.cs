/*
 * Finds a public instance property by name ignoring case, returning null when none matches.
 */
using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

public static class PropertyHelpers
{
    public static PropertyInfo? GetPropertyCaseInsensitive(this Type type, string propertyName)
    {
        return type.GetProperty(propertyName,
            BindingFlags.Public |
            BindingFlags.Instance |
            BindingFlags.IgnoreCase);
    }
}
