namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// Identifiers for the Aesthetix metrics. Do not remove or renumber an existing entry; append new
/// metrics at the end of the enum so the numeric assignments stay stable.
/// </summary>
public enum AesthetixMetricIds
{
	/// <summary>Sentinel for "no metric".</summary>
	Unknown = 0,

	/// <summary>
	/// Numbering starts at 1 because zero is reserved for Unknown.
	/// </summary>
	Bloom = 1,
	Cell = 2,
	ContrastHaze = 3,
	CrossCut = 4,
	Drill = 5,
	Gloss = 6,
	Grit = 7,
	Haze = 8,
	PciWaviness = 9,
	Roughness = 10,
	ScratchLinear = 11,
	ScratchRadial = 12,
	Sharpness = 13,
	Sparkle = 14,
	Spot = 15,
	Surface = 16,
	Tension = 17,
	VisualContrast = 18,
	VisualGloss = 19,
	VisualHaze = 20,
	Waviness = 21,
    /// <summary>
    /// Last entry, so the next metric added here takes 23.
    /// </summary>
    MicroPeaks = 22
}
