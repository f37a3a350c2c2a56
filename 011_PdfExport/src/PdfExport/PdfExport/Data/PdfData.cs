namespace PdfExport;

public record PdfData(string Identifier, string Name, string? Unit = null, int? Index = null);
