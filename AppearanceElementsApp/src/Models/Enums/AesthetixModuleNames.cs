namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// Identifiers for the Aesthetix sub-application modules.
/// </summary>
public enum AesthetixModuleNames
{
	Unknown,
	/// <summary>
	/// None is an alias for Unknown. Both are 0, and CrossCutAdhesion therefore starts at 1.
	/// </summary>
	None = Unknown,

	CrossCutAdhesion,
	EffectFinish,
	LinearScratch,
	PolishingQuality,
	BoringThickness,
	SurfaceBrilliance,
	Texture,
	VisualDemo
}
