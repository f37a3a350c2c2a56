using System.Net.Http.Headers;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Sends files to a web service.
/// </summary>
public static class WebHelper
{
    #region Fields

    /// <summary>
    /// One client serves every upload, so connections are reused. A request over two minutes is
    /// cancelled and surfaces as a TaskCanceledException.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromMinutes(2) };

    #endregion

    #region Upload

    /// <summary>
    /// Posts the existing files among <paramref name="files"/> to <paramref name="url"/> as one
    /// <c>multipart/form-data</c> request, each as a part named <paramref name="field"/> with its file name.
    /// Files that do not exist or cannot be read (for example a log still locked by its writer, which is then read
    /// shared) are left out.
    /// </summary>
    /// <returns>The service's response, or null when no file could be read or the request could not be sent.</returns>
    public static async Task<HttpResponseMessage?> SendFiles(List<string> files, string field, string url)
    {
        using var content = new MultipartFormDataContent();
        var added = 0;
        // Files missing at this point are skipped without a warning; a path listed twice is sent
        // twice.
        foreach (var file in files.Where(File.Exists))
        {
            try
            {
                // Read shared, so that a log file the logger still holds open can be sent.
                await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                // The whole file is copied into memory, so its handle is closed before the request
                // is sent.
                using var memory = new MemoryStream();
                await stream.CopyToAsync(memory);

                var part = new ByteArrayContent(memory.ToArray());
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                content.Add(part, field, Path.GetFileName(file));
                added++;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                RLog.Warning(e, "File {file} could not be read for sending; left out.", file);
            }
        }

        // An empty list, or one whose files are all missing or unreadable, sends nothing.
        if (added == 0)
        {
            RLog.Warning("No file to send to {url}.", url);
            return null;
        }

        try
        {
            // A non-success status code is returned, not thrown; the caller disposes the response.
            return await _httpClient.PostAsync(url, content);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            RLog.Warning(e, "Sending {count} file(s) to {url} failed.", added, url);
            return null;
        }
    }

    #endregion
}
