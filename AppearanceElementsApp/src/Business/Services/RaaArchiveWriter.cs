using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Writes measurement files into one RAA archive without buffering the measurements that are
/// already written, and commits the archive atomically: on any failure the target keeps its
/// old content.
/// </summary>
/// <remarks>
/// <para>The archive is written to a <c>.tmp</c> target next to the real one and moved over it
/// by <see cref="Commit"/>. <see cref="DisposeAsync"/> without a prior commit — the caller's
/// loop ended by cancellation or a fatal error — closes the archive, removes the <c>.tmp</c>
/// and leaves everything that was exported so far in the recovery staging directory
/// <see cref="RecoveryDirectory"/>.</para>
/// <para>An entry is staged as a file inside that directory and then copied into the archive
/// from there, so the caller's bytes need not stay alive until the archive is finished.</para>
/// </remarks>
public sealed class RaaArchiveWriter : IAsyncDisposable
{
    /// <summary>Temp names of cancelled exports older than this are cleaned up on the next run.</summary>
    private static readonly TimeSpan _staleTempAge = TimeSpan.FromDays(1);
    private const string TempExtension = ".tmp";
    private const string RecoveryFolderName = "ExportRecovery";

    private readonly string _targetPath;
    private readonly string _tempPath;
    private readonly ZipArchive _archive;
    /// <summary>
    /// Case is ignored because staged files share one directory, and names differing only in case
    /// would overwrite each other on a case-insensitive file system.
    /// </summary>
    private readonly HashSet<string> _entryNames = new(StringComparer.OrdinalIgnoreCase);
    private bool _committed;
    private bool _disposed;

    private RaaArchiveWriter(string targetPath, string tempPath, string recoveryDirectory, ZipArchive archive)
    {
        _targetPath = targetPath;
        _tempPath = tempPath;
        _archive = archive;
        RecoveryDirectory = recoveryDirectory;
    }

    /// <summary>The staging directory holding every measurement not yet committed to the archive.</summary>
    public string RecoveryDirectory { get; }

    /// <summary>The measurements written so far, i.e. archived or safe in <see cref="RecoveryDirectory"/>.</summary>
    public int EntryCount { get; private set; }

    /// <summary>
    /// Creates the archive and the export's staging directory.
    /// </summary>
    /// <param name="targetPath">The final file path; the archive is written next to it as <c>targetPath + .tmp</c>.</param>
    /// <param name="cancellationToken">Aborts opening the archive.</param>
    public static Task<RaaArchiveWriter> Create(string targetPath, CancellationToken cancellationToken)
        => Create(targetPath, recoveryRoot: null, cancellationToken);

    /// <summary>
    /// Creates the archive and a fresh staging directory under <paramref name="recoveryRoot"/>.
    /// </summary>
    /// <param name="recoveryRoot">The staging root; defaults to the app's local application data.</param>
    public static async Task<RaaArchiveWriter> Create(string targetPath, string? recoveryRoot, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(targetPath);

        // GetFullPath gives a relative path a directory. A root path has none, so nothing is
        // created there and no cleanup runs.
        var directory = Path.GetDirectoryName(Path.GetFullPath(targetPath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
            // This runs before the export's own .tmp exists. It removes only leftovers last
            // written more than a day ago.
            CleanUpStaleTempFiles(directory, Path.GetExtension(targetPath));
        }

        var tempPath = targetPath + TempExtension;
        // Opening in Create mode needs a new file, so a leftover .tmp of the same name is removed
        // first.
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }

        var recoveryDirectory = CreateRecoveryDirectory(recoveryRoot);
        var archive = await ZipFile.OpenAsync(tempPath, ZipArchiveMode.Create, cancellationToken);
        RLog.Info($"Creating RAA {targetPath} via {tempPath}, staging in {recoveryDirectory}...");
        return new RaaArchiveWriter(targetPath, tempPath, recoveryDirectory, archive);
    }

    /// <summary>
    /// Stages <paramref name="data"/> as <paramref name="entryName"/> and compresses it into the
    /// archive from the staged file, so the bytes can be released after the call.
    /// </summary>
    /// <returns>The entry name that was actually used — it differs when the name is a duplicate.</returns>
    public async Task<string> AddMeasurement(string entryName, byte[] data, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(entryName);
        ArgumentNullException.ThrowIfNull(data);
        ObjectDisposedException.ThrowIf(_disposed, this);

        // The name is reserved before writing, so a write that fails still uses it up, and a retry
        // gets a suffixed name.
        var uniqueName = EnsureUniqueEntryName(entryName);
        var stagedFile = Path.Combine(RecoveryDirectory, uniqueName);
        // The file is staged first so the measurement stays on disk even if compressing it into
        // the archive fails or is cancelled.
        await File.WriteAllBytesAsync(stagedFile, data, cancellationToken);
        await _archive.CreateEntryFromFileAsync(stagedFile, uniqueName, CompressionLevel.SmallestSize, cancellationToken);
        // The count is raised only after both steps succeed. A measurement that was staged but not
        // archived sits in RecoveryDirectory without being counted.
        EntryCount++;
        return uniqueName;
    }

