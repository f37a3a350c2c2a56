// Stand-in for the TextStyle extensions of the QuestPDF library (QuestPDF.Fluent).
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Builds text styles.</summary>
public static class TextStyleExtensions
{
    /// <summary>The style with the font size set.</summary>
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
}
