/*
 * Builds a PDF report with a cover page followed by one page per measurement, and can embed the
 * measurements as a zip archive attached to the PDF. Generate reads the measurements synchronously
 * and adds a QuestPDF page for each. When files are included, it also exports each measurement to
 * a temporary .rae file and adds that file to the archive. The PDF is then rendered, and the
 * archive is attached in a second pass. Temporary files go into one random directory that is
 * removed at the end. Progress is reported as a fraction plus a stage: 0 for pages, 1 for
 * rendering, 2 for attaching.
 */
using System.IO.Compression;
using PdfExport.Helpers;
using PdfExport.Pages;
using PdfExport.Views;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.Sdk.Porter.Business;

namespace PdfExport;

public static class PdfExport
{
    
    /// <summary>
    /// Used by the cover page and by every measurement page, so all pages get A4 size, 8 mm
    /// margins, a white background and 9 pt default text.
    /// </summary>
    private static void SetPageDefaults(PageDescriptor page)
    {
        page.Size(PageSizes.A4);
        page.Margin(8, Unit.Millimetre);
        page.PageColor(Colors.White);
        page.DefaultTextStyle(x => x.FontSize(9));
    }
    
    /// <summary>
    /// Returns true once the PDF is saved at filePath, and false on cancellation or on any
    /// exception; measurementCount only scales progress and does not limit how many measurements
    /// are read.
    /// </summary>
    public static bool Generate(
        object generalInformation,
        IAsyncEnumerable<MeasurementComponentMetaTuple> measurements,
        string filePath,
        PdfConfig options,
        int measurementCount,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken)
    {
        var reportInfo = AttributeHelper.GetCoverProperties(generalInformation);
        QuestPDF.Settings.License = LicenseType.Community;
        // The random directory holds the zip archive, the per-measurement .rae files and the
        // intermediate PDF, so deleting it in the finally block removes them together.
        var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var zipFilePath = Path.Combine(tempPath, "export.raa");

        try
        {
            Directory.CreateDirectory(tempPath);

            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    
                    SetPageDefaults(page);
                    
                    page.Content()
                        .Element(element => CoverPage.Render(element, reportInfo, options.Cover));

                    page.Footer()
                        .Element(element => Footer.Render(element, options.Footer));
                });
                uint index = 0;

                using var zipArchive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create);

                foreach (var measurement in measurements.ToBlockingEnumerable())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Leaving the document lambda stops adding pages, and cancellation is then
                        // reported as false.
                        return;
                    }
                    
                    index++;
                    // Copies the shared counter so that a page lambda run after the loop has moved
                    // on still sees its own number.
                    var indexClosure = index;
                    container.Page(page =>
                    {
                        SetPageDefaults(page);
                        
                        page.Content()
                            .Element(elementContainer => MeasurementPage.Compose(elementContainer, indexClosure, measurement,
                                options));

                        page.Footer()
                            .Element(element => Footer.Render(element, options.Footer));
                    });
                    
                    if (options.IncludeFiles)
                    {
                        var exporter = new RaeFileExporter();
                        var collection = new[] { measurement };
                        var exportOptions = new RaeBinaryExportOptions() { Language = "en-US", IncludeFiles = true, CompressionLevel = ExportCompressionLevel.High};
                        // Waits on the asynchronous export and keeps only the byte array from its
                        // result.
                        var (_, bytes) = exporter.ExportMeasurementsToByteArray(collection, exportOptions).Result;
                        
                        string tempFile = Path.Combine(tempPath, $"{measurement.Meta.SourceIdentifier}.rae");
                        File.WriteAllBytes(tempFile, bytes);
                        zipArchive.CreateEntryFromFile(tempFile, $"{measurement.Meta.SourceIdentifier}.rae", CompressionLevel.SmallestSize);
                    }

                    // For example, with measurementCount 4 the second measurement reports 0.5 in
                    // stage 0.
                    progressUpdate((double)index / measurementCount, 0);
                }
            });

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // With attachments, the PDF is first rendered to an intermediate path and only the
            // copy with the attachment is saved to filePath; otherwise it is written straight to
            // filePath.
            var pdfFilePath = options.IncludeFiles ? Path.Combine(tempPath, Path.GetTempFileName()) : filePath;
            
            progressUpdate(0, 1);
            document.GeneratePdf(pdfFilePath);
            progressUpdate(1, 1);
            
            if (options.IncludeFiles)
            {
                progressUpdate(0, 2);
                var file = DocumentOperation.LoadFile(pdfFilePath, null!);
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                string fileName = Path.GetFileName(zipFilePath);
                file.AddAttachment(new DocumentOperation.DocumentAttachment()
                {
                    FilePath = zipFilePath,
                    AttachmentName = fileName,
                    Description = "Jalsavo Appearance Elements File",
                    MimeType = "application/vnd.jalsavo.rae+binary"
                });
                
                file.Save(filePath);
                if(File.Exists(pdfFilePath))
                    File.Delete(pdfFilePath);
                
                progressUpdate(1, 2);
            }
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            // Runs on success, cancellation and failure alike, removing the temporary directory
            // and everything in it.
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }
        }
        return true;
    }

}
