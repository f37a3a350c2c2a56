/*
 * Lays out the cover page as one column: an optional logo, a fixed title and brand row above a
 * rule, then one headed block per section. The sections come in the same grouped shape that
 * AttributeHelper.GetCoverProperties builds. Each property prints as a bold name with a colon,
 * followed by its value formatted through ToFormattedString.
 */
using PdfExport.Helpers;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PdfExport.Pages;

internal static class CoverPage
{
    internal static void Render(IContainer container, Dictionary<string, List<CoverProperty>> reportInfo, PdfCover? coverOptions)
    {
        container.Column(column =>
        {
            if (coverOptions is not null)
            {
                // The logo sits in a full-width item so that the alignment below places it across
                // the whole page width.
                column.Item().ExtendHorizontal().Element(logoElementContainer =>
                {
                    void addCompanyLogo(IContainer imageContainer)
                    {
                        imageContainer
                            .PaddingTop(50)
                            .MaxWidth(coverOptions.MaxWidth)
                            .MaxHeight(coverOptions.MaxHeight)
                            .Image(coverOptions.Logo);   
                    }
                    
                    // Center and Right are matched explicitly, and any other alignment value falls
                    // through to left.
                    if (coverOptions.Alignment == HorizontalAlignment.Center)
                    {
                        logoElementContainer
                            .AlignCenter()
                            .Element(addCompanyLogo);
                    }
                    else if (coverOptions.Alignment == HorizontalAlignment.Right)
                    {
                        logoElementContainer.AlignRight()
                            .Element(addCompanyLogo);
                    }
                    else
                    {
                        logoElementContainer.AlignLeft()
                            .Element(addCompanyLogo);
                    }
                });
            }

            // Without a logo the title gets 100 points of top padding; with one it gets 50,
            // because the logo already carries 50 of its own.
            column.Item().PaddingTop(coverOptions is null ? 100 : 50).PaddingBottom(10).Text("Measurement Report").FontSize(20).Bold().FontColor(Colors.Black.WithAlpha(200));
            
            column.Item().Row(row =>
            {
                row.AutoItem().AlignMiddle().Width(30).Image(PdfAssets.AppearanceElementsLogo);
                row.AutoItem().PaddingLeft(5)
                    .Text("Appearance Elements")
                    .Bold()
                    .FontSize(25);
            }); 

            column.Item().PaddingTop(10).LineHorizontal(3).LineColor(Colors.Blue.Accent3);
            
            // Sections appear in the dictionary's enumeration order, each with a 60-point gap
            // above its heading and its properties listed beneath.
            foreach (var (section, properties) in reportInfo)
            {
                column.Item().PaddingTop(60).PaddingBottom(10).Text(section).FontSize(17).Bold();

                foreach (var value in properties)
                {
                    column.Item().PaddingTop(10).Text(span =>
                    {
                        span.Element(TextInjectedElementAlignment.AboveBaseline).Text(value.Name + ":").FontSize(10).Bold();
                        span.Element(TextInjectedElementAlignment.AboveBaseline).PaddingLeft(5).Text(value.Value.ToFormattedString()).FontSize(10);
                    });
                }
            }
        });
    }
}
