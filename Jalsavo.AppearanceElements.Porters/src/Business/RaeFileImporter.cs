using System.IO.Compression;
using Jalsavo.AppearanceElements.Porters.Base;
using Jalsavo.AppearanceElements.Porters.Base.CBOR;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Reads measurements out of an RAE file, or out of every RAE file of an RAA archive (see <see cref="RaeFile"/>).
/// </summary>
public class RaeFileImporter
{
    #region Methods

    /// <summary>
    /// Reads the measurements of an RAE file or RAA archive. A measurement that cannot be read, or one whose file no
    /// longer matches its SHA-256 hash, is left out and reported in the results.
    /// </summary>
    /// <param name="data">The bytes of an RAE file or RAA archive.</param>
    /// <returns>One result per measurement found, and the measurements read.</returns>
    /// <exception cref="InvalidDataException">The bytes are neither an RAE file nor an RAA archive.</exception>
    public async Task<RaeImportResult> ImportMeasurementsFromByteArray(byte[] data)
    {
        // Tested before the GZip check because archive entries come back through this method. An
        // archive nested inside an archive is therefore read as well.
        if (RaeFile.IsZip(data))
        {
            return await ImportArchive(data);
        }

        if (!RaeFile.IsGZip(data))
        {
            throw new InvalidDataException("The data is neither an RAE file nor an RAA archive.");
        }

        // A body that does not decompress or decode throws out of the whole call, with no
        // per-measurement results. Inside an archive, that also drops every result read so far.
        var document = CBORObject.DecodeFromBytes(await CompressionHelper.UncompressGZip(data));
        CheckHeader(document);

        var results = new List<ExportResult>();
        var measurements = new List<MeasurementComponentMetaTuple>();

        // CheckHeader has already made sure this key holds an array.
        foreach (var entry in document[RaeFile.MeasurementsKey].Values)
        {
            // A failure here costs only this entry. Results get one entry per array element, while
            // measurements get only the successful ones.
            try
            {
                var dictionary = (Dictionary<string, object>)CborHelper.ConvertToDictionary(entry);
                var dto = (MeasurementComponentMetaTupleGenericDto)GenericDictionaryConverters.FromDictionary(
                    dictionary, typeof(MeasurementComponentMetaTupleGenericDto))!;

                // The hash check runs before ToEntity, so a measurement whose file does not match
                // never reaches the list.
                await CheckFiles(dto);
                measurements.Add(dto.ToEntity());
                results.Add(new ExportResult { Successful = true });
            }
            catch (Exception exception)
            {
                results.Add(new ExportResult { Successful = false, Exception = exception });
            }
        }

        return new RaeImportResult(results, measurements);
    }

    /// <summary>Reads every RAE file of an RAA archive, in the archive's order.</summary>
    private async Task<RaeImportResult> ImportArchive(byte[] data)
    {
        var results = new List<ExportResult>();
        var measurements = new List<MeasurementComponentMetaTuple>();

        using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
        // Directory entries and empty files have length zero and are skipped rather than failing
        // as non-RAE data.
        foreach (var entry in archive.Entries.Where(entry => entry.Length > 0))
        {
            using var entryStream = new MemoryStream();
            await using (var stream = entry.Open())
            {
                await stream.CopyToAsync(entryStream);
            }

            var (entryResults, entryMeasurements) = await ImportMeasurementsFromByteArray(entryStream.ToArray());
            results.AddRange(entryResults);
            measurements.AddRange(entryMeasurements);
        }

        return new RaeImportResult(results, measurements);
    }

    /// <summary>Makes sure the file is an RAE file of a version this importer reads.</summary>
    private static void CheckHeader(CBORObject document)
    {
        // GetOrDefault with null lets a missing key fail this check instead of throwing a key
        // error.
        if (document.Type != CBORType.Map
            || document.GetOrDefault(RaeFile.FormatKey, null)?.AsString() != RaeFile.Format
            || document.GetOrDefault(RaeFile.MeasurementsKey, null)?.Type != CBORType.Array)
        {
            throw new InvalidDataException("The data is not an RAE file.");
        }

        var version = document.GetOrDefault(RaeFile.VersionKey, null);
        // Only newer versions are rejected; older and equal versions are read.
        if (version is null || !version.IsNumber || version.AsInt32Value() > RaeFile.Version)
        {
            throw new InvalidDataException($"The RAE file's version ({version}) is not one this importer reads (up to {RaeFile.Version}).");
        }

        var hashAlgorithm = document.GetOrDefault(RaeFile.HashAlgorithmKey, null);
        // A missing algorithm is taken as SHA-256, the only one CheckFiles computes.
        if (hashAlgorithm is not null && hashAlgorithm.ToObject<HashAlgorithms>(RaeFile.TypeMapper) != HashAlgorithms.Sha256)
        {
            throw new InvalidDataException("The RAE file's files are hashed with an unknown algorithm.");
        }
    }

    /// <summary>Makes sure every file whose bytes are in the measurement still matches its SHA-256 hash.</summary>
    private static async Task CheckFiles(MeasurementComponentMetaTupleGenericDto measurement)
    {
        foreach (var node in RaeFile.Flatten(measurement.Component))
        {
            // Reference-only nodes and files without a hash carry nothing to check.
            if (node.Data is not FileBinaryDataGenericDto { BinaryData: not null, HashData: not null } file)
            {
                continue;
            }

            // The comparison ignores case, so a hash written in upper-case hex still matches.
            if (!string.Equals(file.HashData.Hash, await CryptoHelper.ToSha256(file.BinaryData), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"The file '{file.Filename}' of measurement '{measurement.Meta?.SourceIdentifier}' does not match its hash.");
            }
        }
    }

    #endregion
}
