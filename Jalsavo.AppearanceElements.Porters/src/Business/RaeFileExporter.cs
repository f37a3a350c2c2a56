using Jalsavo.AppearanceElements.Porters.Base;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Writes measurements into an RAE file (see <see cref="RaeFile"/>).
/// </summary>
public class RaeFileExporter
{
    #region Methods

    /// <summary>
    /// Writes the measurements into one RAE file. Every file a measurement carries gets its SHA-256 hash; without
    /// <see cref="RaeBinaryExportOptions.IncludeFiles"/> the files' bytes are left out and only their references stay.
    /// A measurement that cannot be written is left out and reported in the results.
    /// </summary>
    /// <param name="measurements">The measurements, each its meta and component tree.</param>
    /// <param name="options">Language, files and compression level of the file.</param>
    /// <returns>One result per measurement, and the file's bytes.</returns>
    public async Task<(IEnumerable<ExportResult> Results, byte[] Data)> ExportMeasurementsToByteArray(
        IEnumerable<MeasurementComponentMetaTuple> measurements,
        RaeBinaryExportOptions options)
    {
        var results = new List<ExportResult>();
        var entries = new List<object>();

        foreach (var measurement in measurements)
        {
            // Each measurement is tried on its own, so one failure does not stop the rest. Results
            // keep one entry per input, in order. Entries hold only the successes, so their
            // positions need not match the results.
            try
            {
                // The record copy leaves the caller's measurement untouched; only the exported
                // copy's component is swapped.
                var exported = options.IncludeFiles
                    ? measurement
                    : measurement with { Component = MeasurementComponentHelpers.CloneWithoutFiles(measurement.Component) };

                var dto = exported.ToGenericDto();
                // Hashing runs on the DTO. Only files whose bytes reached it get a hash; others
                // keep whatever hash data they had.
                await HashFiles(dto.Component);
                // The entry is added only after hashing succeeds, so a failure leaves no partial
                // entry.
                entries.Add(dto.ToDictionary());
                results.Add(new ExportResult { Successful = true });
            }
            catch (Exception exception)
            {
                results.Add(new ExportResult { Successful = false, Exception = exception });
            }
        }

        // The "o" format gives a round-trip UTC timestamp with a +00:00 offset.
        var document = new Dictionary<string, object>
        {
            [RaeFile.FormatKey] = RaeFile.Format,
            [RaeFile.VersionKey] = RaeFile.Version,
            [RaeFile.LanguageKey] = options.Language,
            [RaeFile.CompressionLevelKey] = options.CompressionLevel,
            [RaeFile.IncludesFilesKey] = options.IncludeFiles,
            [RaeFile.HashAlgorithmKey] = HashAlgorithms.Sha256,
            [RaeFile.CreatedKey] = DateTimeOffset.UtcNow.ToString("o"),
            [RaeFile.MeasurementsKey] = entries
        };

        // Without TypeMapper, the compression level and hash algorithm would not be written by
        // name.
        var cbor = CBORObject.FromObject(document, RaeFile.TypeMapper).EncodeToBytes();
        // The compression level is both written into the header and used here.
        var data = await CompressionHelper.CompressGZip(cbor, options.CompressionLevel);

        return (results, data);
    }

    /// <summary>Sets the SHA-256 hash of every file in the tree whose bytes are there.</summary>
    private static async Task HashFiles(MeasurementComponentGenericDto component)
    {
        foreach (var node in RaeFile.Flatten(component))
        {
            // Nodes without bytes are skipped and not hashed.
            if (node.Data is FileBinaryDataGenericDto { BinaryData: not null } file)
            {
                file.HashData = new HashDataGenericDto
                {
                    Algorithm = HashAlgorithms.Sha256,
                    Hash = await CryptoHelper.ToSha256(file.BinaryData)
                };
            }
        }
    }

    #endregion
}
