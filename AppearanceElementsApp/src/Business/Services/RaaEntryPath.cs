using System;
using System.IO;
using System.IO.Compression;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Resolves the path an archive entry is extracted to.
/// </summary>
/// <remarks>
/// An entry's name comes from the archive, so it can carry directory segments and <c>..</c>
/// that escape the extraction directory ("zip slip") — the resolved path has to be validated
/// against the one directory the caller picked.
/// </remarks>
public static class RaaEntryPath
{
    /// <summary>
    /// Resolves where <paramref name="entry"/> will be extracted within
    /// <paramref name="extractionDirectory"/>.
    /// </summary>
    /// <returns>
    /// The full path the entry maps to, or <c>null</c> when it names the directory itself or
    /// resolves outside of it — the name comes straight from the archive.
    /// </returns>
    public static string? ResolveInside(string extractionDirectory, ZipArchiveEntry entry)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(extractionDirectory);
        ArgumentNullException.ThrowIfNull(entry);

        // An entry with an empty Name is a directory entry (its FullName ends in '/'), so there is
        // nothing to extract.
        if (string.IsNullOrWhiteSpace(entry.Name))
        {
            return null;
        }

        var directory = Path.GetFullPath(extractionDirectory);
        // The trailing separator keeps the prefix check exact. Without it, a base of "out" would
        // also accept "output/x".
        if (!directory.EndsWith(Path.DirectorySeparatorChar))
        {
            directory += Path.DirectorySeparatorChar;
        }

        // GetFullPath collapses ".." segments, so the check sees the real target. "../x" resolves
        // to the parent and is rejected.
        var destination = Path.GetFullPath(Path.Combine(directory, entry.FullName));
        if (!destination.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
        {
            RLog.Warning("Skipping archive entry outside the extraction directory: {EntryName}", entry.FullName);
            return null;
        }

        return destination;
    }
}
