/*
 * Adds a row with a bold "label:" of at least 50 points and the text padded 10 points; null or
 * empty text adds nothing.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace PdfExport.Views;

public static class LabelExtensions
{
    public static void Label(this IContainer container, string label, string text)
    {
        if (string.IsNullOrEmpty(text)) { return; }

        container
            .PaddingVertical(1)
            .Row(row =>
            {
                row.AutoItem().MinWidth(50).Text(label + ":").Bold();
                row.AutoItem().PaddingHorizontal(10).Text(descriptor =>
                {
                    descriptor.Span(text);
                });
            });
    }
}
