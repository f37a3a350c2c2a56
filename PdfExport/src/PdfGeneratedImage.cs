namespace PdfExport;

/// <summary>
/// An image drawn for the report of one measurement (e.g. a 3D view of its texture map), shown on the measurement's
/// page under its title.
/// </summary>
/// <param name="Title">The caption of the image.</param>
/// <param name="Jpeg">The image as JPEG bytes.</param>
public record PdfGeneratedImage(string Title, byte[] Jpeg);
