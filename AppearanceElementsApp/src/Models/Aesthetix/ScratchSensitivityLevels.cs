/*
 * Scratch sensitivity levels numbered 1 (Highest) to 5 (Lowest), with zero meaning Unknown.
 */
namespace AppearanceElementsApp.Models.Aesthetix;

public enum ScratchSensitivityLevels
{
	Unknown = 0,

	Highest = 1,
	High = 2,
	Moderate = 3,
	Low = 4,
	Lowest = 5
}
