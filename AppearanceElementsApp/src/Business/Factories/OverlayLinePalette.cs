using AppearanceElementsApp.Models.Enums;
using System.Windows.Media;

namespace AppearanceElementsApp.Business.Factories
{
    /// <summary>
    /// Palette of overlay line brushes, looked up by <see cref="OverlayLineColour"/>.
    /// The brushes are fully opaque so the lines read cleanly over the backdrop image,
    /// and each colour has a complementary highlight colour.
    /// </summary>
    public static class OverlayLinePalette
    {
        // Foreground (line) brushes — fully opaque. Built once and frozen so repeated
        // drawing loops don't allocate.
        private static readonly System.Collections.Generic.Dictionary<OverlayLineColour, Brush> LineBrushes = new()
        {
            [OverlayLineColour.Black]   = Freeze(System.Windows.Media.Colors.Black),
            [OverlayLineColour.White]   = Freeze(System.Windows.Media.Colors.White),
            [OverlayLineColour.Red]     = Freeze(System.Windows.Media.Colors.Red),
            [OverlayLineColour.Green]   = Freeze(System.Windows.Media.Colors.Lime),
            [OverlayLineColour.Blue]    = Freeze(System.Windows.Media.Colors.DodgerBlue),
            [OverlayLineColour.Yellow]  = Freeze(System.Windows.Media.Colors.Yellow),
            [OverlayLineColour.Cyan]    = Freeze(System.Windows.Media.Colors.Cyan),
            [OverlayLineColour.Magenta] = Freeze(System.Windows.Media.Colors.Magenta),
        };

        // Highlight-complement lookup — the complementary colour to each line colour:
        // Black↔White, Red↔Cyan, Green↔Magenta, Blue↔Yellow.
        private static readonly System.Collections.Generic.Dictionary<OverlayLineColour, OverlayLineColour> HighlightPartners = new()
        {
            [OverlayLineColour.Black]   = OverlayLineColour.White,
            [OverlayLineColour.White]   = OverlayLineColour.Black,
            [OverlayLineColour.Red]     = OverlayLineColour.Cyan,
            [OverlayLineColour.Cyan]    = OverlayLineColour.Red,
            [OverlayLineColour.Green]   = OverlayLineColour.Magenta,
            [OverlayLineColour.Magenta] = OverlayLineColour.Green,
            [OverlayLineColour.Blue]    = OverlayLineColour.Yellow,
            [OverlayLineColour.Yellow]  = OverlayLineColour.Blue,
        };

        /// <summary>
        /// All values of <see cref="OverlayLineColour"/>, in the order of their enum values.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<OverlayLineColour> All { get; } =
            System.Enum.GetValues<OverlayLineColour>();

        /// <summary>
        /// Never returns null. A value outside the mapped members, such as an integer cast to the
        /// enum, gets the Red brush, so Red must stay in LineBrushes or this lookup throws.
        /// </summary>
        public static Brush GetBrush(OverlayLineColour colour)
            => LineBrushes.TryGetValue(colour, out var brush) ? brush : LineBrushes[OverlayLineColour.Red];

        /// <summary>
        /// Returns the complementary colour for the highlight. Falls back to Cyan for
        /// an unmapped enum value.
        /// </summary>
        public static OverlayLineColour GetHighlightPartner(OverlayLineColour colour)
            => HighlightPartners.TryGetValue(colour, out var partner) ? partner : OverlayLineColour.Cyan;

        /// <summary>
        /// Unmapped colours resolve through the Cyan fallback of GetHighlightPartner, so they get
        /// the Cyan brush. For example, Blue gives the Yellow brush.
        /// </summary>
        public static Brush GetHighlightBrush(OverlayLineColour colour)
            => GetBrush(GetHighlightPartner(colour));

        /// <summary>
        /// Resource key for the localised display name of each colour (e.g. "LOC_Colour_Red").
        /// </summary>
        public static string GetLocalizationKey(OverlayLineColour colour) => colour switch
        {
            OverlayLineColour.Black => "LOC_Colour_Black",
            OverlayLineColour.White => "LOC_Colour_White",
            OverlayLineColour.Red => "LOC_Colour_Red",
            OverlayLineColour.Green => "LOC_Colour_Green",
            OverlayLineColour.Blue => "LOC_Colour_Blue",
            OverlayLineColour.Yellow => "LOC_Colour_Yellow",
            OverlayLineColour.Cyan => "LOC_Colour_Cyan",
            OverlayLineColour.Magenta => "LOC_Colour_Magenta",
            _ => "LOC_Colour",
        };

        /// <summary>
        /// Every brush in the palette goes through here, so all of them are shared, immutable
        /// instances.
        /// </summary>
        private static Brush Freeze(System.Windows.Media.Color colour)
        {
            var brush = new SolidColorBrush(colour);
            // A frozen brush can be read from any thread, which static fields shared across the
            // app need. Any later change, such as setting Color, throws InvalidOperationException,
            // so callers that need a variant must Clone it first.
            brush.Freeze();
            return brush;
        }
    }
}
