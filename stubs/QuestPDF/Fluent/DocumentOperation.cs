// Stand-in for QuestPDF.Fluent.DocumentOperation of the QuestPDF library: opens a PDF file, adds files to it as
// embedded attachments (PDFsharp's embedded files) and saves it.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace QuestPDF.Fluent;

/// <summary>
/// Changes to an existing PDF file, carried out by <see cref="Save"/>.
/// </summary>
public sealed class DocumentOperation
{
    #region Fields

    private readonly string _filePath;
    private readonly string? _password;
    private readonly List<DocumentAttachment> _attachments = [];

    #endregion

    #region Constructors

    private DocumentOperation(string filePath, string? password)
    {
        _filePath = filePath;
        _password = password;
    }

    #endregion

    #region Methods

    /// <summary>Starts changes to a PDF file.</summary>
    /// <exception cref="FileNotFoundException">There is no such file.</exception>
    public static DocumentOperation LoadFile(string filePath, string? password = null)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The PDF file to change does not exist.", filePath);
        }

        return new DocumentOperation(filePath, password);
    }

    /// <summary>Adds a file to the PDF as an embedded attachment.</summary>
    public DocumentOperation AddAttachment(DocumentAttachment attachment)
    {
        _attachments.Add(attachment);
        return this;
    }

    /// <summary>Writes the PDF with the changes to the path (which may be the file it was loaded from).</summary>
    public void Save(string filePath)
    {
        using var input = new MemoryStream(File.ReadAllBytes(_filePath));
        using var document = _password is null
            ? PdfReader.Open(input, PdfDocumentOpenMode.Modify)
            : PdfReader.Open(input, _password, PdfDocumentOpenMode.Modify);

        foreach (var attachment in _attachments)
        {
            var name = attachment.AttachmentName ?? Path.GetFileName(attachment.FilePath);
            document.AddEmbeddedFile(name, new MemoryStream(File.ReadAllBytes(attachment.FilePath)));
            Describe(document, name, attachment);
        }

        document.Save(filePath);
    }

    /// <summary>Writes the attachment's description and MIME type into its file specification.</summary>
    private static void Describe(PdfDocument document, string name, DocumentAttachment attachment)
    {
        var names = document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles")?.Elements.GetArray("/Names");
        if (names is null)
        {
            return;
        }

        for (var index = 0; index + 1 < names.Elements.Count; index += 2)
        {
            if (names.Elements.GetString(index) != name || names.Elements.GetDictionary(index + 1) is not { } fileSpecification)
            {
                continue;
            }

            if (attachment.Description is not null)
            {
                fileSpecification.Elements.SetString("/Desc", attachment.Description);
            }

            if (attachment.MimeType is not null && fileSpecification.Elements.GetDictionary("/EF")?.Elements.GetDictionary("/F") is { } embeddedFile)
            {
                embeddedFile.Elements.SetName("/Subtype", attachment.MimeType);
            }
        }
    }

    #endregion

    #region Nested types

    /// <summary>A file to attach.</summary>
    public sealed class DocumentAttachment
    {
        /// <summary>The file to attach.</summary>
        public required string FilePath { get; init; }

        /// <summary>The name it is shown under; the file's name when not set.</summary>
        public string? AttachmentName { get; init; }

        /// <summary>What the file is.</summary>
        public string? Description { get; init; }

        /// <summary>Its MIME type.</summary>
        public string? MimeType { get; init; }
    }

    #endregion
}
