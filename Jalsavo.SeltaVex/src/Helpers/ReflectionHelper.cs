using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Reads members of types by reflection.
/// </summary>
public static class ReflectionHelper
{
    /// <summary>
    /// The values of the public string constants declared on <typeparamref name="T"/> (and its base types), in
    /// declaration order; constants of nested types are not included.
    /// </summary>
    public static string[] GetConstantValues<T>() =>
        typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(f => f.IsLiteral && !f.IsInitOnly && f.FieldType == typeof(string))
            .Select(f => (string)f.GetRawConstantValue()!)
            .ToArray();
}
