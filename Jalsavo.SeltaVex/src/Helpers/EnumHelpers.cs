/*
 * Lowercases only the first character of an enum's name, e.g. NotEquals becomes notEquals.
 */
namespace Jalsavo.SeltaVex.Helpers;

public static class EnumHelpers
{
    public static string ToLowerCamelCase<T>(this T enumValue) where T : Enum
    {
        string? stringValue = enumValue.ToString();
        return string.IsNullOrEmpty(stringValue) ? stringValue : char.ToLower(stringValue[0]) + stringValue[1..];
    }
}
