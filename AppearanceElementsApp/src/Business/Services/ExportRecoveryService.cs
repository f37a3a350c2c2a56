/*
 * Manages folders that unfinished exports leave in a recovery root. Find scans each subfolder,
 * deletes those with no top-level .rae files or created more than 30 days ago, and returns the
 * rest newest first. FinishArchive packs a folder's .rae files into an archive at a target path
 * and then deletes the folder, while Discard deletes it without packing. Deletion failures are
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Finds, finishes and discards the leftovers of aborted exports: folders in
/// the recovery root that still hold <c>*.rae</c> measurement files.
/// </summary>
public class ExportRecoveryService : IExportRecoveryService
{
    private const string RecoveryFolderName = "ExportRecovery";

    /// <summary>
    /// This age is compared with the folder's creation time, not with the age of its files.
    /// </summary>
    private static readonly TimeSpan _maxAge = TimeSpan.FromDays(30);

    private readonly string _recoveryRoot;

    public ExportRecoveryService() : this(Path.Combine(AppService.LocalAppData, RecoveryFolderName))
    {
    }

    public ExportRecoveryService(string recoveryRoot)
    {
        _recoveryRoot = recoveryRoot;
    }
    public IReadOnlyList<RecoverableExport> Find()
    {
        // A missing root means nothing to recover, so it is not created here.
        if (!Directory.Exists(_recoveryRoot))
        {
            return Array.Empty<RecoverableExport>();
        }

        var found = new List<RecoverableExport>();
        foreach (var directory in Directory.EnumerateDirectories(_recoveryRoot))
        {
            // Only files directly in the folder count; anything in nested folders is ignored.
            var files = Directory.GetFiles(directory, "*.rae", SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                // Nothing to recover.
                TryDelete(directory);
                continue;
            }

            var createdOn = Directory.GetCreationTime(directory);
            // Example: a folder created 31 days ago is deleted, while one created 29 days ago is
            // listed.
            if (DateTime.Now - createdOn > _maxAge)
            {
                RLog.Info($"Removing export leftover {directory} - older than {_maxAge.TotalDays:F0} days.");
                TryDelete(directory);
                continue;
            }

            // Bytes sums only the .rae file sizes, not other files in the folder.
            found.Add(new RecoverableExport(
                Directory: directory,
                CreatedOn: createdOn,
                MeasurementCount: files.Length,
                Bytes: files.Sum(file => new FileInfo(file).Length)));
        }

        return [.. found.OrderByDescending(export => export.CreatedOn)];
    }
    public async Task<int> FinishArchive(RecoverableExport export, string targetPath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(export);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetPath);

        // Ordinal sorting gives a fixed order by name, with uppercase names before lowercase ones,
        // such as "B.rae" before "a.rae".
        var files = Directory.GetFiles(export.Directory, "*.rae", SearchOption.TopDirectoryOnly)
            .OrderBy(file => file, StringComparer.Ordinal)
            .ToList();

        // The writer also receives the recovery root and is disposed when the block ends, even if
        // a read or cancellation throws before Commit.
        await using (var writer = await RaaArchiveWriter.Create(targetPath, _recoveryRoot, cancellationToken))
        {
            foreach (var file in files)
            {
                // Cancellation is checked between files; a cancel before Commit leaves the folder
                // in place, because Discard runs only after the block completes.
                cancellationToken.ThrowIfCancellationRequested();
                var raeBytes = await File.ReadAllBytesAsync(file, cancellationToken);
                await writer.AddMeasurement(Path.GetFileName(file), raeBytes, cancellationToken);
            }
            await writer.Commit();
        }

        RLog.Info($"Recovered {files.Count} measurements from {export.Directory} into {targetPath}.");
        // The leftovers are removed only after Commit and disposal have succeeded.
        Discard(export);
        return files.Count;
    }
    public void Discard(RecoverableExport export)
    {
        ArgumentNullException.ThrowIfNull(export);
        TryDelete(export.Directory);
    }
    /// <summary>
    /// Deletion is recursive, a missing folder is a no-op, and failures are only logged, so Find
    /// keeps scanning the remaining folders.
    /// </summary>
    private static void TryDelete(string directory)
    {
        try
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, recursive: true);
            }
        }
        catch (Exception ex)
        {
            RLog.Warning("Could not remove the export leftover {Directory}: {Message}", directory, ex.Message);
        }
    }
}
