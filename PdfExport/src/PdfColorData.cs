/*
 * A PdfData carrying only identifier and name, leaving unit and index null.
 */
namespace PdfExport;

public record PdfColorData(string Identifier, string Name) : PdfData(Identifier, Name);
