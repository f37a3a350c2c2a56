// Part of the QuestPDF stand-in (layout of the QuestPDF library's Row): items side by side.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Items side by side, as high as the highest. An auto item is as wide as its content; relative items share the
/// width left, by their sizes.
/// </summary>
internal sealed class RowElement : Element
{
    #region Properties

    /// <summary>The items from left to right: relative size (null for an auto item) and slot.</summary>
    public List<(float? RelativeSize, Container Item)> Items { get; } = [];

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var widths = Widths(context, width);
        var rowHeight = Items.Select((entry, index) => entry.Item.Measure(context, widths[index], height).Height).DefaultIfEmpty(0).Max();
        return new XSize(widths.Sum(), rowHeight);
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var widths = Widths(context, box.Width);
        var x = box.X;
        for (var index = 0; index < Items.Count; index++)
        {
            Items[index].Item.Draw(context, new XRect(x, box.Y, widths[index], box.Height));
            x += widths[index];
        }
    }

    /// <summary>The width of each item.</summary>
    private double[] Widths(RenderContext context, double width)
    {
        var widths = new double[Items.Count];
        var left = width;
        for (var index = 0; index < Items.Count; index++)
        {
            if (Items[index].RelativeSize is null)
            {
                widths[index] = Math.Min(left, Items[index].Item.Measure(context, left, double.PositiveInfinity).Width);
                left -= widths[index];
            }
        }

        var totalSize = Items.Sum(entry => entry.RelativeSize ?? 0);
        for (var index = 0; index < Items.Count; index++)
        {
            if (Items[index].RelativeSize is { } size && totalSize > 0)
            {
                widths[index] = Math.Max(0, left) * size / totalSize;
            }
        }

        return widths;
    }

    #endregion
}
