using AutomaticInterface;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.App
{
    /// <summary>
    /// Service for collecting and packaging log files for feedback submission.
    /// </summary>
    [GenerateAutomaticInterface]
    public class LogCollectionService : ILogCollectionService
    {
        /// <summary>
        /// Collects log files from the last N days and packages them into a zip file.
        /// </summary>
        /// <param name="days">Number of days of logs to collect.</param>
        /// <returns>Path to the created zip file, or null if collection failed.</returns>
        public string CollectLogsAsZip(int days)
        {
            try
            {
                RLog.Info("Collecting log files for feedback submission...");

                // GetLogFiles never throws, so a missing log directory or no active log file ends
                // here with null.
                var logFiles = GetLogFiles(days);
                if (logFiles.Count == 0)
                {
                    RLog.Warning("No log files found to collect.");
                    return null;
                }

                RLog.Info("Found {count} log files to include.", logFiles.Count);

                // Create temp directory for zip
                var tempPath = Path.GetTempPath();
                var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                var zipFileName = $"ae-logs-{timestamp}.zip";
                var zipPath = Path.Combine(tempPath, zipFileName);

                // Delete existing zip if present
                if (File.Exists(zipPath))
                {
                    // ZipFile.Open in Create mode will not overwrite an existing file, and the
                    // second-resolution timestamp can repeat within the same second.
                    File.Delete(zipPath);
                }

                // Create zip file with all log files
                // Note: Log files may be locked by the current logging session
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var logFile in logFiles)
                    {
                        if (File.Exists(logFile))
                        {
                            var fileName = Path.GetFileName(logFile);
                            try
                            {
                                // Read file with FileShare.ReadWrite to handle files locked by logger
                                using (var entryStream = archive.CreateEntry(fileName, CompressionLevel.Optimal).Open())
                                {
                                    // FileShare.ReadWrite must match the logger's open write
                                    // handle or the open fails; a file still being written is
                                    // copied only up to its length at this moment.
                                    using (var fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                    {
                                        fileStream.CopyTo(entryStream);
                                    }
                                }
                                RLog.Info("Added {file} to logs archive.", fileName);
                            }
                            catch (Exception ex)
                            {
                                RLog.Warning(ex, "Could not add {file} to archive. Skipping.", fileName);
                                // Continue with other files
                            }
                        }
                    }
                }

                // Read the size only after the archive is disposed, because disposal writes the
                // rest of the zip.
                var fileInfo = new FileInfo(zipPath);
                // For example, 3,145,728 bytes gives 3.00 MB.
                double sizeMb = fileInfo.Length / (1024.0 * 1024.0);

                RLog.Info("Log archive created: {path} ({size:F2} MB)", zipPath, sizeMb);
                return zipPath;
            }
            catch (Exception ex)
            {
                // Any failure gives null, the same as finding no logs.
                RLog.Error(ex, "Failed to collect log files.");
                return null;
            }
        }

        /// <summary>
        /// Gets the list of log files from the last N days.
        /// </summary>
        /// <param name="days">Number of days to collect logs from.</param>
        /// <returns>List of log file paths.</returns>
        public List<string> GetLogFiles(int days)
        {
            List<string> files = [];
            try
            {
                if (string.IsNullOrEmpty(RLog.LogFilename))
                {
                    return files;
                }

                var logFiles = Directory.GetFiles(AppService.LogPath, "*.log");
                // Start is midnight of the current day minus days. With days = 2 on any day, files
                // written since midnight two days earlier count. Days = 0 means today only, and a
                // negative value puts start in the future, so no file matches.
                DateTime start = DateTime.Now.Date.AddDays(-days);

                foreach (var filePath in logFiles)
                {
                    // Check file modification time to determine relevance
                    if (File.GetLastWriteTime(filePath) >= start)
                    {
                        files.Add(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way keeps the files found so far instead of discarding them.
                RLog.Error(ex, "Unable to get log files.");
            }

            return files;
        }

        /// <summary>
        /// Cleans up temporary files after they have been submitted or are no longer needed.
        /// </summary>
        /// <param name="filePath">Path to the file to delete.</param>
        public void CleanupTempFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    RLog.Info("Cleaned up temporary file: {file}", filePath);
                }
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Failed to cleanup temporary file: {file}", filePath);
            }
        }
    }
}
