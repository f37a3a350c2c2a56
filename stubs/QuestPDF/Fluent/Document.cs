// Stand-in for QuestPDF.Fluent.Document of the QuestPDF library: a document composed of page sets, written as PDF.
using QuestPDF.Infrastructure;
using QuestPDF.Rendering;

namespace QuestPDF.Fluent;

/// <summary>
/// A document: page sets, each with its size, margin, content and footer. The document is composed when it is
/// created; <see cref="GeneratePdf"/> lays it out onto pages and writes it.
/// </summary>
public sealed class Document : IDocumentContainer
{
    #region Fields

    private readonly List<PageDescriptor> _pages = [];

    #endregion

    #region Constructors

    private Document()
    {
    }

    #endregion

    #region Methods

    /// <summary>Composes a document by calling the handler, which adds its pages.</summary>
    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    /// <inheritdoc/>
    public void Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    /// <summary>Lays the document out onto pages and writes it as a PDF file.</summary>
    public void GeneratePdf(string filePath) => PdfRenderer.Render(_pages, filePath);

    #endregion
}
