// Part of the QuestPDF stand-in (layout of the QuestPDF library's elements): the base of every element, the vertical
// blocks a page break may fall between, and the context elements are measured and drawn in.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// Something on a page. It is measured for the width (and height) it is offered and drawn into the box it is given.
/// </summary>
internal abstract class Element
{
    #region Methods

    /// <summary>The size the element wants within the offered width and height.</summary>
    public abstract XSize Measure(RenderContext context, double width, double height);

    /// <summary>Draws the element into the box.</summary>
    public abstract void Draw(RenderContext context, XRect box);

    /// <summary>
    /// The element as blocks stacked from top to bottom, between which a page may break. Most elements are one
    /// block; columns and tables give one block per item or row.
    /// </summary>
    public virtual IEnumerable<Block> Split(RenderContext context, double width) => [Block.Whole(this, context, width)];

    #endregion
}

/// <summary>
/// A horizontal slice of the content that goes onto one page whole.
/// </summary>
/// <param name="Height">The height of the slice.</param>
/// <param name="Draw">Draws the slice with its top-left corner at (x, y); null for empty space.</param>
internal sealed record Block(double Height, Action<RenderContext, double, double>? Draw)
{
    /// <summary>The whole element as one block of the given width.</summary>
    public static Block Whole(Element element, RenderContext context, double width)
    {
        var height = element.Measure(context, width, double.PositiveInfinity).Height;
        return new Block(height, (drawContext, x, y) => element.Draw(drawContext, new XRect(x, y, width, height)));
    }
}

/// <summary>
/// Where elements are measured (a measuring graphics) or drawn (a page's graphics), with the page's default text
/// style and page numbers.
/// </summary>
/// <param name="graphics">The graphics to measure text with and draw on.</param>
/// <param name="defaultStyle">The page's default text style.</param>
internal sealed class RenderContext(XGraphics graphics, TextStyle defaultStyle)
{
    #region Fields

    private static readonly Dictionary<(double Size, bool Bold), XFont> _fonts = new();

    #endregion

    #region Properties

    /// <summary>The graphics to measure text with and draw on.</summary>
    public XGraphics Graphics { get; } = graphics;

    /// <summary>The page's default text style.</summary>
    public TextStyle DefaultStyle { get; } = defaultStyle;

    /// <summary>The page drawn on; null while measuring.</summary>
    public PdfPage? Page { get; init; }

    /// <summary>The number of the page drawn on (1-based); 0 while measuring.</summary>
    public int PageNumber { get; init; }

    /// <summary>The number of pages of the document; 0 while measuring.</summary>
    public int TotalPages { get; init; }

    #endregion

    #region Methods

    /// <summary>The font of a style (default size 12, regular).</summary>
    public static XFont Font(TextStyle style)
    {
        var key = ((double)(style.Size ?? 12f), style.IsBold ?? false);
        lock (_fonts)
        {
            if (!_fonts.TryGetValue(key, out var font))
            {
                font = new XFont(Rendering.SystemFontResolver.FamilyName, key.Item1, key.Item2 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                _fonts[key] = font;
            }

            return font;
        }
    }

    /// <summary>The PDFsharp colour of a colour.</summary>
    public static XColor ToXColor(Color color) => XColor.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

    #endregion
}
