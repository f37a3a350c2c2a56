/*
 * Pairs a cover-page label with its raw value for rendering.
 */
namespace PdfExport.Helpers;

internal record CoverProperty(string Name, object Value);
