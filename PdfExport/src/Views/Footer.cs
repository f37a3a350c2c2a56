/*
 * Lays out the page footer as three equal-width parts: a linked logo on the left, the configured
 * text in the centre and the page counter on the right.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace PdfExport.Views
{
    public static class Footer
    {
        public static void Render(IContainer container, PdfFooter footerOptions)
        {
            container
                .Row(row =>
                {
                    // The logo is capped at 100 points wide inside its third of the row.
                    row
                        .RelativeItem()
                        .AlignLeft()
                        .Width(100)
                        .Hyperlink(footerOptions.LogoLink)
                        .Image(footerOptions.Logo);
                    
                    row
                        .RelativeItem()
                        .AlignCenter()
                        .Text(footerOptions.Text);
                    
                    row
                        .RelativeItem()
                        .AlignRight()
                        .Text(text =>
                        {
                            // Renders as, for example, 3/12 on the third of twelve pages.
                            text.CurrentPageNumber();
                            text.Span("/");
                            text.TotalPages();
                        });
                });
        }
    }
}
