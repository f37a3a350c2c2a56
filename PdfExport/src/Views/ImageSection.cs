/*
 * Renders a measurement's configured images as a grid of three equal columns. It gathers every
 * File, FileData and FileReference component, then walks options.Images in order. Each entry's
 * Identifier is matched to a component name, and the match is drawn as a bordered cell with a
 * header and the image, optionally over a surface image named by the same entry.
 */
using PdfExport.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace PdfExport.Views;

public static class ImageSection
{
    public static void Compose(ColumnDescriptor container, MeasurementComponent measurementComponent, PdfConfig options)
    {
        container.Item().Table(table =>
        {
            table.ColumnsDefinition(handler =>
            {
                handler.RelativeColumn(1);
                handler.RelativeColumn(1);
                handler.RelativeColumn(1);
            });
            
            var row = 0;
            var measurementComponents = new[] { MeasurementTypes.File, MeasurementTypes.FileData, MeasurementTypes.FileReference }.SelectMany(measurementComponent.GetAllWithType).ToList();
            foreach (var metric in options.Images)
            {
                // The first component with that name wins; entries without a match add nothing and
                // do not advance the counter.
                var component = measurementComponents.FirstOrDefault(component => component.Name == metric.Identifier);
                
                if (component is null) { continue; }
                
                if (component.Data is FileBinaryData fileData)
                {
                    // A null MIME type passes this check, and only a known non-image type is
                    // skipped.
                    if (fileData.MimeType?.StartsWith("image/") == false) { continue; }
                    const float maxSize = 177f;

                    // Cells at odd counter values get 3 points of horizontal padding, and
                    // ShowEntire keeps the whole cell together.
                    table.Cell().PaddingHorizontal(row % 2 != 0 ? 3 : 0).PaddingVertical(3).ShowEntire()
                        .Border(1)
                        .BorderColor(Colors.Grey.Lighten2)
                        .Column(decoration =>
                    {
                        decoration.Item().ExtendHorizontal()
                            .Background(Colors.Grey.Lighten5).BorderColor(Colors.Grey.Lighten2).Padding(1).BorderBottom(1f).BorderColor(Colors.Grey.Lighten2).PaddingLeft(5).Column(headerColumn =>
                        {
                            headerColumn.Item().PaddingBottom(3).Text(metric.Name);
                        });  
                        // The image area is fixed at 177 points high, with both images capped to
                        // 177 by 177 and centred inside it.
                        decoration.Item().Height(maxSize).Layers(layers =>
                        {
                            if (metric.SurfaceImage != null)
                            {
                                var surfaceImageComponent = measurementComponents.FirstOrDefault(fileComponent => fileComponent.Name == metric.SurfaceImage);
                                // Unlike the main image, the surface image needs a non-null image
                                // MIME type; otherwise only the main image is drawn.
                                if (surfaceImageComponent?.Data is FileBinaryData { MimeType: not null } fileBinaryData
                                    && fileBinaryData.MimeType.StartsWith("image/"))
                                {
                                    layers.Layer().AlignMiddle().AlignCenter()
                                        .MaxHeight(maxSize).MaxWidth(maxSize)
                                        .Image(fileBinaryData.BinaryData)
                                        .WithCompressionQuality(options.ImageCompressionQuality);
                                }
                            }
                            layers.PrimaryLayer().AlignMiddle().AlignCenter()
                                .MaxHeight(maxSize).MaxWidth(maxSize)
                                .Image(fileData.BinaryData)
                                .WithCompressionQuality(options.ImageCompressionQuality);
                        });
                    });
                }
                // The counter advances for every matched component, including ones whose data is
                // not FileBinaryData and so add no cell.
                row++;
            }
        });
    }
}
