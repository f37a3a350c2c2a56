/*
 * Validates a serial number as either exactly NumberLength digits or, when Prefix is set, that
 * prefix followed by the same number of digits.
 */
using System.Globalization;
using System.Windows.Controls;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Business.ValidationRules;
public class SerialFormatRule : ValidationRule
{
    private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();

    public int NumberLength { get; set; } = 7;
    public string Prefix { get; set; } = null!; // "T", "Y", or null for none

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // Null or non-string values become an empty string, and surrounding whitespace is trimmed
        // before any length check.
        var input = (value as string ?? string.Empty).Trim();

        // Fast checks
        bool allDigits = input.Length == NumberLength && input.All(char.IsDigit);
        // With Prefix "T" and the default length 7, "t1234567" passes because the prefix match
        // ignores case, while "T123456" fails both checks.
        bool prefixPlusDigits =
            !string.IsNullOrEmpty(Prefix) &&
            input.Length == Prefix.Length + NumberLength &&
            input.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) &&   // case-insensitive
            input.Substring(Prefix.Length).All(char.IsDigit);

        if (!allDigits && !prefixPlusDigits)
        {
            // The lookup receives the prefix, or an empty string when it is unset, and the length;
            // the inline English text is used only when the lookup returns null.
            string error = _localizationService.GetStringFromKey("LOC_Validation_Error_Serial_Format_Generic", Prefix ?? "", NumberLength)
                                        ?? $"The input must be exactly {NumberLength} digits{(string.IsNullOrEmpty(Prefix) ? "" : $" or '{Prefix}' followed by {NumberLength} digits")}.";

            return new ValidationResult(false, error);
        }

        return ValidationResult.ValidResult;
    }
}
