/*
 * Primary calibration actions, numbered from zero, so Start is the default value.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum CalibrationPrimaryAction
{
	Start,
	Proceed,
	Retry,
	NextCalibration,
	Finish,
	Close
}
