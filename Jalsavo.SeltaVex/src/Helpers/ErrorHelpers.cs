/*
 * Pulls the first uppercase-E-plus-digits token out of a string or an enum's name, returning E0
 * when the input is empty or has no such token.
 */
using System.Text.RegularExpressions;

namespace Jalsavo.SeltaVex.Helpers;

public static partial class ErrorHelpers
{
    public static string ExtractErrorNumber(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return "E0";
        }
        
        Match match = ErrorCodeRegex().Match(input);
        
        // The token may sit anywhere in the text, e.g. Failed_E105 yields E105.
        return !match.Success ? "E0" : match.Value;
    }

    public static string ExtractErrorNumber(this Enum enumValue)
    {
        if (enumValue == null)
        {
            throw new ArgumentNullException(nameof(enumValue), "Enum value cannot be null.");
        }

        return ExtractErrorNumber(enumValue.ToString());
    }

    [GeneratedRegex(@"E\d+")]
    private static partial Regex ErrorCodeRegex();
}
