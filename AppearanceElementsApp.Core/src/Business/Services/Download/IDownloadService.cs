/*
 * Declares downloading of either a product build, chosen by product, channel, version and
 * extension, or a direct URL. Both calls take an optional progress callback and return an HTTP
 * status code together with a file string.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace AppearanceElementsApp.Core.Business.Services.Download;

public interface IDownloadService
{
    string DownloadFallbackUrl { get; }

    Task<(HttpStatusCode statusCode, string file)> Download(
        string product, string channel, string fullVersion, string downloadExtension,
        string destinationFolder, string destinationFilename, Action<double>? progress = null);

    Task<(HttpStatusCode statusCode, string file)> DownloadDirectUrl(
        string url, string destinationFolder, Action<double>? progress = null, CancellationToken cancellationToken = default);
}
