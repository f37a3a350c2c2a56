// Part of the QuestPDF stand-in (QuestPDF's layout engine and PDF writer): flows each page set's content over pages,
// with the footer at the bottom of every page, and draws them with PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Fluent;

namespace QuestPDF.Rendering;

/// <summary>
/// Lays out page sets and writes them as a PDF file. A page set's content is cut into blocks (column items, table
/// rows); a block that does not fit below the previous ones starts a new page.
/// </summary>
internal static class PdfRenderer
{
    #region Methods

    /// <summary>Writes the page sets as a PDF file.</summary>
    public static void Render(IReadOnlyList<PageDescriptor> pageSets, string filePath)
    {
        SystemFontResolver.Register();

        var measuring = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var pages = new List<(PageDescriptor PageSet, double FooterHeight, List<(Block Block, double Y)> Blocks)>();

        foreach (var pageSet in pageSets)
        {
            var context = new RenderContext(measuring, pageSet.TextStyle);
            var margin = pageSet.MarginPoints;
            var width = pageSet.PageSize.Width - 2 * margin;
            var footerHeight = pageSet.FooterSlot.Measure(context, width, pageSet.PageSize.Height).Height;
            var contentHeight = pageSet.PageSize.Height - 2 * margin - footerHeight;

            var blocks = new List<(Block, double)>();
            var y = 0d;
            foreach (var block in pageSet.ContentSlot.Split(context, width))
            {
                // A block taller than the content area still goes onto a page of its own and runs
                // past the bottom; QuestPDF splits such content where it can or reports a layout
                // error.
                if (blocks.Count > 0 && y + block.Height > contentHeight + 0.01)
                {
                    pages.Add((pageSet, footerHeight, blocks));
                    blocks = [];
                    y = 0;
                }

                blocks.Add((block, y));
                y += block.Height;
            }

            pages.Add((pageSet, footerHeight, blocks));
        }

        using var document = new PdfDocument();
        for (var index = 0; index < pages.Count; index++)
        {
            var (pageSet, footerHeight, blocks) = pages[index];
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(pageSet.PageSize.Width);
            page.Height = XUnit.FromPoint(pageSet.PageSize.Height);

            using var graphics = XGraphics.FromPdfPage(page);
            var context = new RenderContext(graphics, pageSet.TextStyle) { Page = page, PageNumber = index + 1, TotalPages = pages.Count };
            var margin = pageSet.MarginPoints;
            var width = pageSet.PageSize.Width - 2 * margin;

            graphics.DrawRectangle(new XSolidBrush(RenderContext.ToXColor(pageSet.Background)), 0, 0, pageSet.PageSize.Width, pageSet.PageSize.Height);
            foreach (var (block, y) in blocks)
            {
                block.Draw?.Invoke(context, margin, margin + y);
            }

            pageSet.FooterSlot.Draw(context, new XRect(margin, pageSet.PageSize.Height - margin - footerHeight, width, footerHeight));
        }

        document.Save(filePath);
    }

    #endregion
}
