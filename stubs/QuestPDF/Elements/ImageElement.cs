// Part of the QuestPDF stand-in (layout of the QuestPDF library's Image): a PNG or JPEG image.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// A PNG or JPEG image, scaled to the width it is offered, or to fit the offered box, keeping its proportions. Bytes
/// that are empty (a missing resource) take no space.
/// </summary>
internal sealed class ImageElement(byte[] data) : Element
{
    #region Fields

    private XImage? _image;
    private bool _loaded;

    #endregion

    #region Properties

    /// <summary>The quality the caller asked for; the image is embedded as it is.</summary>
    public ImageCompressionQuality? CompressionQuality { get; set; }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        if (Load() is not { } image || image.PixelWidth == 0 || image.PixelHeight == 0 || double.IsInfinity(width))
        {
            return new XSize(0, 0);
        }

        var scale = width / image.PixelWidth;
        if (!double.IsInfinity(height))
        {
            scale = Math.Min(scale, height / image.PixelHeight);
        }

        return new XSize(image.PixelWidth * scale, image.PixelHeight * scale);
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var size = Measure(context, box.Width, box.Height);
        if (_image is not null && size.Width > 0 && size.Height > 0)
        {
            context.Graphics.DrawImage(_image, box.X, box.Y, size.Width, size.Height);
        }
    }

    /// <summary>The decoded image, or null when there are no bytes.</summary>
    private XImage? Load()
    {
        if (!_loaded)
        {
            _loaded = true;
            // Empty bytes give no image and take no space in this stub; QuestPDF fails when it
            // cannot decode the image data.
            _image = data.Length == 0 ? null : XImage.FromStream(new MemoryStream(data));
        }

        return _image;
    }

    #endregion
}
