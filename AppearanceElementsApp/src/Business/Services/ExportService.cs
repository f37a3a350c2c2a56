using System.Globalization;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using AppearanceElementsApp.Backend.Data_Management;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Models;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CsvHelper.Configuration;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Porter.Business;
using Jalsavo.SeltaVex.Logger;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Writes the measurements a predicate selects in a vault to files and reads them back: RAA archives (one RAE file
/// per measurement, written through <see cref="RaaArchiveWriter"/>, so that <see cref="ExportRecoveryService"/> can
/// finish an interrupted export), CSV files through the CsvHelper maps, XYZ height maps, and the stream of
/// measurements the PDF report is made from.
/// </summary>
public class ExportService : IExportService
{
    #region Fields

    /// <summary>How many measurements are read from the vault at a time when the caller names no batch size.</summary>
    private const int DefaultBatchSize = 10;

    /// <summary>How each measurement of an archive is written: with its files, as the PDF report's archive is.</summary>
    private static readonly RaeBinaryExportOptions _raeOptions = new()
    {
        Language = "en-US",
        IncludeFiles = true,
        CompressionLevel = ExportCompressionLevel.High
    };

    private readonly IVaultService _vaultService;
    private readonly IMeasurementResultConverter<AesthetixCompositeResult> _aesthetixConverter;
    private readonly IMeasurementResultConverter<TamsCompositeResult> _tamsConverter;
    private readonly IMeasurementResultConverter<IdCompositeResult> _idConverter;

    #endregion

    #region Constructors

    /// <summary>Creates the service over the vault and the result converters of the three device families.</summary>
    public ExportService(IVaultService vaultService,
        IMeasurementResultConverter<AesthetixCompositeResult> aesthetixConverter,
        IMeasurementResultConverter<TamsCompositeResult> tamsConverter,
        IMeasurementResultConverter<IdCompositeResult> idConverter)
    {
        _vaultService = vaultService;
        _aesthetixConverter = aesthetixConverter;
        _tamsConverter = tamsConverter;
        _idConverter = idConverter;
    }

    #endregion

    #region Archives (RAA/RAE)

    /// <inheritdoc/>
    /// <remarks>
    /// The file may be an RAA archive, whose RAE files are read one after the other, or a single RAE file. Each
    /// measurement read loses its vault identifiers (the target vault gives new ones) and is handed to
    /// <paramref name="importMeasurementAsync"/>; one that cannot be read is logged and left out.
    /// </remarks>
    /// <returns>False when cancelled.</returns>
    public async Task<bool> ImportRaeArchive(string filePath,
        Func<MeasurementMeta, MeasurementComponent, Task> importMeasurementAsync,
        Action<double> progressCallback,
        CancellationToken cancellationToken)
    {
        RLog.Info($"Importing {filePath}...");
        // The whole file is read at once and not cancelled; cancellation is checked only between
        // measurements.
        var data = await File.ReadAllBytesAsync(filePath, CancellationToken.None);

        // "PK" is how a ZIP file begins. Anything else, including a file shorter than two bytes,
        // is read as a single RAE file.
        if (data is not [(byte)'P', (byte)'K', ..])
        {
            var imported = await ImportMeasurements(data, importMeasurementAsync, cancellationToken);
            progressCallback?.Invoke(1);
            return imported;
        }

        using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
        // Zero-length entries, such as folder entries, are skipped and do not count towards
        // progress.
        var entries = archive.Entries.Where(entry => entry.Length > 0).ToList();

        for (var index = 0; index < entries.Count; index++)
        {
            using var entryData = new MemoryStream();
            await using (var entryStream = entries[index].Open())
            {
                // The entry is copied whole even when cancelled, so the importer never gets a
                // truncated RAE file.
                await entryStream.CopyToAsync(entryData, CancellationToken.None);
            }

            if (!await ImportMeasurements(entryData.ToArray(), importMeasurementAsync, cancellationToken))
            {
                return false;
            }

            // With 4 entries, progress goes 0.25, 0.5, 0.75, 1.
            progressCallback?.Invoke((index + 1d) / entries.Count);
        }

        RLog.Info($"{filePath} imported ({entries.Count} files).");
        return true;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Each measurement becomes one RAE file (with its files), named after its source identifier. A cancelled or
    /// failed export leaves no archive; the measurements written so far stay in the recovery folder.
    /// </remarks>
    /// <returns>False when cancelled.</returns>
    public async Task<bool> ExportRaeArchive(string filePath,
        RaeExportContext context,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken)
    {
        // The count is taken before streaming. The stream can yield fewer items, because it skips
        // metas without a measurement or component, or more, if the vault changes meanwhile.
        var count = await _vaultService.GetMeasurementsMetaCount(context.VaultIdentifier, context.SearchPredicate);
        var exporter = new RaeFileExporter();
        var done = 0;

        // Returning or throwing before Commit disposes the writer uncommitted.
        await using var writer = await RaaArchiveWriter.Create(filePath, cancellationToken);

        await foreach (var measurement in StreamMeasurementTuplesAsync(context.VaultIdentifier, context.SearchPredicate,
                           context.OrderPredicate, DefaultBatchSize, cancellationToken))
        {
            // One measurement per call, so a failure leaves out only that measurement.
            var (results, data) = await exporter.ExportMeasurementsToByteArray([measurement], _raeOptions);
            if (results.FirstOrDefault(result => !result.Successful) is { } failed)
            {
                RLog.Warning(failed.Exception, "The measurement {SourceIdentifier} could not be written; it is left out of {FilePath}.",
                    measurement.Meta.SourceIdentifier, filePath);
            }
            else
            {
                // Not cancelled, so an exported measurement is always written whole; the stream
                // sees the cancellation before the next one.
                await writer.AddMeasurement(CleanFileName($"{measurement.Meta.SourceIdentifier}.rae"), data, CancellationToken.None);
            }

            // Math.Max keeps progress at or below 1 and avoids dividing by zero: with count 8 and
            // done 2 it is 0.25, and with count 0 and done 1 it is 1.
            progressUpdate?.Invoke(++done / (double)Math.Max(count, done), 0);
        }

        // A cancelled stream ends quietly, so cancellation has to be checked here, or a partial
        // archive would be committed.
        if (cancellationToken.IsCancellationRequested)
        {
            return false;
        }

        await writer.Commit();
        return true;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// The metas are read a batch at a time in the given order (ascending), each measurement with its files. The
    /// stream ends early, without an error, when <paramref name="cancellationToken"/> is cancelled.
    /// </remarks>
    public async IAsyncEnumerable<MeasurementComponentMetaTuple> StreamMeasurementTuplesAsync(
        string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        int batchSize = DefaultBatchSize,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A batch size of zero would never advance skip, and a negative one would page backwards.
        batchSize = batchSize > 0 ? batchSize : DefaultBatchSize;

        // Skip/take paging: the pages line up only if the order predicate gives a stable order and
        // the selection does not change while streaming.
        for (var skip = 0; !cancellationToken.IsCancellationRequested; skip += batchSize)
        {
            var metas = (await _vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate,
                true, skip, batchSize)).ToList();

            // Metas without a measurement are dropped here but still count towards the page size
            // checked below.
            foreach (var meta in metas.Where(meta => meta.MeasurementIdentifier != null))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    yield break;
                }

                // A measurement the vault no longer returns is skipped silently.
                var component = await _vaultService.GetMeasurement(vaultIdentifier, meta.MeasurementIdentifier, true);
                if (component != null)
                {
                    yield return new MeasurementComponentMetaTuple { Meta = meta, Component = component };
                }
            }

            // A short page is the last one. With 20 metas and a batch of 10, the pages are 10, 10
            // and an empty one.
            if (metas.Count < batchSize)
            {
                yield break;
            }
        }
    }

    #endregion

    #region CSV

    /// <inheritdoc/>
    public Task<bool> SaveAesthetixResultsToCsv(string path, string csvFilename, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles, CsvDelimiter delimiter, CsvTimeFormat timeFormat, CsvDecimalSeparator decimalSeparator,
        CsvFileEncoding fileEncoding, Action<double, int> progressUpdate, CancellationToken cancellationToken)
        => SaveResultsToCsv(new CsvExport(path, csvFilename, vaultIdentifier, searchPredicate, orderPredicate, exportFiles,
                delimiter, timeFormat, decimalSeparator, fileEncoding, progressUpdate, cancellationToken),
            _aesthetixConverter, (culture, dateTimeConverter) => new CsvExportAesthetixDataMap(culture, dateTimeConverter));

    /// <inheritdoc/>
    public Task<bool> SaveIdResultsToCsv(string path, string csvFilename, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles, CsvDelimiter delimiter, CsvTimeFormat timeFormat, CsvDecimalSeparator decimalSeparator,
        CsvFileEncoding fileEncoding, Action<double, int> progressUpdate, CancellationToken cancellationToken)
        => SaveResultsToCsv(new CsvExport(path, csvFilename, vaultIdentifier, searchPredicate, orderPredicate, exportFiles,
                delimiter, timeFormat, decimalSeparator, fileEncoding, progressUpdate, cancellationToken),
            _idConverter, (culture, dateTimeConverter) => new CsvExportIdDataMap(culture, dateTimeConverter));

    /// <inheritdoc/>
    public Task<bool> SaveTamsResultsToCsv(string path, string csvFilename, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles, CsvDelimiter delimiter, CsvTimeFormat timeFormat, CsvDecimalSeparator decimalSeparator,
        CsvFileEncoding fileEncoding, Action<double, int> progressUpdate, CancellationToken cancellationToken)
        => SaveResultsToCsv(new CsvExport(path, csvFilename, vaultIdentifier, searchPredicate, orderPredicate, exportFiles,
                delimiter, timeFormat, decimalSeparator, fileEncoding, progressUpdate, cancellationToken),
            _tamsConverter, (culture, dateTimeConverter) => new CsvExportTamsDataMap(culture, dateTimeConverter));

    #endregion

    #region XYZ

    /// <inheritdoc/>
    /// <remarks>Writes "&lt;source id&gt;_&lt;map&gt;.xyz" for each height map (gloss, texture) of each result.</remarks>
    public Task<bool> SaveAesthetixResultsToXyz(string selectedPath, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        Action<double, int> progressUpdate, CancellationToken cancellationToken)
        => SaveResultsToXyz(selectedPath, vaultIdentifier, searchPredicate, orderPredicate, _aesthetixConverter,
            progressUpdate, cancellationToken);

    /// <inheritdoc/>
    /// <remarks>Writes "&lt;source id&gt;_Map.xyz", the height map of each result.</remarks>
    public Task<bool> SaveTamsResultsToXyz(string selectedPath, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        Action<double, int> progressUpdate, CancellationToken cancellationToken)
        => SaveResultsToXyz(selectedPath, vaultIdentifier, searchPredicate, orderPredicate, _tamsConverter,
            progressUpdate, cancellationToken);

    /// <inheritdoc/>
    /// <remarks>Writes the map as "&lt;band&gt;.xyz" into the result's folder, which the caller has made.</remarks>
    /// <returns>False when there is no map to write.</returns>
    public async Task<bool> SaveTamsMaps(string folderPath, _3DPlotData plotData, string band, Action<double, int> progressUpdate)
    {
        if (!IsWholeMap(plotData))
        {
            RLog.Warning("No height map for {Band}; nothing written to {FolderPath}.", band, folderPath);
            return false;
        }

        var filePath = Path.Combine(folderPath, CleanFileName($"{band}.xyz"));
        // The XYZ writer is synchronous; Task.Run keeps it off the caller's thread.
        await Task.Run(() => XyzFileFactory.ExportXyzFile(filePath, plotData));
        progressUpdate?.Invoke(1, 0);
        return true;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Reads the measurements of one RAE file (or RAA archive) and hands each, without its vault identifiers, to the
    /// import. Measurements that cannot be read are logged.
    /// </summary>
    /// <returns>False when cancelled.</returns>
    private static async Task<bool> ImportMeasurements(byte[] data,
        Func<MeasurementMeta, MeasurementComponent, Task> importMeasurementAsync,
        CancellationToken cancellationToken)
    {
        var (results, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(data);

        // Measurements that failed to read are only logged; the readable ones are still imported.
        foreach (var failed in results.Where(result => !result.Successful))
        {
            RLog.Warning(failed.Exception, "A measurement could not be read; it is left out of the import.");
        }

        foreach (var measurement in measurements)
        {
            // Measurements already handed over before the cancellation stay imported.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            measurement.Meta.Identifier = null;
            measurement.Component.Identifier = null;
            await importMeasurementAsync(measurement.Meta, measurement.Component);
        }

        return true;
    }

    /// <summary>
    /// Writes the selected measurements' results to a CSV file through their CsvHelper map (see
    /// <see cref="CsvExportBase.SaveToCsv{TResult}"/>), with their images and maps beside it when asked.
    /// </summary>
    /// <returns>False when cancelled or when the file could not be written.</returns>
    private Task<bool> SaveResultsToCsv<TResult>(CsvExport export, IMeasurementResultConverter<TResult> converter,
        Func<CultureInfo, CsvDateTimeConverter, ClassMap<TResult>> classMapFactory) where TResult : class, ICompositeResult
        => CsvExportBase.SaveToCsv(export.Path, export.CsvFilename, _vaultService, export.VaultIdentifier,
            export.SearchPredicate, export.OrderPredicate, export.ExportFiles, export.Delimiter, export.TimeFormat,
            export.DecimalSeparator, export.FileEncoding,
            (tuple, includeFiles) => converter.ConvertToResult(tuple.Meta, tuple.Component, includeFiles),
            classMapFactory, result => result.SourceId, result => result.Batch,
            export.ProgressUpdate ?? ((_, _) => { }), export.CancellationToken);

    /// <summary>
    /// Writes the height maps of the selected measurements' results into a folder, one XYZ file per map.
    /// </summary>
    /// <returns>False when cancelled.</returns>
    private async Task<bool> SaveResultsToXyz<TResult>(string folderPath, string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate,
        IMeasurementResultConverter<TResult> converter,
        Action<double, int> progressUpdate, CancellationToken cancellationToken) where TResult : class, ICompositeResult
    {
        // CreateDirectory does nothing when the folder exists.
        Directory.CreateDirectory(folderPath);
        var count = await _vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
        var done = 0;

        await foreach (var measurement in StreamMeasurementTuplesAsync(vaultIdentifier, searchPredicate, orderPredicate,
                           DefaultBatchSize, cancellationToken))
        {
            // A measurement the converter cannot turn into a result writes nothing but still
            // advances the progress.
            if (converter.ConvertToResult(measurement.Meta, measurement.Component, true) is { } result)
            {
                foreach (var (name, plotData) in GetHeightMaps(result))
                {
                    var filePath = Path.Combine(folderPath, CleanFileName($"{result.SourceId}_{name}.xyz"));
                    // Not cancelled, so every XYZ file that is started is finished.
                    await Task.Run(() => XyzFileFactory.ExportXyzFile(filePath, plotData), CancellationToken.None);
                }
            }

            progressUpdate?.Invoke(++done / (double)Math.Max(count, done), 0);
        }

        // Reports false whenever the token is cancelled by the end, even if every measurement was
        // written.
        return !cancellationToken.IsCancellationRequested;
    }

    /// <summary>
    /// The height maps a result holds, each named after its property without "3DPlotData"/"PlotData" (e.g.
    /// "Texture", "Map").
    /// </summary>
    private static IEnumerable<(string Name, _3DPlotData PlotData)> GetHeightMaps(object result)
    {
        // Only public properties declared exactly as _3DPlotData count; properties typed as a
        // subclass or as object are not found.
        foreach (var property in result.GetType().GetProperties().Where(property => property.PropertyType == typeof(_3DPlotData)))
        {
            if (property.GetValue(result) is _3DPlotData plotData && IsWholeMap(plotData))
            {
                // "3DPlotData" must be removed first. For example, "Texture3DPlotData" becomes
                // "Texture", while removing "PlotData" first would leave "Texture3D".
                yield return (property.Name.Replace("3DPlotData", string.Empty).Replace("PlotData", string.Empty), plotData);
            }
        }
    }

    /// <summary>Whether a height map has rows and columns and a height for each of their points.</summary>
    private static bool IsWholeMap(_3DPlotData plotData)
        => plotData is { Columns: > 0, Rows: > 0, HeightData: { } heights } && heights.Length >= plotData.Columns * plotData.Rows;

    /// <summary>A file name without the characters a file name cannot hold.</summary>
    private static string CleanFileName(string fileName)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        // Invalid characters are dropped, not replaced: "A/B:1.rae" becomes "AB1.rae". Different
        // identifiers can therefore end in the same name.
        return new string(fileName.Where(character => !invalidChars.Contains(character)).ToArray());
    }

    #endregion

    #region Nested types

    /// <summary>What a CSV export writes, as the export window and the module hand it over.</summary>
    private sealed record CsvExport(string Path, string CsvFilename, string VaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> SearchPredicate, Expression<Func<MeasurementMeta, object>> OrderPredicate,
        bool ExportFiles, CsvDelimiter Delimiter, CsvTimeFormat TimeFormat, CsvDecimalSeparator DecimalSeparator,
        CsvFileEncoding FileEncoding, Action<double, int> ProgressUpdate, CancellationToken CancellationToken);

    #endregion
}
