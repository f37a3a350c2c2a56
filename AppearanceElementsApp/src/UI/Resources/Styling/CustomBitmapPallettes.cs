/*
 * Supplies single-colour bitmap palettes for image overlays, each built through
 * ColorPaletteFactory. The fixed-colour palettes are static readonly fields created once when the
 * class initializes. The enum-driven palettes are properties that look up the overlay's colour and
 * build a new palette on every access, so they reflect whatever colour AesthetixOverlayPalette
 * returns at that moment.
 */
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Models.Enums;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.UI.Resources.Styling;

public static class CustomBitmapPalettes
{
	// Static generic sets
	public static readonly BitmapPalette BloomOverlayRPalette = Fixed(Colors.Crimson);
	public static readonly BitmapPalette BloomOverlayGPalette = Fixed(Colors.SeaGreen);
	public static readonly BitmapPalette BloomOverlayBPalette = Fixed(Colors.DarkBlue);
	public static readonly BitmapPalette SparkleOverlayPalette = Fixed(Colors.Crimson);
	public static readonly BitmapPalette ShapeFromShadePalette = Fixed(Colors.Crimson);
	public static readonly BitmapPalette DrillOverlayPalette = Fixed(Colors.Crimson);

	// Dynamic based on enum
	public static BitmapPalette ScratchOverlayPalette => Chosen(AesthetixOverlay.Scratch);
	public static BitmapPalette ScratchHorizontalOverlayPalette => Chosen(AesthetixOverlay.ScratchHorizontal);
	public static BitmapPalette ScratchVerticalOverlayPalette => Chosen(AesthetixOverlay.ScratchVertical);
	public static BitmapPalette CrossCutFullOverlayPalette => Chosen(AesthetixOverlay.CrossCutFull);
	public static BitmapPalette CrossCutFoundOverlayPalette => Chosen(AesthetixOverlay.CrossCutFound);
	public static BitmapPalette FeatureOverlayPalette => Chosen(AesthetixOverlay.Feature);

	// Helpers
	private static BitmapPalette Chosen(AesthetixOverlay overlay) => Fixed(AesthetixOverlayPalette.GetColour(overlay));
	/// <summary>
	/// Wraps the one colour in a collection expression and passes it with the factory's other
	/// arguments held at 255 and 256.
	/// </summary>
	private static BitmapPalette Fixed(Color colour) => ColorPaletteFactory.CreateBitmapPalette([colour], [255], 256);
}
