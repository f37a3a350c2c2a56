// Part of the QuestPDF stand-in (layout of the QuestPDF library's LineHorizontal): a horizontal rule.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>A horizontal line across the whole width.</summary>
internal sealed class LineElement(double thickness) : Element
{
    #region Properties

    /// <summary>The thickness in points.</summary>
    public double Thickness { get; } = thickness;

    /// <summary>The colour.</summary>
    public Color Color { get; set; } = Color.FromRGB(0, 0, 0);

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height) => new(width, Thickness);

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box) =>
        context.Graphics.DrawLine(new XPen(RenderContext.ToXColor(Color), Thickness),
            box.Left, box.Top + Thickness / 2, box.Right, box.Top + Thickness / 2);

    #endregion
}
