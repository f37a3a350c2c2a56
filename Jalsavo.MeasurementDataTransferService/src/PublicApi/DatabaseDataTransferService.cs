/*
 * Fetches measurement data from a device that publishes its files as HTTP directory listings.
 * Every public call starts with DownloadAndLoadDatabase, which reads the host's index page, infers
 * the device type from the linked database filename, downloads that database to a temporary file,
 * loads it through the shared reader and deletes the file. DownloadMeasurement then follows the
 * measurement's Filepath to a second listing and saves each relative link into the target
 * directory.
 */
using HtmlAgilityPack;
using Jalsavo.MeasurementDataTransferService.Database;
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using Jalsavo.MeasurementDataTransferService.PublicApi.Entities;
using Jalsavo.MeasurementDataTransferService.PublicApi.Exceptions;
using System.Web;

namespace Jalsavo.MeasurementDataTransferService.PublicApi;

public class DatabaseDataTransferService : IDatabaseDataTransferService
{
    private static readonly IDatabaseReaderService _databaseReaderService = new DatabaseReaderService();
    /// <summary>
    /// Detection is a substring test on link text, and a link to master.db.sqlite3 also contains
    /// master.db, so for such a link the winning type depends on which entry FirstOrDefault visits
    /// first.
    /// </summary>
    private static readonly Dictionary<DeviceType, string> _deviceTypeFilenameMapping = new Dictionary<DeviceType, string>
        {
            { DeviceType.Tams, "master.db.sqlite3" },
            { DeviceType.Optimap, "master.db" }
        };

    public Task<DeviceDatabase> GetDatabase(string host)
    {
        return DownloadAndLoadDatabase(host);
    }

    public async Task<IEnumerable<EntityMeasurement>> GetMeasurements(string host)
    {
        var database = await DownloadAndLoadDatabase(host);
        return database.Measurements.Where(measurement => measurement.Identifier != null);
    }

    public async Task<bool> DownloadMeasurement(string host, int measurementIdentifier, string targetPath)
    {
        var database = await DownloadAndLoadDatabase(host);
        var measurement = database.Measurements.FirstOrDefault(measurement => measurement.Identifier == measurementIdentifier);

        if (measurement is null)
        {
            throw new DataTransferException($"Measurement with identifier {measurementIdentifier} does not exist on device {host}.");
        }

        if (string.IsNullOrEmpty(measurement.Filepath))
        {
            throw new DataTransferException($"Measurement with identifier {measurementIdentifier} does not qualify a URL for the batch files.");
        }

        await DownloadAllFiles(host, measurement.Filepath!, targetPath);
        // Success is only ever reported as true; every failure path throws instead.
        return true;
    }

    private async Task<IEnumerable<string>> ExtractUriFromHtml(string url)
    {
        var httpClient = new HttpClient();
        using var stream = new MemoryStream(await httpClient.GetByteArrayAsync(url));
        var doc = new HtmlDocument();
        doc.Load(stream);

        return doc.DocumentNode.Descendants()
            .Where(node => node.Name == "a" && node.Attributes["href"] != null)
            .Select(node => node.Attributes["href"].Value)
            .Where(uri => !uri.Contains("://") && !uri.EndsWith(".") && !uri.EndsWith("./"));
    }

    private static DeviceType DetectDeviceType(IReadOnlyCollection<string> links)
    {
        var match = _deviceTypeFilenameMapping.FirstOrDefault(kvp => links.Any(link => link.Contains(kvp.Value)));
        // When no entry matches, FirstOrDefault returns a default pair whose Key is the enum
        // default, which is reported as Unknown.
        return match.Key == default ? DeviceType.Unknown : match.Key;
    }

    private string GetDatabaseUrl(string host, DeviceType deviceType)
    {
        if (!_deviceTypeFilenameMapping.TryGetValue(deviceType, out var filename))
        {
            throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType, "No database filename available.");
        }

        return host + ("/" + filename).Replace("//", "/");
    }

    private static async Task<bool> DownloadFile(string url, string filename)
    {
        try
        {
            var httpClient = new HttpClient();

            // Request errors are rethrown by GetResult inside the continuation and surface at this
            // await, where the filter below wraps them; FileMode.Create overwrites any existing
            // file.
            return await httpClient.GetByteArrayAsync(url).ContinueWith(task =>
            {
                var content = task.GetAwaiter().GetResult();
                using (var memoryStream = new FileStream(filename, System.IO.FileMode.Create))
                {
                    memoryStream.Write(content, 0, content.Length);
                    memoryStream.Close();
                    return File.Exists(filename);
                }
            });
        }
        catch (Exception e) when (e is InvalidOperationException or HttpRequestException or OperationCanceledException or FormatException or ArgumentException or IOException or System.Security.SecurityException)
        {
            throw new DataTransferException($"Unable to download the file {filename} from URL {url}.", e);
        }
    }

    private async Task DownloadAllFiles(string host, string batchUri, string targetPath)
    {
        var rootUrl = CombineUri(host, batchUri);
        Directory.CreateDirectory(targetPath);

        var links = (await ExtractUriFromHtml(rootUrl))
                    .Select(uri => uri.StartsWith('/') ? CombineUri(host, uri) : CombineUri(rootUrl, uri));

        foreach (var url in links)
        {
            // The name is taken, URL-decoded, then taken again so a decoded %2F cannot add
            // directory parts: .../run%201.csv becomes run 1.csv. A link ending in / yields an
            // empty name and throws, leaving files already saved in place.
            var filename = Path.GetFileName(HttpUtility.UrlDecode(Path.GetFileName(url)));
            if (string.IsNullOrEmpty(filename) || filename == "." || filename == "..")
            {
                throw new DataTransferException($"Unable to derive a file name from URL {url}.");
            }

            await DownloadFile(url, Path.Combine(targetPath, filename));
        }
    }

    private static string CombineUri(string part1, string part2)
    {
        var result = part1.Replace("://", ":::") + "/" + part2;
        while (result.Contains("/./"))
        {
            result = result.Replace("/./", "/");
        }
        while (result.Contains("//"))
        {
            result = result.Replace("//", "/");
        }

        return result.Replace(":::", "://");
    }

    private async Task<DeviceDatabase> DownloadAndLoadDatabase(string host)
    {
        // GetTempFileName creates an empty file, which DownloadFile overwrites; the finally block
        // removes it after both success and failure, ignoring delete errors.
        var databaseFilename = Path.GetTempFileName();

        try
        {
            var links = (await ExtractUriFromHtml(host)).ToList();
            var deviceType = DetectDeviceType(links);
            var databaseUrl = GetDatabaseUrl(host, deviceType);
            if (!await DownloadFile(databaseUrl, databaseFilename))
            {
                throw new DataTransferException($"Unable to download the database file {databaseUrl}.");
            }

            return await _databaseReaderService.ReadDatabase(databaseFilename, deviceType);
        }
        finally
        {
            try
            {
                if (File.Exists(databaseFilename))
                {
                    File.Delete(databaseFilename);
                }
            }
            catch (Exception exception) when (exception is IOException or ArgumentException)
            {
                // exception is ignored, nothing to recover
            }
        }
    }
}
