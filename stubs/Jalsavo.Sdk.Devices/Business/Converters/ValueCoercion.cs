// Part of the stand-in for the maker's device SDK: brings a stored value back to the type of the result property it
// belongs to (stores hand numbers, enums, dates and lists back in their own types).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Jalsavo.Sdk.Devices.Business.Converters;

/// <summary>Converts stored values to the type of the property they are read into.</summary>
internal static class ValueCoercion
{
    #region Methods

    /// <summary>Converts <paramref name="value"/> to <paramref name="targetType"/>.</summary>
    /// <returns>True when the value could be converted.</returns>
    public static bool TryCoerce(object? value, Type targetType, out object? result)
    {
        result = null;
        if (value is null)
        {
            return !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) is not null;
        }

        var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
        try
        {
            result = value switch
            {
                _ when target.IsInstanceOfType(value) => value,
                string text when target.IsEnum => Enum.Parse(target, text, true),
                Enum other when target.IsEnum => Enum.Parse(target, other.ToString(), true),
                IConvertible number when target.IsEnum => Enum.ToObject(target, number.ToInt64(CultureInfo.InvariantCulture)),
                DateTimeOffset offset when target == typeof(DateTime) => offset.LocalDateTime,
                DateTime time when target == typeof(DateTimeOffset) => new DateTimeOffset(time),
                IConvertible convertible when typeof(IConvertible).IsAssignableFrom(target) && target != typeof(string)
                    => Convert.ChangeType(convertible, target, CultureInfo.InvariantCulture),
                _ => JToken.FromObject(value).ToObject(target)
            };
            return true;
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or InvalidCastException
                                              or OverflowException or Newtonsoft.Json.JsonException)
        {
            return false;
        }
    }

    #endregion
}
