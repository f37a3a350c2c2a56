// Stand-in for QuestPDF.Helpers.PageSize / PageSizes of the QuestPDF library.
namespace QuestPDF.Helpers;

/// <summary>The size of a page in points.</summary>
/// <param name="Width">Width in points.</param>
/// <param name="Height">Height in points.</param>
public record PageSize(float Width, float Height);

/// <summary>Standard page sizes.</summary>
public static class PageSizes
{
    /// <summary>ISO A4, 210 × 297 mm.</summary>
    public static PageSize A4 { get; } = new(210f * 72f / 25.4f, 297f * 72f / 25.4f);
}
