// Part of the stand-in for the maker's device SDK: reads the named arguments (DeviceOperationParameter) the app passes
// to connections, commands and measurements.
using System.Globalization;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Commands;

/// <summary>Reads typed values out of a list of <see cref="DeviceOperationParameter"/>.</summary>
internal static class CommandParameters
{
    #region Methods

    /// <summary>True when an argument with that name is present.</summary>
    public static bool Has(IReadOnlyList<DeviceOperationParameter>? parameters, string key) =>
        Find(parameters, key) is not null;

    /// <summary>Reads a required argument.</summary>
    /// <exception cref="ArgumentException">The argument is missing or has the wrong type.</exception>
    public static T Get<T>(IReadOnlyList<DeviceOperationParameter>? parameters, string key, string operation)
    {
        var parameter = Find(parameters, key)
                        ?? throw new ArgumentException($"'{operation}' needs the argument '{key}'.", nameof(parameters));
        return Convert<T>(parameter.Value, key, operation);
    }

    /// <summary>Reads an optional argument, or gives the fallback.</summary>
    /// <exception cref="ArgumentException">The argument has the wrong type.</exception>
    public static T GetOrDefault<T>(IReadOnlyList<DeviceOperationParameter>? parameters, string key, string operation, T fallback)
    {
        var parameter = Find(parameters, key);
        return parameter is null || parameter.Value is null ? fallback : Convert<T>(parameter.Value, key, operation);
    }

    private static DeviceOperationParameter? Find(IReadOnlyList<DeviceOperationParameter>? parameters, string key) =>
        parameters?.LastOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));

    private static T Convert<T>(object? value, string key, string operation)
    {
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try
        {
            return value switch
            {
                T typed => typed,
                string text when target.IsEnum => (T)Enum.Parse(target, text, true),
                string text when target == typeof(bool) => (T)(object)bool.Parse(text),
                IConvertible convertible when target.IsEnum => (T)Enum.ToObject(target, convertible.ToInt64(CultureInfo.InvariantCulture)),
                IConvertible convertible => (T)System.Convert.ChangeType(convertible, target, CultureInfo.InvariantCulture),
                _ => throw new InvalidCastException()
            };
        }
        catch (Exception exception) when (exception is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            throw new ArgumentException($"'{operation}': the argument '{key}' cannot be read as {target.Name} ('{value}').", exception);
        }
    }

    #endregion
}
