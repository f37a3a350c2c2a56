using System.Linq.Expressions;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Microsoft.Win32;
using PdfExport;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// The file exports of the TAMS results (archive, CSV, XYZ, PDF and the height maps of the bands), done by the
/// export service on the measurements stored in the internal vault.
/// </summary>
public abstract partial class TamsModuleBaseViewModel
{
    #region Export to files

    /// <summary>
    /// Writes the measurements the predicate selects to a measurement archive (RAA).
    /// </summary>
    private async Task<bool> ExportToRaaFileAsync(string filePath,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        IProcessProgressHandler processControl,
        CancellationToken cancellationToken)
    {
        // Without an internal vault there is nothing to read. The lookup has already logged the
        // null, so a false result is all that remains to report.
        var vaultIdentifier = await GetInternalVaultIdentifier();
        if (vaultIdentifier is null)
        {
            return false;
        }

        return await ExportRaeArchive(filePath, vaultIdentifier, searchPredicate, orderPredicate,
            (progress, step) => processControl.SetProgress(progress, step), cancellationToken);
    }

    /// <summary>
    /// Writes the measurements with the given source identifiers (all those the table shows when none are given)
    /// to a CSV file, with the delimiter, time format, decimal separator and encoding last chosen in the export window.
    /// </summary>
    private async Task<bool> ExportToCsvFileAsync(string filePath,
        List<string> sourceIdentifiers,
        bool exportFiles,
        IProcessProgressHandler processControl,
        CancellationToken cancellationToken)
    {
        var vaultIdentifier = await GetInternalVaultIdentifier();
        if (vaultIdentifier is null)
        {
            return false;
        }

        var settings = new CsvExportSettingsService().Load();
        // Explicit identifiers take priority. An empty list falls back to the table's current
        // search predicate, or to every measurement when there is none. The null check keeps
        // measurements without a source identifier out of an explicit selection.
        Expression<Func<MeasurementMeta, bool>> searchPredicate = sourceIdentifiers.Count > 0
            ? meta => meta.SourceIdentifier != null && sourceIdentifiers.Contains(meta.SourceIdentifier)
            : _resultsService.SearchPredicate ?? (meta => true);

        // The export service takes the target folder and the file name separately, so the chosen
        // path is split here.
        return await _exportService.SaveTamsResultsToCsv(
            Path.GetDirectoryName(filePath),
            Path.GetFileName(filePath),
            vaultIdentifier,
            searchPredicate,
            meta => true,
            exportFiles,
            settings.Delimiter,
            settings.TimeFormat,
            settings.DecimalSeparator,
            settings.FileEncoding,
            (progress, step) => processControl.SetProgress(progress, step),
            cancellationToken);
    }

    /// <summary>
    /// Writes the height maps of the measurements the predicate selects as XYZ files into a folder.
    /// </summary>
    /// <param name="batchSize">How many measurements the export service reads at a time.</param>
    private async Task<bool> ExportToXyzFileAsync(string folderPath,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        int batchSize,
        IProcessProgressHandler processControl,
        CancellationToken cancellationToken)
    {
        var vaultIdentifier = await GetInternalVaultIdentifier();
        if (vaultIdentifier is null)
        {
            return false;
        }

        RLog.Info($"Exporting TAMS height maps to {folderPath}, {batchSize} measurements at a time.");
        return await _exportService.SaveTamsResultsToXyz(folderPath, vaultIdentifier, searchPredicate, meta => true,
            (progress, step) => processControl.SetProgress(progress, step), cancellationToken);
    }

    /// <summary>
    /// Writes the measurements the predicate selects to a PDF report and opens it.
    /// </summary>
    private async Task<bool> ExportToPdfFileAsync(string filePath,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        object information,
        PdfConfig options,
        IProcessProgressHandler processControl,
        CancellationToken cancellationToken)
    {
        var vaultIdentifier = await GetInternalVaultIdentifier();
        if (vaultIdentifier is null)
        {
            return false;
        }

        // This call is not awaited. The stream is handed to the PDF generator, which reads the
        // measurements ten at a time.
        var measurements = _exportService.StreamMeasurementTuplesAsync(vaultIdentifier, searchPredicate, orderPredicate,
            10, cancellationToken);
        // Counted with the same predicate as the stream, so the total matches what the stream
        // yields.
        var count = await _vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);

