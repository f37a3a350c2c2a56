/*
 * Tests PdfExport.Generate, which writes a report PDF from report information and a stream of
 * measurements, reports progress through a callback and returns whether it finished. The tests
 * read the file back with PdfPig to check page text, images and embedded files. They read the
 * embedded archive back with RaeFileImporter. Each test class instance writes into its own temp
 * folder, which Dispose removes.
 */
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using UglyToad.PdfPig;

namespace PdfExport.Tests;

public sealed class PdfExportTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("pdf-export-tests-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Joining the words with single spaces lets the asserts match whole phrases whatever their
    /// positions on the page.
    /// </summary>
    private static string Words(UglyToad.PdfPig.Content.Page page) => string.Join(" ", page.GetWords().Select(word => word.Text));

    [Fact]
    public void Generate_writes_a_cover_with_the_report_information_and_a_page_per_measurement_with_its_values()
    {
        var path = Path.Combine(_folder, "report.pdf");
        var progress = new List<(double, int)>();

        var generated = PdfExport.Generate(ReportData.Information,
            ReportData.Stream(ReportData.Measurement("M-1", 87.25), ReportData.Measurement("M-2", 12.5)),
            path, ReportData.Config(includeFiles: false), 2, (value, step) => progress.Add((value, step)), CancellationToken.None);

        Assert.True(generated);
        using var document = PdfDocument.Open(path);
        var pages = document.GetPages().ToList();
        // A cover page plus one page per measurement makes three pages.
        Assert.Equal(3, pages.Count);

        var cover = Words(pages[0]);
        Assert.Contains("Measurement Report", cover);
        Assert.Contains("Report Date: 2025-03-04 10:20:30", cover);
        Assert.Contains("Name: Door panels", cover);
        Assert.Contains("Name: ACME Coatings", cover);
        Assert.Contains("Address: 1 Paint Street, Leeds", cover);
        // Page numbers appear as current/total on every page, the cover included.
        Assert.Contains("1/3", cover);

        foreach (var (page, index, gloss) in new[] { (pages[1], 1, "87.25"), (pages[2], 2, "12.50") })
        {
            var words = Words(page);
            Assert.Contains($"Measurement {index} (Panel M-{index})", words);
            Assert.Contains("Batch: Batch 7", words);
            // 12.5 is expected as 12.50, so values are shown with two decimals.
            Assert.Contains($"Gloss 60: {gloss} GU", words);
            Assert.Contains("R: 200; G: 120; B: 40; #C87828", words);
            // A missing value is shown as "-".
            Assert.Contains("Haze: -", words);
            Assert.Contains("Surface", words);
            Assert.Contains($"{index + 1}/3", words);
            Assert.True(page.GetImages().Count() >= 2, "the surface image and the footer logo");
        }

        // The progress pairs are (value, step). Step 0 reports 0.5 and then 1 as the two
        // measurements are done, and step 1 then goes from 0 to 1.
        Assert.Equal([(0.5, 0), (1, 0), (0, 1), (1, 1)], progress);
    }

    [Fact]
    public async Task With_files_the_pdf_carries_export_raa_from_which_the_importer_reads_the_measurements_back()
    {
        var path = Path.Combine(_folder, "report.pdf");

        var generated = PdfExport.Generate(ReportData.Information,
            ReportData.Stream(ReportData.Measurement("M-1", 87.25), ReportData.Measurement("M-2", 12.5)),
            path, ReportData.Config(includeFiles: true), 2, (_, _) => { }, CancellationToken.None);

        Assert.True(generated);
        byte[] archive;
        using (var document = PdfDocument.Open(path))
        {
            // The attachment adds no page: the document still has the cover and two measurement
            // pages.
            Assert.Equal(3, document.NumberOfPages);
            Assert.True(document.Advanced.TryGetEmbeddedFiles(out var files));
            var file = Assert.Single(files);
            Assert.Equal("export.raa", file.Name);
            archive = file.Bytes.ToArray();
        }

        // The importer reads the archive bytes taken out of the PDF, giving one result per
        // measurement.
        var (results, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(archive);

        Assert.All(results, result => Assert.True(result.Successful));
        Assert.Equal(["M-1", "M-2"], measurements.Select(measurement => measurement.Meta.SourceIdentifier).Order());
        // The third component of each measurement must carry the same surface image bytes that
        // went in.
        Assert.All(measurements, measurement =>
            Assert.Equal(ReportData.SurfaceImage, Assert.IsType<FileBinaryData>(measurement.Component.Components[2].Data).BinaryData));
    }

    [Fact]
    public void Measurements_as_the_vault_gives_them_show_their_values_in_composites_and_their_loaded_images()
    {
        var path = Path.Combine(_folder, "report.pdf");

        var generated = PdfExport.Generate(ReportData.Information, ReportData.Stream(ReportData.VaultMeasurement("M-1", 87.25)),
            path, ReportData.Config(includeFiles: false), 1, (_, _) => { }, CancellationToken.None);

        Assert.True(generated);
        using var document = PdfDocument.Open(path);
        // PdfPig numbers pages from 1, so page 2 is the first measurement page after the cover.
        var page = document.GetPage(2);
        Assert.Contains("Gloss 60: 87.25 GU", Words(page));
        Assert.Contains("R: 200; G: 120; B: 40; #C87828", Words(page));
        Assert.True(page.GetImages().Count() >= 2, "the surface image and the footer logo");
    }

    [Fact]
    public void A_cancelled_export_returns_false_and_leaves_no_file()
    {
        var path = Path.Combine(_folder, "report.pdf");
        using var cancellation = new CancellationTokenSource();
        // The token is cancelled before Generate starts. It must return false and leave nothing at
        // the path, even with files included.
        cancellation.Cancel();

        var generated = PdfExport.Generate(ReportData.Information, ReportData.Stream(ReportData.Measurement("M-1", 87.25)),
            path, ReportData.Config(includeFiles: true), 1, (_, _) => { }, cancellation.Token);

        Assert.False(generated);
        Assert.False(File.Exists(path));
    }
}
