namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// User-selectable colour for an overlay graphic.
/// </summary>
public enum OverlayLineColour
{
	/// <summary>
	/// Black is zero and is therefore the colour of an unset value.
	/// </summary>
	Black,
	White,
	Red,
	Green,
	Blue,
	Yellow,
	Cyan,
	Magenta
}
