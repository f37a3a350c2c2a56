using QuestPDF.Infrastructure;

namespace PdfExport;

public record PdfConfig(List<PdfData> Metrics, List<PdfImage> Images, bool IncludeFiles, ImageCompressionQuality ImageCompressionQuality, PdfFooter Footer, PdfCover? Cover = null);
