using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace PdfExport.Views;

/// <summary>
/// The images drawn for a measurement by <see cref="PdfConfig.GeneratedImageProvider"/>, each under its title.
/// </summary>
public static class GeneratedImageSection
{
    /// <summary>The largest height of one image, in points.</summary>
    private const float MaxImageHeight = 300f;

    /// <summary>Adds the measurement's generated images to its page, each kept whole on one page.</summary>
    public static void Compose(ColumnDescriptor column, MeasurementComponentMetaTuple measurement, PdfConfig options)
    {
        // A missing provider, or a provider that returns null, gives no images.
        var images = options.GeneratedImageProvider?.Invoke(measurement) ?? [];

        // Null entries and images with null or empty bytes are skipped.
        foreach (var image in images.Where(image => image is { Jpeg.Length: > 0 }))
        {
            // ShowEntire moves the title and its image to the next page together rather than
            // splitting them.
            column.Item().ShowEntire().PaddingTop(8).Column(imageColumn =>
            {
                imageColumn.Item().PaddingBottom(3).Text(image.Title).FontSize(11).Bold();
                imageColumn.Item().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(3).AlignCenter()
                    .MaxHeight(MaxImageHeight)
                    .Image(image.Jpeg)
                    .WithCompressionQuality(options.ImageCompressionQuality);
            });
        }
    }
}
