/*
 * Adds a bordered table of metric labels and values to a page column, with two label/value pairs
 * per row. The metrics in the options decide the order and the labels. Each metric is matched by
 * identifier against the measurement's Single and Colour components. Colour metrics get a swatch
 * and RGB/hex text; others get formatted text, or a dash when no value is found.
 */
using PdfExport.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace PdfExport.Views;

public static class DataTable
{
    /// <summary>
    /// All cells share a 1 pt light grey border, a full-width background and 2 pt by 5 pt padding;
    /// header and value cells differ only in background colour.
    /// </summary>
    private static IContainer DefaultCellStyle(IContainer container, string backgroundColor)
    {
        return container
            .Border(1, Unit.Point)
            .BorderColor(Colors.Grey.Lighten2)
            .ExtendHorizontal()
            .Background(backgroundColor)
            .PaddingVertical(2, Unit.Point)
            .PaddingHorizontal(5, Unit.Point)
            .AlignMiddle();
    }

    private static IContainer HeaderCellStyle(IContainer headerCellContainer)
    {
        return DefaultCellStyle(headerCellContainer, Colors.Grey.Lighten4);
    }

    private static IContainer ValueCellStyle(IContainer cellContainer)
    {
        return DefaultCellStyle(cellContainer, Colors.White);
    }

    public static void Compose(
        this ColumnDescriptor column,
        MeasurementComponent data,
        PdfConfig options)
    {
        // Without components, no table is added at all.
        if (data.Components == null!)
            return;
        
        column
            .Item()
            .Shrink()
            .Table( table =>
            {
                table.ColumnsDefinition(columns =>
                        {
                            // The label columns are fixed at 80 pt, and the two value columns
                            // split the remaining width equally.
                            columns.ConstantColumn(80);
                            columns.RelativeColumn();
                            columns.ConstantColumn(80);
                            columns.RelativeColumn();
                        }
                    );
                uint row = 1;
                uint iterator = 0;

                // Single components come before Colour ones, so when both share a name,
                // FirstOrDefault picks the Single one.
                var components = data.GetAllWithType(MeasurementTypes.Single).Concat(data.GetAllWithType(MeasurementTypes.Colour)).ToList();
            
                foreach (var metric in options.Metrics)
                {
                    var measurementComponent = components.FirstOrDefault(component => component.Name == metric.Identifier);
                
                    // Even iterations fill columns 1 and 2 and odd ones fill columns 3 and 4 of
                    // the same row; with three metrics, the first two share row 1 and the third
                    // sits alone in row 2.
                    var col = iterator % 2 == 0 ? 1u : 3u;
                    var valueCol = iterator % 2 == 0 ? 2u : 4u;

                    table.Cell().Row(row).Column(col).Element(HeaderCellStyle).AlignRight()
                        .Text($"{metric.Name}:")
                        .FontSize(9)
                        .Bold();
                    
                    if (metric is PdfColorData)
                    {
                        table
                            .Cell()
                            .Row(row)
                            .Column(valueCol)
                            .AlignLeft()
                            .Element(ValueCellStyle)
                            .Row(row =>
                            {
                                // Only a list of exactly three numbers draws a swatch; a missing
                                // or differently shaped value leaves the styled cell empty.
                                if (measurementComponent?.Data?.Value is List<double> { Count: 3 } values)
                                {
                                    // Convert.ToByte rounds to the nearest integer and throws
                                    // OverflowException for values beyond the byte range.
                                    byte red = Convert.ToByte(values[0]);
                                    byte green = Convert.ToByte(values[1]);
                                    byte blue = Convert.ToByte(values[2]);
                                    Span<byte> rgbValues = [red, green, blue];
                                    string hexColor = Convert.ToHexString(rgbValues); // e.g., 3A1D8E for RGB 58,29,142

                                    row
                                        .AutoItem()
                                        .Width(10, Unit.Point)
                                        .Height(10, Unit.Point)
                                        .Background(Color.FromRGB(red, green, blue))
                                        .BorderColor(Colors.Grey.Darken2);

                                    row
                                        .AutoItem()
                                        .Text($" R: {red}; G: {green}; B: {blue}; #{hexColor}");
                                }
                            });
                    }
                    else
                    {
                        table
                            .Cell()
                            .Row(row)
                            .Column(valueCol)
                            .AlignLeft()
                            .Element(ValueCellStyle)
                            .Text(measurementComponent?.Data?.Value.ToFormattedString(
                                metric.Unit,
                                metric.Index) ?? " - ")
                            .FontSize(9);
                    }
                
                    // The row advances only after the right-hand pair has been placed.
                    if (iterator % 2 == 1)
                    {
                        row++;
                    }

                    iterator++;
                }
            }
        );
    }
}
