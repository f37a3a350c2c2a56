namespace Jalsavo.DataVault.Entities.Base.Helpers;

/// <summary>
/// Case helpers for names and keys ("MeasurementType" ⇄ "measurementType").
/// </summary>
public static class StringHelpers
{
    /// <summary>Returns the string with its first character in lower case.</summary>
    public static string ToLowerCamelCase(this string value)
    {
        // Null and empty come back as they are. Only the first character changes, invariantly:
        // "URLs" gives "uRLs".
        return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
    }

    /// <summary>Returns the string with its first character in upper case.</summary>
    public static string ToUpperCamelCase(this string value)
    {
        return string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value[1..];
    }
}