    /// <summary>
    /// Finishes the archive and moves it over the target. A failed move keeps the old target.
    /// </summary>
    public async Task Commit()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Closing the archive writes its central directory. The .tmp is a complete zip only after
        // this.
        await _archive.DisposeAsync();
        // This is set before the move, so if the move throws, DisposeAsync skips cleanup, and the
        // finished .tmp and the staging directory stay on disk.
        _committed = true;
        File.Move(_tempPath, _targetPath, overwrite: true);
        RLog.Info($"RAA file created: {_targetPath} ({EntryCount} measurements).");
        // Staging is removed only after the move, so until then every measurement also has a copy
        // outside the archive.
        TryDeleteDirectory(RecoveryDirectory);
    }

    /// <summary>
    /// The abort path: discards the temp archive and keeps the staging directory when it holds measurements.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        // Marked first, so a second call, or a call after Commit, does nothing.
        _disposed = true;
        if (_committed)
        {
            return;
        }

        try
        {
            // The archive must be closed before its file can be deleted. A failed close is only
            // logged so that the deletion still runs.
            await _archive.DisposeAsync();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Closing the incomplete RAA archive {TempPath} failed.", _tempPath);
        }

        TryDeleteFile(_tempPath);

        // Staging that holds measurements is kept for recovery; an empty one is removed.
        if (EntryCount > 0)
        {
            RLog.Error("RAA export of {TargetPath} did not complete. {EntryCount} staged measurements remain in {RecoveryDirectory}.", _targetPath, EntryCount, RecoveryDirectory);
        }
        else
        {
            TryDeleteDirectory(RecoveryDirectory);
        }
    }

    private string EnsureUniqueEntryName(string entryName)
    {
        if (_entryNames.Add(entryName))
        {
            return entryName;
        }

        // For example, a second "sample.json" becomes "sample_2.json" and a third "sample_3.json".
        // A suffixed name already in use is skipped.
        var name = Path.GetFileNameWithoutExtension(entryName);
        var extension = Path.GetExtension(entryName);
        var counter = 2;
        while (true)
        {
            var candidate = $"{name}_{counter}{extension}";
            if (_entryNames.Add(candidate))
            {
                RLog.Warning("Duplicate RAA entry name {EntryName}, stored as {Candidate} instead.", entryName, candidate);
                return candidate;
            }

            counter++;
        }
    }

    private static string CreateRecoveryDirectory(string? recoveryRoot)
    {
        var root = recoveryRoot ?? Path.Combine(AppService.LocalAppData, RecoveryFolderName);
        // The name uses local time to the second. Exports started in the same second get -2, -3
        // and so on.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        var directory = Path.Combine(root, stamp);
        {
            var counter = 2;
            while (Directory.Exists(directory))
            {
                directory = Path.Combine(root, $"{stamp}-{counter}");
                counter++;
            }
        }

        Directory.CreateDirectory(directory);
        return directory;
    }

    private static void CleanUpStaleTempFiles(string directory, string targetExtension)
    {
        // Cleanup is best effort: any failure is logged and the export goes on.
        try
        {
            foreach (var file in Directory.EnumerateFiles(directory, "*" + targetExtension + TempExtension))
            {
                // The pattern is checked again here. Only files whose extension before .tmp equals
                // the target's, ignoring case, and that were written over a day ago are deleted.
                if (!string.Equals(Path.GetExtension(Path.GetFileNameWithoutExtension(file)), targetExtension, StringComparison.OrdinalIgnoreCase)
                    || DateTime.UtcNow - File.GetLastWriteTimeUtc(file) <= _staleTempAge)
                {
                    continue;
                }

                File.Delete(file);
                RLog.Info($"Removed stale export leftover {file}.");
            }
        }
        catch (Exception ex)
        {
            RLog.Warning("Could not clean up stale export leftovers in {Directory}: {Message}", directory, ex.Message);
        }
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            RLog.Warning("Could not remove the incomplete archive {Path}: {Message}", path, ex.Message);
        }
    }

    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception ex)
        {
            RLog.Warning("Could not remove the export staging directory {Path}: {Message}", path, ex.Message);
        }
    }
}
