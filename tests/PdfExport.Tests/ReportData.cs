/*
 * Builds the sample inputs that the PDF export tests hand to the exporter. It produces the
 * report's cover information, one measurement tuple and a vault-shaped copy of it, a PdfConfig,
 * and an async stream of measurements. Each measurement holds a composite "Texture" component with
 * a gloss value, an RGB colour and a small PNG image. The component names used in Measurement are
 * the same keys that Config asks for, which is how the exporter matches data to report rows and
 * images.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using PdfExport.Attributes;
using QuestPDF.Infrastructure;

namespace PdfExport.Tests;

/// <summary>The report's general information as the app's PdfInformation gives it (that type lives in the WPF app).</summary>
public record ReportInformation
{
    /// <summary>
    /// The first argument of PdfCover is the cover section and the second is the row label, so
    /// General and Company each get their own group.
    /// </summary>
    [PdfCover("General", "Report Date")] public DateTime Date { get; set; }
    [PdfCover("General", "Name")] public string? Name { get; set; }
    [PdfCover("Company", "Name")] public string? CompanyName { get; set; }
    [PdfCover("Company", "Address")] public string? CompanyAddress { get; set; }
    /// <summary>
    /// It has no PdfCover attribute, so the cover builder skips it even when it holds a value.
    /// </summary>
    public string? NotOnTheCover { get; set; }
}

/// <summary>Measurements and report settings as the app's export hands them to <see cref="PdfExport.Generate"/>.</summary>
internal static class ReportData
{
    /// <summary>A 4 × 3 pixel blue PNG.</summary>
    public static readonly byte[] SurfaceImage = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR42mOQizoBRww4OQAcvg8BoeMkaQAAAABJRU5ErkJggg==");

    /// <summary>
    /// A fresh instance is built on every read, so a test that changes one copy leaves other tests
    /// unaffected.
    /// </summary>
    public static ReportInformation Information => new()
    {
        Date = new DateTime(2025, 3, 4, 10, 20, 30),
        Name = "Door panels",
        CompanyName = "ACME Coatings",
        CompanyAddress = "1 Paint Street, Leeds"
    };

    /// <summary>
    /// For example, Measurement("A", 61.5) gives MeasurementIdentifier "component-A", Name "Panel
    /// A" and a gloss60 value of 61.5. Each call builds new objects, but every image component
    /// shares the one SurfaceImage array.
    /// </summary>
    public static MeasurementComponentMetaTuple Measurement(string sourceIdentifier, double gloss) => new()
    {
        Meta = new MeasurementMeta
        {
            SourceIdentifier = sourceIdentifier,
            MeasurementIdentifier = "component-" + sourceIdentifier,
            Name = "Panel " + sourceIdentifier,
            Batch = "Batch 7",
            Comments = "Left door"
        },
        Component = new MeasurementComponent
        {
            Type = MeasurementTypes.Composite,
            Name = "Texture",
            Components =
            [
                new MeasurementComponent { Type = MeasurementTypes.Single, Name = "gloss60", Data = new SingleMeasurementData { Value = gloss } },
                new MeasurementComponent
                {
                    Type = MeasurementTypes.Colour, Name = "surfaceRgb",
                    Data = new SingleMeasurementData { Value = new List<double> { 200, 120, 40 } }
                },
                new MeasurementComponent
                {
                    Type = MeasurementTypes.FileReference, Name = "surfaceImage",
                    Data = new FileBinaryData { Filename = "surface.png", MimeType = "image/png", BinaryData = SurfaceImage }
                }
            ]
        }
    };

    /// <summary>
    /// The same measurement as the vault gives it back with its files (the device SDK's layout): values as singles
    /// inside composite containers, the image as loaded file data.
    /// </summary>
    public static MeasurementComponentMetaTuple VaultMeasurement(string sourceIdentifier, double gloss)
    {
        // The new measurement comes from Measurement, so reshaping it here cannot change any other
        // tuple.
        var measurement = Measurement(sourceIdentifier, gloss);
        // The children are taken by position, so this depends on Measurement keeping the order
        // gloss, colour, image.
        var (value, colour, image) = (measurement.Component.Components[0], measurement.Component.Components[1], measurement.Component.Components[2]);
        // A record's with expression makes a shallow copy that differs only in Type. The names and
        // data are kept, while each value now sits one level down inside its own composite.
        measurement.Component.Components =
        [
            new MeasurementComponent { Type = MeasurementTypes.Composite, Name = "gloss", Components = [value] },
            new MeasurementComponent { Type = MeasurementTypes.Composite, Name = "colour", Components = [colour with { Type = MeasurementTypes.Single }] },
            image with { Type = MeasurementTypes.FileData }
        ];
        return measurement;
    }

    /// <summary>
    /// No measurement built here has a component named "haze", so that row has no data in these
    /// tests.
    /// </summary>
    public static PdfConfig Config(bool includeFiles) => new(
        [new PdfData("gloss60", "Gloss 60", "GU"), new PdfColorData("surfaceRgb", "Surface colour"), new PdfData("haze", "Haze")],
        [new PdfImage("surfaceImage", "Surface")],
        includeFiles,
        ImageCompressionQuality.Medium,
        new PdfFooter(),
        new PdfCover(PdfAssets.JalsavoInstrumentsLogo, HorizontalAlignment.Center, 200, 200));

    public static async IAsyncEnumerable<MeasurementComponentMetaTuple> Stream(params MeasurementComponentMetaTuple[] measurements)
    {
        foreach (var measurement in measurements)
        {
            // Yielding before each item makes the consumer receive the measurements asynchronously
            // rather than all in one synchronous pass.
            await Task.Yield();
            yield return measurement;
        }
    }
}
