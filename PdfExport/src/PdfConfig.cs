/*
 * Bundles export options: metrics, images, file inclusion, compression, footer, plus optional
 * cover and per-component generated-image callback.
 */
using QuestPDF.Infrastructure;
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace PdfExport;

public record PdfConfig(List<PdfData> Metrics, List<PdfImage> Images, bool IncludeFiles, ImageCompressionQuality ImageCompressionQuality, PdfFooter Footer, PdfCover? Cover = null, Func<MeasurementComponentMetaTuple, IReadOnlyList<PdfGeneratedImage>>? GeneratedImageProvider = null);
