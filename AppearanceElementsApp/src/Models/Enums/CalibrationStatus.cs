/*
 * Calibration validity, either Expired or Valid, with Unknown as the zero default.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum CalibrationStatus
{
	Unknown,

	Expired,
	Valid
}