        var exportSuccessful = PdfExport.PdfExport.Generate(information, measurements, filePath, options, count,
            (progress, step) => processControl.SetProgress(progress, step), cancellationToken);

        // The report is opened only when generation succeeded and the file is actually on disk.
        if (exportSuccessful && File.Exists(filePath))
        {
            ShellHelper.ExecuteFile(filePath);
        }

        return exportSuccessful;
    }

    /// <summary>
    /// Writes, for each result, its height map and the map of each band the device is configured for, into a
    /// folder per result (named by its source identifier) inside a folder the user chooses.
    /// </summary>
    private async Task ExportMapsAsync(IReadOnlyList<TamsCompositeResult> results)
    {
        // Nothing is exported and no progress window appears unless a target folder is chosen.
        var folderDialog = new OpenFolderDialog { Multiselect = false };
        if (folderDialog.ShowDialog() is not true)
        {
            return;
        }

        var processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"));
        var cancellationTokenSource = new CancellationTokenSource();
        processControl.CancellationTokenSource = cancellationTokenSource;

        try
        {
            var bands = TamsDevice?.GetBandConfig() ?? [];
            var converter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();

            // Cancellation is checked between results. A result already being written is finished
            // before the loop stops.
            for (var index = 0; index < results.Count && !cancellationTokenSource.IsCancellationRequested; index++)
            {
                var result = results[index];
                // A `for` variable is shared by all closures made in the loop, so each callback
                // gets its own copy. With 4 results, index 1 and a band progress of 0.5, the
                // overall progress is (1 + 0.5) / 4 = 0.375.
                var done = index;
                Action<double, int> progressUpdate = (progress, _) => processControl.SetProgress((done + progress) / results.Count);

                // Results without map data are loaded from the vault and converted first. The `&&`
                // chain queries the vault only when the data is missing and an internal vault
                // exists.
                if (result.MapPlotData is null && await GetInternalVaultIdentifier() is { } vaultIdentifier &&
                    await _vaultService.GetMeasurementBySourceIdentifier(vaultIdentifier, result.SourceId, true) is { } component)
                {
                    converter.ConvertFiles(component, result);
                }

                // Still no map after conversion, so this result is skipped, but the remaining
                // results are still exported.
                if (result.MapPlotData is null)
                {
                    RLog.Warning($"Result {result.SourceId} has no height map; no maps written for it.");
                    continue;
                }

                // One subfolder per source identifier. CreateDirectory does nothing when the
                // folder already exists.
                var folder = Path.Combine(folderDialog.FolderName, result.SourceId);
                Directory.CreateDirectory(folder);

                // The result's own height map is saved under the name of the currently selected
                // band tab.
                await _exportService.SaveTamsMaps(folder, result.MapPlotData, _currentBandTab, progressUpdate);

                foreach (var band in bands)
                {
                    // This fills BandPlotData for this result and band, and the next line reads
                    // it. The two calls must stay in this order.
                    await _resultsService.CalculateBandImageAsync(result, band);
                    await _exportService.SaveTamsMaps(folder, _resultsService.BandPlotData, band.Name, progressUpdate);
                }
            }
        }
        finally
        {
            // The band maps were computed through the shown band image; show the expanded result's own again.
            if (_resultsService.ExpandedResult is { } expanded)
            {
                _resultsService.ExpandResult(expanded);
            }

            processControl.Close();
        }
    }

    /// <summary>
    /// The identifier of the internal vault, or null (logged) when there is none.
    /// </summary>
    private async Task<string> GetInternalVaultIdentifier()
    {
        // A missing vault and a vault without an identifier both give null.
        var vaultIdentifier = (await _vaultService.GetInternalVault())?.Identifier;
        if (vaultIdentifier is null)
        {
            RLog.Error("Internal vault is null.");
        }

        return vaultIdentifier;
    }

    #endregion
}
