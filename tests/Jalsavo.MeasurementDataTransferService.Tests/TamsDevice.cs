using System.Net;
using System.Net.Sockets;
using System.Text;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Tams;
using Microsoft.EntityFrameworkCore;

namespace Jalsavo.MeasurementDataTransferService.Tests;

/// <summary>
/// A TAMS device's web server on 127.0.0.1 with a free port: an index linking <c>master.db.sqlite3</c> (made through
/// <see cref="TamsDbContext"/>), the batch folder listing of measurement 1, under <c>other/</c> an index that links no known database, and under
/// <c>broken/</c> one that links a database the device does not send.
/// </summary>
public sealed class TamsDevice : IDisposable
{
    #region Fields

    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, byte[]> _pages = new();

    #endregion

    #region Constructors

    public TamsDevice()
    {
        // The database is built in a temp file, read into memory and deleted once its bytes are
        // served from _pages.
        var databaseFile = Path.GetTempFileName();
        // Pooling=False lets the connection really close when the context is disposed, so the file
        // can be read whole and deleted.
        using (var context = new TamsDbContext(new DbContextOptionsBuilder<TamsDbContext>().UseSqlite($"Data Source={databaseFile};Pooling=False").Options))
        {
            context.Database.EnsureCreated();
            // Measurement 2 has no RawFilepath; that is the case DownloadMeasurement must refuse.
            context.Measurement!.AddRange(
                new EntityMeasurement { Identifier = 1, Batch = "B1", RawFilepath = "/data/MEASUREMENT_RESULTS/batch1/" },
                new EntityMeasurement { Identifier = 2, Batch = "B2" });
            // as on the device: each result row names its measurement by MEAS_ID
            context.Set<EntityCcTamsStdResult>().AddRange(new EntityCcTamsStdResult { MeasurementId = 1, Contrast = 1.5 }, new EntityCcTamsStdResult { MeasurementId = 2, Contrast = 2.5 });
            context.SaveChanges();
        }

        // Beside the database link, the index links an outside page that must not be taken for the
        // database.
        _pages[""] = Html("<a href=\"http://jalsavo.example/\">home</a> <a href=\"/master.db.sqlite3\">database</a>");
        _pages["master.db.sqlite3"] = File.ReadAllBytes(databaseFile);
        // The links come in four forms: parent, "./" relative, rooted with %20, and bare relative.
        // All three files must resolve inside batch1.
        _pages["batch1"] = Html("<a href=\"../\">up</a> <a href=\"./scan.csv\">scan</a> <a href=\"/batch1/height%20map.png\">map</a> <a href=\"notes.txt\">notes</a>");
        _pages["batch1/scan.csv"] = Encoding.UTF8.GetBytes("x;y\n1;2\n");
        _pages["batch1/height map.png"] = [1, 2, 3];
        _pages["batch1/notes.txt"] = [7];
        _pages["other"] = Html("<a href=\"/other/notes.txt\">notes</a>");
        // The keys carry no leading or trailing slash because Serve trims them from the request
        // path.
        _pages["broken"] = Html("<a href=\"master.db.sqlite3\">database</a>");
        File.Delete(databaseFile);

        // Port 0 makes the system pick a free port. The probe is stopped so HttpListener can bind
        // it, though another program could take it in between.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Host = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Host);
        _listener.Start();
        // Dispose closes the listener, which ends this loop inside the discarded task.
        _ = Task.Run(Serve);
    }

    #endregion

    #region Properties

    /// <summary>The device's base address, as <c>OptimapData</c> gives its host (with a trailing slash).</summary>
    public string Host { get; }

    #endregion

    #region Methods

    public void Dispose() => _listener.Close();

    private static byte[] Html(string body) => Encoding.UTF8.GetBytes($"<html><body>{body}</body></html>");

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            // Decoding and trimming let "/batch1/height%20map.png" and "/batch1/" match the keys
            // "batch1/height map.png" and "batch1".
            var path = WebUtility.UrlDecode(context.Request.Url!.AbsolutePath).Trim('/');
            if (_pages.TryGetValue(path, out var content))
            {
                await context.Response.OutputStream.WriteAsync(content);
            }
            else
            {
                // Any path without a page gets a 404 with an empty body.
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
        }
    }

    #endregion
}
