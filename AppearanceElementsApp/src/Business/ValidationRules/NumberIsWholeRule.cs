/*
 * Accepts text that parses as a double with no fractional part, and rejects null or unparsable
 * input with localized messages.
 */
using System.Globalization;
using System.Windows.Controls;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Business.ValidationRules
{
    public class NumberIsWholeRule : ValidationRule
    {
        private static readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double val = 0;
            if (value == null)
            {
                return new ValidationResult(false, _localizationService.GetStringFromKey("LOC_Validation_Error_Null_Value"));
            }

            try
            {
                // Empty text is not parsed and counts as 0, which is whole and therefore passes.
                if (((string)value).Length > 0)
                    val = double.Parse((string)value);
            }
            catch (Exception e)
            {
                Jalsavo.SeltaVex.Logger.RLog.Info(e, "Input '{Value}' is not a whole number.", value);
                return new ValidationResult(false, _localizationService.GetStringFromKey("LOC_Validation_Error_Cannot_Contain_Letters") + " " + e.Message);
            }

            // The remainder modulo 1 is zero only for integral values: "4" and "-3" pass, while
            // "4.5" leaves 0.5 and fails; no range is checked, so "1e20" also passes.
            if(val % 1 != 0)
            {
                return new ValidationResult(false, _localizationService.GetStringFromKey("LOC_Validation_Error_Non_Whole_Numerical_Value"));
            }

            return ValidationResult.ValidResult;
        }
    }
}
