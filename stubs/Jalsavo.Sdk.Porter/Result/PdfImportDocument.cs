// Stand-in for the document description the maker's porter SDK hands to a PDF import's report callback.
namespace Jalsavo.Sdk.Porter.Result;

/// <summary>
/// A document found in an imported PDF: an attachment. The member names follow the SDK's report messages.
/// </summary>
/// <param name="name">The attachment's name.</param>
public record PdfImportDocument(string name);
