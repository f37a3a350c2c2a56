namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// Identifiers for each distinct overlay graphic the Aesthetix modules render. Add new values at the
/// end of the enum; existing integers must never be renumbered.
/// </summary>
public enum AesthetixOverlay
{
	/// <summary>Texture module — region-of-interest selection box.</summary>
	TextureRoi = 0,

	/// <summary>Scratch module — region-of-interest selection box.</summary>
	ScratchRoi = 1,

	/// <summary>Cross-Cut module — grid markers.</summary>
	CrossCutGrid = 2,

	/// <summary>Sparkle module — region-of-interest selection box.</summary>
	SparkleRoi = 3,

	/// <summary>
	/// Entries from here on carry no summary, but their numbers must still stay fixed.
	/// </summary>
	StandardGlossRoi = 4,

	MiniGlossRoi = 5,

	SpecGloss = 6,

	DrillCircles = 7,

	Feature = 8,

	Scratch = 9,

	ScratchHorizontal = 10,

	ScratchVertical = 11,

	CrossCutFound = 12,

	/// <summary>
	/// Last value, so a new overlay takes 14.
	/// </summary>
	CrossCutFull = 13
}
