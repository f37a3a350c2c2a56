/*
 * Lets the user pick a file by walking drives and folders through ConsoleMenu, one menu per level.
 * Entries carry a tag: [#] drive, [+] folder, [F] file and '[-] ..' for the parent, and a Cancel
 * entry ends every list. Choosing a drive or folder redraws the menu for it, and going up from a
 * drive root shows the drive list again because Parent is null there. The result is the full file
 * path, or null on Cancel or Escape.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jalsavo.FirmwareUpgrade;

internal static class FileBrowser
{
    public static string? Browse(string message, string? initialDirectory, string? filePattern = null)
    {
        // An empty or null start folder opens at the drive list.
        DirectoryInfo? directory = string.IsNullOrEmpty(initialDirectory) ? null : new DirectoryInfo(initialDirectory);

        string selected;

        while (true)
        {
            List<string> options;

            if (directory == null)
            {
                options = new(GetDrives());
            }
            else
            {
                options = ["[-] .."];
                options.AddRange(GetDirectoryContents(directory, filePattern));
            }

            options.Add("Cancel");

            // prefixLength 4 skips the tag so typed letters match names.
            int choice = ConsoleMenu.Show((string.IsNullOrEmpty(message) ? "" : (message + "\n\n")) + (directory == null ? "Select Drive:" : $"Browsing: {directory.FullName}"), options, prefixLength: 4);

            if (choice == ConsoleMenu.CancelIndex)
            {
                return null;
            }

            selected = options[choice];

            if (selected.StartsWith("[-] .."))
            {
                directory = directory?.Parent;
            }
            else if (selected.StartsWith("[+] ") || selected.StartsWith("[-] ") || selected.StartsWith("[#] "))
            {
                // Dropping three characters and trimming removes the tag: '[+] bin' gives 'bin'.
                string item = selected[3..].Trim();
                directory = directory == null ? new DirectoryInfo(item) : new DirectoryInfo(Path.Combine(directory.FullName, item));
            }
            else
            {
                // Reached for a file entry or Cancel; only a file entry yields a path below.
                break;
            }
        }

        if (selected.StartsWith("[F] "))
        {
            string fileName = selected[3..].Trim();
            return Path.Combine(directory!.FullName, fileName);
        }

        return null;
    }

    private static IEnumerable<string> GetDrives()
    {
        var drives = DriveInfo.GetDrives();
        foreach (var drive in drives)
        {
            if (drive.IsReady)
            {
                yield return $"[#] {drive.Name}";
            }
        }
    }

    private static IEnumerable<string> GetDirectoryContents(DirectoryInfo directory, string? filePattern)
    {
        List<string> results = [];

        // If access is denied, entries collected before the failure are still returned, possibly
        // none.
        try
        {
            var subDirs = directory.GetDirectories();

            foreach (var subDir in subDirs)
            {
                results.Add($"[+] {subDir.Name}");
            }

            var files = string.IsNullOrEmpty(filePattern) ? directory.GetFiles() : directory.GetFiles(filePattern);

            foreach (var file in files)
            {
                results.Add($"[F] {file.Name}");
            }
        }
        catch (UnauthorizedAccessException)
        {
        }

        return results;
    }
}
