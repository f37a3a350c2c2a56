/*
 * Checks that the bound text parses as a double within the inclusive Min to Max range, with
 * localized messages for null, unparsable and out-of-range input.
 */
using System.Globalization;
using System.Windows.Controls;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Business.ValidationRules
{
    public class NumberIsBetweenRule : ValidationRule
    {
        private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
        public double Min { get; set; }
        public double Max { get; set; }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double val = 0;
            if (value == null)
            {
                return new ValidationResult(false, _localizationService.GetStringFromKey("LOC_Validation_Error_Null_Value")!);
            }

            try
            {
                // Empty text skips parsing and leaves val at 0, so it passes only when the range
                // includes 0; a non-string value throws at the cast and is caught below.
                if (((string)value).Length > 0)
                    val = double.Parse((string)value);
            }
            catch (Exception e)
            {
                Jalsavo.SeltaVex.Logger.RLog.Info(e, "Input '{Value}' is not a number.", value);
                return new ValidationResult(false, _localizationService.GetStringFromKey("LOC_Validation_Error_Cannot_Contain_Letters") + " " + e.Message);
            }

            // Both bounds are inclusive: with Min 1 and Max 10, "10" passes, while "10.5" and ""
            // (read as 0) fail.
            if ((val < Min) || (val > Max))
            {
                return new ValidationResult(false, $"{_localizationService.GetStringFromKey("LOC_Validation_Error_Number_Not_In_Range")}: {Min}-{Max}.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
