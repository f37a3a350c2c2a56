using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Services.Ioc;
using PdfExport;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// The CSV and PDF exports of the ID measurements a predicate selects in a vault, read from the vault as they are
/// written.
/// </summary>
public partial class IdStandardMeasurementModuleViewModel
{
    #region Constants

    /// <summary>How many measurements are read from the vault at a time.</summary>
    private const int ExportBatchSize = 10;

    /// <summary>The folder of a ZIP export that holds the measurements themselves, which the ZIP import reads back.</summary>
    private const string BackupReportsFolder = "Reports/";

    /// <summary>The file of the measurements (RAE) in <see cref="BackupReportsFolder"/>.</summary>
    private const string BackupFileName = "ID_Measurements.rae";

    #endregion

    #region Export streams

    /// <summary>
    /// Writes the selected measurements to a CSV file, with the settings the export window saved last, and with the
    /// camera pictures in the folder "&lt;file name&gt;-Resources" beside it when asked.
    /// </summary>
    /// <returns>False when cancelled or when the file could not be written.</returns>
    public async Task<bool> StreamToCsv(
        string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        string filePath,
        CsvOptions options,
        CancellationToken cancellationToken,
        Action<double, int>? progressUpdate = null)
    {
        // The settings are read again on every call, so the most recently saved export-window
        // choices apply. Of the options, only ExportWithAttachments is used.
        var settings = new CsvExportSettingsService().Load();

        // A path with no folder part passes an empty folder instead of null.
        return await _exportService.SaveIdResultsToCsv(
            Path.GetDirectoryName(filePath) ?? string.Empty,
            Path.GetFileName(filePath),
            vaultIdentifier,
            searchPredicate,
            orderPredicate,
            options.ExportWithAttachments,
            settings.Delimiter,
            settings.TimeFormat,
            settings.DecimalSeparator,
            settings.FileEncoding,
            progressUpdate ?? ((_, _) => { }),
            cancellationToken);
    }

    /// <summary>
    /// Writes the selected measurements to a PDF report: a cover with <paramref name="info"/>, then a page per
    /// measurement with the columns and pictures of <paramref name="options"/>.
    /// </summary>
    /// <returns>False when cancelled or when the report could not be written.</returns>
    public async Task<bool> StreamToPdf(
        string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        string filePath,
        PdfInformation info,
        PdfConfig options,
        CancellationToken cancellationToken,
        Action<double, int>? progressUpdate = null)
    {
        // The total is counted with the same predicate before streaming starts. This lets the
        // generator report progress against a known number of measurements.
        var measurementCount = await Ioc.Resolve<IVaultService>().GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
        // The sequence is not awaited here. PdfExport.Generate consumes it, and it is read from
        // the vault in batches of ExportBatchSize.
        var measurements = _exportService.StreamMeasurementTuplesAsync(
            vaultIdentifier, searchPredicate, orderPredicate, ExportBatchSize, cancellationToken);

        // A missing progress callback is replaced with a no-op, so Generate can always call it.
        return PdfExport.PdfExport.Generate(info, measurements, filePath, options, measurementCount,
            progressUpdate ?? ((_, _) => { }), cancellationToken);
    }

    #endregion
}
