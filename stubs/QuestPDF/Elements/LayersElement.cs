// Part of the QuestPDF stand-in (layout of the QuestPDF library's Layers): elements drawn over one another.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Layers drawn over one another in the order they were added; the primary layer gives the size.
/// </summary>
internal sealed class LayersElement : Element
{
    #region Properties

    /// <summary>The layers, bottom first.</summary>
    public List<(bool Primary, Container Layer)> Layers { get; } = [];

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height) =>
        Layers.Where(entry => entry.Primary).Select(entry => entry.Layer.Measure(context, width, height)).FirstOrDefault();

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        foreach (var (_, layer) in Layers)
        {
            layer.Draw(context, box);
        }
    }

    #endregion
}
