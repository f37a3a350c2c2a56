/*
 * An image entry by identifier and name, with an optional SurfaceImage string.
 */
namespace PdfExport;

public record PdfImage(string Identifier, string Name, string? SurfaceImage = null);
