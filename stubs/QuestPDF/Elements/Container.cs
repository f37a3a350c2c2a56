// Part of the QuestPDF stand-in (layout of the QuestPDF library's containers): a slot holding one element, and the
// decorations the fluent methods wrap around it (padding, border, background, alignment, size limits, links).
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// A slot with at most one child; drawn as its child in the whole box it gets.
/// </summary>
internal class Container : Element, IContainer
{
    #region Properties

    /// <summary>The element in the slot.</summary>
    public Element? Child { get; set; }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height) =>
        Child?.Measure(context, width, height) ?? new XSize(0, 0);

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box) => Child?.Draw(context, box);

    /// <inheritdoc/>
    public override IEnumerable<Block> Split(RenderContext context, double width) => Child?.Split(context, width) ?? [];

    #endregion
}

/// <summary>A table cell: a slot with its row and column (1-based), or placed after the previous cell.</summary>
internal sealed class TableCell : Container, ITableCellContainer
{
    /// <summary>The row, when given.</summary>
    public uint? Row { get; set; }

    /// <summary>The column, when given.</summary>
    public uint? Column { get; set; }
}

/// <summary>Space between the box's edges and the child.</summary>
internal sealed class PaddingElement : Container
{
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var inner = base.Measure(context, Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
        return new XSize(inner.Width + Left + Right, inner.Height + Top + Bottom);
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box) =>
        base.Draw(context, new XRect(box.X + Left, box.Y + Top, Math.Max(0, box.Width - Left - Right), Math.Max(0, box.Height - Top - Bottom)));

    /// <inheritdoc/>
    public override IEnumerable<Block> Split(RenderContext context, double width)
    {
        if (Top > 0)
        {
            yield return new Block(Top, null);
        }

        foreach (var block in base.Split(context, Math.Max(0, width - Left - Right)))
        {
            yield return block with { Draw = block.Draw is null ? null : (drawContext, x, y) => block.Draw(drawContext, x + Left, y) };
        }

        if (Bottom > 0)
        {
            yield return new Block(Bottom, null);
        }
    }
}

/// <summary>Lines along the box's edges, over the child.</summary>
internal sealed class BorderElement : Container
{
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }
    public Color Color { get; set; } = Color.FromRGB(0, 0, 0);

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        base.Draw(context, box);
        var color = RenderContext.ToXColor(Color);
        DrawEdge(context, color, Top, box.Left, box.Top + Top / 2, box.Right, box.Top + Top / 2);
        DrawEdge(context, color, Bottom, box.Left, box.Bottom - Bottom / 2, box.Right, box.Bottom - Bottom / 2);
        DrawEdge(context, color, Left, box.Left + Left / 2, box.Top, box.Left + Left / 2, box.Bottom);
        DrawEdge(context, color, Right, box.Right - Right / 2, box.Top, box.Right - Right / 2, box.Bottom);
    }

    private static void DrawEdge(RenderContext context, XColor color, double thickness, double x1, double y1, double x2, double y2)
    {
        if (thickness > 0)
        {
            context.Graphics.DrawLine(new XPen(color, thickness), x1, y1, x2, y2);
        }
    }
}

/// <summary>The box filled with a colour, under the child.</summary>
internal sealed class BackgroundElement : Container
{
    public Color Color { get; set; }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        context.Graphics.DrawRectangle(new XSolidBrush(RenderContext.ToXColor(Color)), box);
        base.Draw(context, box);
    }
}

/// <summary>Vertical positions within a box.</summary>
internal enum VerticalAlignment
{
    Top,
    Middle,
    Bottom
}

/// <summary>The child at its own size, placed within the box; an unset direction gives the child the whole box.</summary>
internal sealed class AlignmentElement : Container
{
    public HorizontalAlignment? Horizontal { get; set; }
    public VerticalAlignment? Vertical { get; set; }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var size = Measure(context, box.Width, box.Height);
        var width = Horizontal is null ? box.Width : Math.Min(size.Width, box.Width);
        var height = Vertical is null ? box.Height : Math.Min(size.Height, box.Height);
        var x = Horizontal switch
        {
            HorizontalAlignment.Center => box.X + (box.Width - width) / 2,
            HorizontalAlignment.Right => box.Right - width,
            _ => box.X
        };
        var y = Vertical switch
        {
            VerticalAlignment.Middle => box.Y + (box.Height - height) / 2,
            VerticalAlignment.Bottom => box.Bottom - height,
            _ => box.Y
        };
        base.Draw(context, new XRect(x, y, width, height));
    }
}

/// <summary>Limits (or fixes, when minimum and maximum agree) the width and height of the child.</summary>
internal sealed class ConstraintElement : Container
{
    public double? MinWidth { get; set; }
    public double? MaxWidth { get; set; }
    public double? MinHeight { get; set; }
    public double? MaxHeight { get; set; }

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var availableWidth = Math.Min(width, MaxWidth ?? double.PositiveInfinity);
        var availableHeight = Math.Min(height, MaxHeight ?? double.PositiveInfinity);
        var inner = base.Measure(context, availableWidth, availableHeight);
        return new XSize(
            Math.Max(MinWidth ?? 0, Math.Min(inner.Width, availableWidth)),
            Math.Max(MinHeight ?? 0, Math.Min(inner.Height, availableHeight)));
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box) =>
        base.Draw(context, new XRect(box.X, box.Y,
            Math.Max(MinWidth ?? 0, Math.Min(box.Width, MaxWidth ?? box.Width)),
            Math.Max(MinHeight ?? 0, Math.Min(box.Height, MaxHeight ?? box.Height))));
}

/// <summary>Takes the whole width offered.</summary>
internal sealed class ExtendElement : Container
{
    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height) =>
        new(width, base.Measure(context, width, height).Height);
}

/// <summary>Draws the child at its own size rather than the whole box.</summary>
internal sealed class ShrinkElement : Container
{
    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var size = Measure(context, box.Width, box.Height);
        base.Draw(context, new XRect(box.X, box.Y, Math.Min(size.Width, box.Width), Math.Min(size.Height, box.Height)));
    }
}

/// <summary>Keeps the child on one page.</summary>
internal sealed class ShowEntireElement : Container
{
    /// <inheritdoc/>
    public override IEnumerable<Block> Split(RenderContext context, double width) => [Block.Whole(this, context, width)];
}

/// <summary>The child, clickable as a link to a web address.</summary>
internal sealed class HyperlinkElement(string url) : Container
{
    /// <summary>The web address.</summary>
    public string Url { get; } = url;

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        base.Draw(context, box);
        if (context.Page is { } page)
        {
            // Link areas are in PDF space, whose origin is the page's bottom-left corner.
            var pageHeight = page.Height.Point;
            page.AddWebLink(new PdfRectangle(new XRect(box.X, pageHeight - box.Bottom, box.Width, box.Height)), Url);
        }
    }
}
