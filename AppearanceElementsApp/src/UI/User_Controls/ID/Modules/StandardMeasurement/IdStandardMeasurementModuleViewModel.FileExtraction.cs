/*
 * Imports an RAA archive into the internal database. Each zip entry is extracted to a per-call
 * temporary folder, read into memory and deleted before RaeFileImporter parses it. Each
 * measurement it yields is added as an external result with its identifiers cleared. Result
 * refreshes are deferred until the method ends, and the temporary folder is removed on every exit.
 */
using Jalsavo.SeltaVex.Helpers;
using System.IO.Compression;
using System.Text.Json;
using System.Linq.Expressions;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel
{
    #region File Reading

    public async Task<bool> StreamToRaa(
        string vaultIdentifier,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        string filePath,
        bool pagedView,
        CancellationToken cancellationToken,
        Action<double>? progressCallback = null)
    {
        // A GUID-named folder keeps concurrent imports from writing into the same temporary
        // location.
        var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        try
        {
            RLog.Info($"Extracting RAA {filePath}...");
            Directory.CreateDirectory(tempDirectory);

            await using var archive = await ZipFile.OpenReadAsync(filePath, cancellationToken);
            // Disposed when the method exits, after all entries have been added.
            await using var _ = _resultsService.BeginDeferredRefresh(Models.ID.IdModule.Default);
            var extractedCount = 0;

            foreach (var entry in archive.Entries)
            {
                // Entries that ResolveInside rejects are skipped and not counted. With 4 entries
                // and 1 rejected, progress ends at 0.75 because the denominator counts all
                // entries.
                var fullPath = AppearanceElementsApp.Business.Services.RaaEntryPath.ResolveInside(tempDirectory, entry);
                if (fullPath is null) continue;

                extractedCount++;

                Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
                await entry.ExtractToFileAsync(fullPath, true, cancellationToken);
                var entryBytes = await File.ReadAllBytesAsync(fullPath);
                File.Delete(fullPath);

                // Cancellation is checked after extraction and before import. Measurements from
                // earlier entries stay in the database and the method returns false.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var payload = await new RaeFileImporter().ImportMeasurementsFromByteArray(entryBytes);
                var measurements = payload.Measurements;

                foreach (var tuple in measurements)
                {
                    // Both identifiers are cleared before adding, so the imported records do not
                    // keep the values read from the archive.
                    tuple.Meta.Identifier = null;
                    tuple.Component.Identifier = null;

                    await _resultsService.AddExternalResultToInternalDb(tuple.Meta, tuple.Component, Models.ID.IdModule.Default);
                }

                progressCallback?.Invoke((double)extractedCount / archive.Entries.Count);
            }

            RLog.Info($"RAA extracted.");

            return true;
        }
        finally
        {
            // Runs on success, cancellation and exceptions alike, removing the folder and anything
            // still left in it.
            if (Path.Exists(tempDirectory))
            {
                Directory.Delete(tempDirectory, true);
            }
        }
    }
    #endregion
}
