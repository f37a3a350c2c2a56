// Stand-in for QuestPDF.Helpers.Colors of the QuestPDF library: the named colours the report uses.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

/// <summary>Named colours.</summary>
public static class Colors
{
    /// <summary>White.</summary>
    public static Color White { get; } = Color.FromRGB(255, 255, 255);

    /// <summary>Black.</summary>
    public static Color Black { get; } = Color.FromRGB(0, 0, 0);

    /// <summary>Greys from light to dark.</summary>
    public static class Grey
    {
        /// <summary>Almost white.</summary>
        public static Color Lighten5 { get; } = Color.FromRGB(250, 250, 250);

        /// <summary>Very light grey.</summary>
        public static Color Lighten4 { get; } = Color.FromRGB(245, 245, 245);

        /// <summary>Light grey, for borders.</summary>
        public static Color Lighten2 { get; } = Color.FromRGB(224, 224, 224);

        /// <summary>Dark grey.</summary>
        public static Color Darken2 { get; } = Color.FromRGB(97, 97, 97);
    }

    /// <summary>Blues.</summary>
    public static class Blue
    {
        /// <summary>A strong blue accent.</summary>
        public static Color Accent3 { get; } = Color.FromRGB(41, 121, 255);
    }
}
