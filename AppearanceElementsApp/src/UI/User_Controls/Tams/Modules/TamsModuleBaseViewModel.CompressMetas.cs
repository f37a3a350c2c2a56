/*
 * Exports the measurements matched by a vault query into one archive file, reading metas in pages
 * of ten and adding each measurement as its own entry. Each measurement goes through its own
 * exporter call, so one failed export is logged and recorded by source identifier without stopping
 * the rest. After all pages the archive is committed and the failures are reported. Cancellation
 * ends with false, and the archiver is disposed on every path.
 */
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using QuestPDF.Elements;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Porter.Business;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// Base class for UCB menu modules. Provides common properties, commands and page
/// navigation functionality for all single-content modules.
/// </summary>
public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
{
    #region Commands

    /// <summary>
    /// Creates rae export archiver and compress all given meta tuples.
    /// </summary>
    /// <param name="filePath">Target file path for the exported file.</param>
    /// <param name="vaultIdentifier">Vault identifier where the metas are stored.</param>
    /// <param name="cancellationToken">Cancel token object to cancel the export operation.</param>
    /// <param name="searchPredicate">Search predicates and structure.</param>
    /// <param name="orderPredicate">Order predicates.</param>
    /// <param name="progressUpdate">Progress update field (in percentage).</param>
    /// <returns>True if the export was successful.</returns>
    public virtual async Task<bool> CompressAllMeasurementMetas(
        string filePath,
        string vaultIdentifier,
        CancellationToken cancellationToken,
        Expression<Func<MeasurementMeta, bool>>? searchPredicate = null,
        Expression<Func<MeasurementMeta, object>>? orderPredicate = null,
        Action<double, int>? progressUpdate = null)
    {
        // Created before the try, so if creation throws there is no archiver for the finally block
        // to dispose.
        var archiver = await RaaArchiveWriter.Create(filePath, cancellationToken);
        var failed = new List<string>();
        try
        {
            // The total sets the loop bound and the progress denominator.
            var maxCount = await _vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
            var vaultService = Ioc.Resolve<IVaultService>();
            var mainVault = await vaultService.GetInternalVault();
            // The step of ten matches the page limit below; for example, 25 metas give pages at
            // skip 0, 10 and 20.
            for (var skip = 0; skip < maxCount; skip += 10)
            {
                // Returning here skips Commit, but the finally block still disposes the archiver.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                if (mainVault?.Identifier == null) continue;
                var metas = await vaultService.GetMeasurementsMetas(
                                vaultId: vaultIdentifier,
                                predicate: searchPredicate,
                                orderPredicate: orderPredicate,
                                ascending: false,
                                skip: skip,
                                limit: 10);
                // Counts every meta in the page, including those skipped below, so progress still
                // advances past them.
                var processed = 0;
                foreach (var meta in metas)
                {
                    if (cancellationToken.IsCancellationRequested) return false;
                    processed++;
                    // Metas without a measurement identifier or source identifier are left out
                    // silently and do not count as failures.
                    if (meta.MeasurementIdentifier == null || string.IsNullOrWhiteSpace(meta.SourceIdentifier)) continue;

                    var measurement = await vaultService.GetMeasurement(vaultIdentifier, meta.MeasurementIdentifier, true);
                    var tuple = new MeasurementComponentMetaTuple
                    {
                        Meta = meta,
                        Component = measurement
                    };

                    var exporter = new RaeFileExporter();
                    var exportOptions = new RaeBinaryExportOptions
                    {
                        CompressionLevel = default(ExportCompressionLevel),
                        Language = "en-US",
                        IncludeFiles = true
                    };
                    // Exports a single tuple per call, so any failing results belong to this one
                    // measurement.
                    var (results, exportedData) = await exporter.ExportMeasurementsToByteArray([tuple],
                        exportOptions);

                    // Any unsuccessful result puts this source identifier in the failure list,
                    // logs each failing result's exception, and leaves the measurement out of the
                    // archive.
                    if (results.Any(result => !result.Successful))
                    {
                        failed.Add(meta.SourceIdentifier);
                        foreach (var result in results.Where(result => !result.Successful))
                            RLog.Error(result.Exception,
                                "Export of measurement {SourceIdentifier} failed.", meta.SourceIdentifier);
                        continue;
                    }

                    // The entry name is the source identifier with a .rae extension.
                    await archiver.AddMeasurement($"{meta.SourceIdentifier}.rae", exportedData, cancellationToken);
                    // Reports a fraction, not a percentage; for example, skip 10 with three
                    // processed out of 25 gives 13/25 = 0.52. The second argument is always 0.
                    progressUpdate?.Invoke((double)(skip + processed) / maxCount, 0);
                }
            }

            // Runs only once every page has been read, so the report gets the final entry count
            // together with the collected failures.
            await archiver.Commit();
            RaaExportReport.ReportIfIncomplete(_dialogService, filePath, archiver.EntryCount, failed);

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancellation exception thrown by the archiver or the exporter ends the same way as
            // the explicit token checks.
            return false;
        }
        finally
        {
            // Runs on every exit path, including the early returns on cancellation.
            await archiver.DisposeAsync();
        }
    }
    #endregion

}
