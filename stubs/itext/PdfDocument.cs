// Stand-in for iText.Kernel.Pdf's PdfReader, PdfDocument and PdfCatalog: opens a PDF for reading (with
// PDFsharp, in import mode) and gives its catalog dictionary.
using PdfSharpDocument = PdfSharp.Pdf.PdfDocument;
using PdfSharpOpenMode = PdfSharp.Pdf.IO.PdfDocumentOpenMode;
using PdfSharpReader = PdfSharp.Pdf.IO.PdfReader;

namespace iText.Kernel.Pdf;

/// <summary>
/// Reads a PDF file.
/// </summary>
public sealed class PdfReader : IDisposable
{
    private Stream? _stream;

    /// <summary>Opens the PDF file at <paramref name="filename"/> for reading.</summary>
    public PdfReader(string filename)
    {
        _stream = File.OpenRead(filename);
    }

    /// <summary>Parses the file into a PDFsharp document.</summary>
    internal PdfSharpDocument Open() =>
        PdfSharpReader.Open(_stream ?? throw new ObjectDisposedException(nameof(PdfReader)), PdfSharpOpenMode.Import);

    public void Dispose()
    {
        _stream?.Dispose();
        _stream = null;
    }
}

/// <summary>
/// A PDF document read from a <see cref="PdfReader"/>.
/// </summary>
public sealed class PdfDocument : IDisposable
{
    private readonly PdfSharpDocument _document;

    public PdfDocument(PdfReader reader)
    {
        _document = reader.Open();
    }

    /// <summary>Returns the document catalog.</summary>
    public PdfCatalog GetCatalog() => new(new PdfDictionary(_document.Internals.Catalog));

    public void Dispose() => _document.Dispose();
}

/// <summary>
/// The document catalog (the root dictionary).
/// </summary>
public sealed class PdfCatalog
{
    private readonly PdfDictionary _dictionary;

    internal PdfCatalog(PdfDictionary dictionary)
    {
        _dictionary = dictionary;
    }

    /// <summary>Returns the catalog's dictionary.</summary>
    public PdfDictionary GetPdfObject() => _dictionary;
}
