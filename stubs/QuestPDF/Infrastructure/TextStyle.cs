// Stand-in for QuestPDF.Infrastructure.TextStyle of the QuestPDF library: size, weight and colour of text, where
// what is left unset comes from the enclosing style.
namespace QuestPDF.Infrastructure;

/// <summary>
/// The look of text. Unset values are taken from the style underneath (the page's default style).
/// </summary>
public record TextStyle
{
    #region Properties

    /// <summary>The style with nothing set.</summary>
    public static TextStyle Default { get; } = new();

    /// <summary>The font size in points.</summary>
    internal float? Size { get; init; }

    /// <summary>Whether the text is bold.</summary>
    internal bool? IsBold { get; init; }

    /// <summary>The colour of the text.</summary>
    internal Color? Color { get; init; }

    #endregion

    #region Methods

    /// <summary>This style with every value <paramref name="other"/> sets taken from it.</summary>
    internal TextStyle OverriddenBy(TextStyle other) => new()
    {
        Size = other.Size ?? Size,
        IsBold = other.IsBold ?? IsBold,
        Color = other.Color ?? Color
    };

    #endregion
}
