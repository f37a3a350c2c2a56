/*
 * Downloads files over HTTP into a destination folder, streaming each body to disk in 81920-byte
 * chunks. Progress is reported as a fraction, or as -1 when the size is unknown. Download builds a
 * product URL carrying a SHA-256 code, asks an info endpoint for the filename, direct URL and
 * size, then fetches the file. DownloadDirectUrl takes the name from the response headers or URL
 * path instead. Both check the target path with IsInsideFolder before writing and signal failure
 * with a status code paired with an empty path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;


namespace AppearanceElementsApp.Core.Business.Services.Download
{
    [AutomaticInterface.GenerateAutomaticInterface]
    public class DownloadService : IDownloadService
    {
        private const string _downloadBaseUrl = "https://fetch.downloads.example";

        /// <summary>
        /// Returns a fixed template holding the literal ###productUri### token.
        /// </summary>
        public string DownloadFallbackUrl => $"https://download.downloads.example/###productUri###";

        public async Task<(HttpStatusCode statusCode, string file)> Download(string product, string channel, string fullVersion, string downloadExtension, string destinationFolder, string destinationFilename, Action<double>? progress = null)
        {
            RLog.Info("Downloading {product} {version} ({channel})...", product, fullVersion, channel);

            // Drops build metadata after the first '+', e.g. 2.4.1+abc123 becomes 2.4.1. That same
            // value fills both the version and downloadVersion fields.
            var cleanVersion = fullVersion.Contains('+') ? fullVersion.Split('+')[0] : fullVersion;

            // The code hashes a string that repeats the clean version, so it must be built from
            // the same product, channel and version as the query it accompanies.
            var downloadCode = CryptoHelper.ToSha256($"ril-{product}-{channel}-{cleanVersion}-{cleanVersion}-lir");
            var downloadUrl = $"{_downloadBaseUrl}/?product={product}&category={channel}&version={cleanVersion}&downloadVersion={cleanVersion}&download={downloadExtension}&code={downloadCode}";
            // Same query without the download parameter, plus fileSize=true; the response is
            // parsed as DownloadInfo JSON.
            var infoUrl = $"{_downloadBaseUrl}/?product={product}&category={channel}&version={cleanVersion}&downloadVersion={cleanVersion}&code={downloadCode}&fileSize=true";

            // Read the filename and direct download URL from the download info endpoint.
            // If the info doesn't provide a URL, fall back to fetching the download endpoint directly.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            long? knownFileSize = null;
            DownloadInfo? downloadInfo = null;
            try
            {
                var infoResponseMessage = await httpClient.GetAsync(infoUrl);
                if (infoResponseMessage.IsSuccessStatusCode)
                {
                    // System.Text.Json matches property names case-sensitively by default, so the
                    // info JSON must use DownloadInfo's exact PascalCase names.
                    downloadInfo = JsonSerializer.Deserialize<DownloadInfo>(await infoResponseMessage.Content.ReadAsStringAsync());
                    // A response without a URL keeps the computed downloadUrl and leaves
                    // knownFileSize null, but its Filename is still used below.
                    if (downloadInfo != null && !string.IsNullOrEmpty(downloadInfo.DownloadUrl))
                    {
                        downloadUrl = downloadInfo.DownloadUrl;
                        knownFileSize = downloadInfo.FileSize;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network and JSON errors are logged and swallowed; if downloadInfo stays null,
                // the check below returns NotFound.
                RLog.Warning(ex, "Reading the download info failed; keeping the original download URL.");
            }

            // Only a missing downloadInfo or a JSON null filename stops here, and no file request
            // is made. An empty name passes, then fails IsInsideFolder because it resolves to the
            // folder itself.
            if (downloadInfo?.Filename == null)
            {
                return (HttpStatusCode.NotFound, "");
            }

            var targetFilename = downloadInfo.Filename;
            var targetFilepath = Path.Combine(destinationFolder, targetFilename);

            // Rejects names such as ../x, or rooted names, which Path.Combine would let escape the
            // destination folder.
            if (!IsInsideFolder(destinationFolder, targetFilepath))
            {
                return (HttpStatusCode.NotFound, "");
            }

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
            // rather than buffered in memory.
            var responseMessage = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
            var statusCode = responseMessage.StatusCode;

            if (!responseMessage.IsSuccessStatusCode)
            {
                return (statusCode, "");
            }

            // The size from the info endpoint takes precedence over Content-Length. A size of 0 is
            // treated as unknown in the progress step.
            var contentLength = knownFileSize ?? responseMessage.Content.Headers.ContentLength;
            RLog.Info("Downloading {filename} ({size} bytes) to {targetFilename}...", downloadInfo.Filename, contentLength ?? 0, targetFilepath);

            using var responseStream = await responseMessage.Content.ReadAsStreamAsync();
            // File.Create overwrites any existing file with the same name.
            await using var fileStream = File.Create(targetFilepath);

            byte[] buffer = new byte[81920];
            long totalRead = 0;
            int read;

            while ((read = await responseStream.ReadAsync(buffer)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, read));
                totalRead += read;

                if (progress != null)
                {
                    // e.g. 163840 bytes read of 655360 reports 0.25.
                    if (contentLength.HasValue && contentLength.Value > 0)
                    {
                        progress((double)totalRead / contentLength.Value);
                    }
                    else
                    {
                        // Unknown total file size: signal an indeterminate progress.
                        progress(-1);
                    }
                }
            }

            // Returns the status of the file request together with the full written path.
            return (statusCode, targetFilepath);
        }

        /// <summary>
        /// Unlike Download, the token reaches the request, the body read and each write, so
        /// cancelling can stop mid-file.
        /// </summary>
        public async Task<(HttpStatusCode statusCode, string file)> DownloadDirectUrl(string url, string destinationFolder, Action<double>? progress = null, CancellationToken cancellationToken = default)
        {
            RLog.Info("Downloading from {url}...", url);

            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            var responseMessage = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            var statusCode = responseMessage.StatusCode;

            if (!responseMessage.IsSuccessStatusCode)
            {
                return (statusCode, "");
            }

            // Name priority: the filename* value, then the filename parameter with quotes
            // stripped, then the last path segment of the final request URI, falling back to url.
            // A path ending in /files/app.zip yields app.zip; the query is not included.
            var targetFilename = responseMessage.Content.Headers.ContentDisposition?.FileNameStar
                ?? responseMessage.Content.Headers.ContentDisposition?.FileName?.Trim('"')
                ?? Path.GetFileName(new Uri(responseMessage.RequestMessage?.RequestUri?.ToString() ?? url).LocalPath);
            
            // A URL path ending in a slash has an empty last segment and ends here.
            if (string.IsNullOrWhiteSpace(targetFilename))
            {
                return (HttpStatusCode.NotFound, "");
            }

            var targetFilepath = Path.Combine(destinationFolder, targetFilename);

            // Header-supplied names come from the server, so one resolving outside the folder via
            // ../ or a rooted path is refused.
            if (!IsInsideFolder(destinationFolder, targetFilepath))
            {
                return (HttpStatusCode.NotFound, "");
            }

            var contentLength = responseMessage.Content.Headers.ContentLength;
            RLog.Info("Downloading {filename} ({size} bytes) to {targetFilename}...", targetFilename, contentLength ?? 0, targetFilepath);

            using var responseStream = await responseMessage.Content.ReadAsStreamAsync(cancellationToken);
            await using var fileStream = File.Create(targetFilepath);

            byte[] buffer = new byte[81920];
            long totalRead = 0;
            int read;

            while ((read = await responseStream.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                totalRead += read;

                if (progress != null)
                {
                    if (contentLength.HasValue && contentLength.Value > 0)
                    {
                        progress((double)totalRead / contentLength.Value);
                    }
                    else
                    {
                        // Unknown total file size: signal an indeterminate progress.
                        progress(-1);
                    }
                }
            }

            return (statusCode, targetFilepath);
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty folder means the current directory. Both sides go through GetFullPath, so
            // .. segments are resolved before comparing.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a sibling such as /data2 from matching the base /data.
            if (!Path.EndsInDirectorySeparator(baseFull))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(path);
            // The length check rejects the folder itself. The comparison ignores case on every
            // platform.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }
    }

    /// <summary>
    /// Shape of the info endpoint's JSON; Download reads only FileSize, DownloadUrl and Filename.
    /// </summary>
    public class DownloadInfo
    {
        /// <summary>
        /// Defaults to 0 when absent, which the progress code treats as an unknown size.
        /// </summary>
        public long FileSize { get; set; }
        public string DownloadUrl { get; set; } = string.Empty;
        public string Filename { get; set; } = string.Empty;

        public string Version { get; set; } = string.Empty;
        public string Product { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
    }
}
