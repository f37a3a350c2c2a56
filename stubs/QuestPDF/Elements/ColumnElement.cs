// Part of the QuestPDF stand-in (layout of the QuestPDF library's Column): items stacked from top to bottom.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Items stacked from top to bottom, each the full width; a page may break between items.
/// </summary>
internal sealed class ColumnElement : Element
{
    #region Properties

    /// <summary>The items from top to bottom.</summary>
    public List<Container> Items { get; } = [];

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var sizes = Items.Select(item => item.Measure(context, width, double.PositiveInfinity)).ToList();
        return new XSize(sizes.Select(size => size.Width).DefaultIfEmpty(0).Max(), sizes.Sum(size => size.Height));
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var y = box.Y;
        foreach (var item in Items)
        {
            var height = item.Measure(context, box.Width, double.PositiveInfinity).Height;
            item.Draw(context, new XRect(box.X, y, box.Width, height));
            y += height;
        }
    }

    /// <inheritdoc/>
    public override IEnumerable<Block> Split(RenderContext context, double width) =>
        Items.SelectMany(item => item.Split(context, width));

    #endregion
}
