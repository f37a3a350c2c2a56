/*
 * Checks that the trimmed length of the bound text lies within MinLength and MaxLength inclusive,
 * and reports which bound was crossed.
 */
using System.Globalization;
using System.Windows.Controls;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Business.ValidationRules
{
    public class StringLengthRule : ValidationRule
    {
        private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
        /// <summary>
        /// The defaults of 0 and int.MaxValue let the rule accept any text until the bounds are
        /// set.
        /// </summary>
        public int MinLength { get; set; } = 0;
        public int MaxLength { get; set; } = int.MaxValue;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null or non-string values count as empty, and whitespace-only text trims to length
            // 0, so it fails any MinLength above 0.
            var str = value as string ?? string.Empty;
            var len = str.Trim().Length;

            if (len < MinLength)
            {
                var error = _localizationService.GetStringFromKey("LOC_Validation_Error_String_Too_Short", MinLength)
                                            ?? $"The input is too short, must be at least {MinLength} characters";
                return new ValidationResult(false, error);
            }

            // The bound is inclusive: with MaxLength 5, "  abcde " trims to 5 and passes, while
            // "abcdef" fails.
            if (len > MaxLength)
            {
                var error = _localizationService.GetStringFromKey("LOC_Validation_Error_String_Too_Long", MaxLength)
                                            ?? $"The input is too long, must be less than {MaxLength} characters";
                return new ValidationResult(false, error);
            }

            return ValidationResult.ValidResult;
        }
    }
}
