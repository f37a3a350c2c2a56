// Stand-in for QuestPDF.Infrastructure.HorizontalAlignment of the QuestPDF library.
namespace QuestPDF.Infrastructure;

/// <summary>Where something sits across the width it is given.</summary>
public enum HorizontalAlignment
{
    /// <summary>At the left edge.</summary>
    Left,

    /// <summary>In the middle.</summary>
    Center,

    /// <summary>At the right edge.</summary>
    Right
}
