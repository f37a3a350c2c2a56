/*
 * Composes one measurement's section: a heading with its index and optional parenthesised name, a
 * rule, and a two-column table of non-empty metadata. The data table, image grid and generated
 * images are then appended to the same column in that order.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Jalsavo.DataVault.Entities.Business.Tuples;
using PdfExport.Views;

namespace PdfExport.Pages;

public static class MeasurementPage
{
    public static void Compose(IContainer container, uint index, MeasurementComponentMetaTuple data, PdfConfig options)
    {
        container.Column(column =>
        {
            var nameStr = string.IsNullOrEmpty(data.Meta.Name) ? "" : $"({data.Meta.Name})";
            
            column.Item().Text($"Measurement {index} {nameStr}").FontSize(15).Bold().FontColor(Colors.Black.WithAlpha(200));
            column.Item().PaddingTop(7).PaddingBottom(5).LineHorizontal(2).LineColor(Colors.Blue.Accent3);
            
            column.Item().Shrink().PaddingBottom(3).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    // The label column is fixed at 80 points, and values take the remaining width.
                    columns.ConstantColumn(80);
                    columns.RelativeColumn();
                });

                // The row counter only advances when a value is written, so rows stay contiguous;
                // with an empty Batch and a set Comments, Comments lands on row 1.
                uint row = 1;
                
                void AddMeta(string name, string propertyValue)
                {
                    if (!string.IsNullOrEmpty(propertyValue))
                    {
                        table.Cell().Row(row).Column(1).Text(name + ":").Bold();
                        table.Cell().Row(row).Column(2).Text(propertyValue);
                        row++;
                    }
                }
                
                AddMeta("Batch", data.Meta.Batch);
                AddMeta("Comments", data.Meta.Comments);
            });
            
            DataTable.Compose(column, data.Component, options);
            ImageSection.Compose(column, data.Component, options);
            GeneratedImageSection.Compose(column, data, options);
        });
    }
}
