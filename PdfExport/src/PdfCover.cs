/*
 * Cover logo bytes and alignment; maximum width and height default to 200.
 */
using QuestPDF.Infrastructure;

namespace PdfExport;

public record PdfCover(byte[] Logo, HorizontalAlignment Alignment, float MaxWidth = 200, float MaxHeight = 200);
