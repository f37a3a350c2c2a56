/*
 * Round-trips measurements through the exporter and importer as byte arrays and checks four
 * behaviours. Metadata, values and attached files survive the trip. Exports without files keep
 * only references to them. A file whose bytes were altered inside the export costs only its own
 * measurement. Bytes in neither format are refused. The Transcode helper gunzips and re-gzips an
 * export, so the tamper test can edit the payload in between.
 */
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.Sdk.Porter.Business;
using Newtonsoft.Json;
using System.IO.Compression;

namespace Jalsavo.AppearanceElements.Porters.Tests;

public class RaeFilePorterTests
{
    /// <summary>
    /// Twelve bytes, so the offset of 5 used when tampering falls inside the image.
    /// </summary>
    private static readonly byte[] _imageBytes = [0x89, 0x50, 0x4e, 0x47, 1, 2, 3, 4, 5, 6, 7, 8];

    /// <summary>
    /// Each measurement holds three components in a fixed order: a gloss value, an RGB list, and,
    /// at index 2, the file carrying the image bytes. Only the source id and the gloss value vary
    /// between calls.
    /// </summary>
    private static MeasurementComponentMetaTuple Measurement(string sourceIdentifier, double gloss) => new()
    {
        Meta = new MeasurementMeta
        {
            Identifier = "meta-" + sourceIdentifier,
            Version = 2,
            SourceIdentifier = sourceIdentifier,
            MeasurementIdentifier = "component-" + sourceIdentifier,
            ModuleIdentifier = "texture",
            MeasurementType = MeasurementTypes.Measurement,
            Timestamp = new DateTimeOffset(2025, 3, 4, 10, 20, 30, TimeSpan.Zero),
            Index = 3,
            Name = "Panel " + sourceIdentifier,
            Batch = "Batch 7",
            Tags = ["door", "left"]
        },
        Component = new MeasurementComponent
        {
            Identifier = "component-" + sourceIdentifier,
            Version = 1,
            Type = MeasurementTypes.Measurement,
            Name = "Texture",
            Source = new MeasurementSource { DeviceIdentifier = "PAX0001", LocationName = "Lab" },
            Components =
            [
                new MeasurementComponent
                {
                    Type = MeasurementTypes.Single, Name = "gloss60", SourceIdentifier = "Dbl0001",
                    Data = new SingleMeasurementData { Value = gloss },
                    Metadata = new Metadata<MeasurementComponent> { Unit = "GU" }
                },
                new MeasurementComponent
                {
                    Type = MeasurementTypes.Colour, Name = "surfaceRgb",
                    Data = new SingleMeasurementData { Value = new List<double> { 200, 120, 40 } }
                },
                new MeasurementComponent
                {
                    Type = MeasurementTypes.File, Name = "surfaceImage",
                    Data = new FileBinaryData { Filename = "surface.png", MimeType = "image/png", BinaryData = _imageBytes }
                }
            ]
        }
    };

    private static string Json(object value) => JsonConvert.SerializeObject(value);

    [Fact]
    public async Task An_import_of_an_export_gives_back_the_same_measurements_with_their_files()
    {
        MeasurementComponentMetaTuple[] measurements = [Measurement("M-1", 87.25), Measurement("M-2", 12.5)];

        var (results, data) = await new RaeFileExporter().ExportMeasurementsToByteArray(
            measurements, new RaeBinaryExportOptions { Language = "en-US", IncludeFiles = true, CompressionLevel = ExportCompressionLevel.Balanced });
        var (importResults, imported) = await new RaeFileImporter().ImportMeasurementsFromByteArray(data);

        // Every export and import result must succeed, and a failure's exception text becomes the
        // assertion message.
        Assert.All(results.Concat(importResults), result => Assert.True(result.Successful, result.Exception?.ToString()));
        Assert.Equal(measurements.Length, imported.Count());
        // Zip pairs by position, so this relies on the import returning measurements in export
        // order.
        foreach (var (original, back) in measurements.Zip(imported))
        {
            var file = Assert.IsType<FileBinaryData>(back.Component.Components[2].Data);
            Assert.Equal(_imageBytes, file.BinaryData);
            // The import attaches SHA-256 hash data to each file, which the original file data
            // does not set.
            Assert.Equal(HashAlgorithms.Sha256, file.HashData.Algorithm);
            Assert.Equal(Json(original.Meta), Json(back.Meta));
            // The file component is left out of this whole-component comparison and checked above
            // through its bytes and hash. The first two components are compared as JSON text.
            Assert.Equal(Json(original.Component with { Components = [.. original.Component.Components.Take(2)] }),
                Json(back.Component with { Components = [.. back.Component.Components.Take(2)] }));
        }
    }

    [Fact]
    public async Task Without_files_the_export_keeps_only_references_to_them()
    {
        var (_, data) = await new RaeFileExporter().ExportMeasurementsToByteArray(
            [Measurement("M-1", 87.25)], new RaeBinaryExportOptions { IncludeFiles = false });

        var imported = (await new RaeFileImporter().ImportMeasurementsFromByteArray(data)).Measurements.Single();

        var file = imported.Component.Components[2].Data;
        Assert.IsNotType<FileBinaryData>(file);
        // Only a reference remains, still carrying the file name.
        Assert.Equal("surface.png", Assert.IsType<FileReferenceData>(file).Filename);
    }

    [Fact]
    public async Task A_measurement_whose_file_no_longer_matches_its_hash_is_left_out_and_reported()
    {
        var (_, data) = await new RaeFileExporter().ExportMeasurementsToByteArray(
            [Measurement("M-1", 87.25), Measurement("M-2", 12.5)], new RaeBinaryExportOptions { IncludeFiles = true });

        // One byte of M-2's image changes inside the file.
        var payload = await Transcode(data, CompressionMode.Decompress);
        // The decompressed payload holds the image bytes as given, and M-2 is exported after M-1,
        // so the last match is M-2's copy. XOR with 0xff always changes the byte at offset 5.
        payload[payload.AsSpan().LastIndexOf(_imageBytes) + 5] ^= 0xff;
        var (results, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(
            await Transcode(payload, CompressionMode.Compress));

        // Results come per measurement in order: M-1 imports, while M-2 fails on its file and is
        // not returned.
        Assert.Equal([true, false], results.Select(result => result.Successful));
        Assert.IsType<InvalidDataException>(results.Last().Exception);
        Assert.Equal("M-1", Assert.Single(measurements).Meta.SourceIdentifier);
    }

    [Fact]
    public async Task Bytes_that_are_neither_rae_nor_raa_are_refused()
    {
        // Unrecognized bytes throw instead of returning failed results.
        await Assert.ThrowsAsync<InvalidDataException>(() => new RaeFileImporter().ImportMeasurementsFromByteArray("not a file"u8.ToArray()));
    }

    /// <summary>Gzips or un-gzips bytes.</summary>
    private static async Task<byte[]> Transcode(byte[] data, CompressionMode mode)
    {
        using var output = new MemoryStream();
        if (mode == CompressionMode.Compress)
        {
            // The gzip stream is disposed at the end of this block, before ToArray, so its final
            // compressed bytes reach the output.
            await using var gzip = new GZipStream(output, CompressionLevel.Fastest);
            await gzip.WriteAsync(data);
        }
        else
        {
            await using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            await gzip.CopyToAsync(output);
        }

        return output.ToArray();
    }
}
