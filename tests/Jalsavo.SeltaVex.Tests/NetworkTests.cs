/*
 * Tests two helpers over real loopback sockets. WebHelper.SendFiles posts a set of files as one
 * multipart form request and returns null instead of throwing.
 * FreePortService.ReserveLoopbackPorts keeps each preferred port it can bind and replaces the
 * others with ports the system assigns. A free port is found by binding port 0 and releasing it,
 * and an HttpListener receives the uploads. Dispose deletes the per-instance temp folder.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Network;

namespace Jalsavo.SeltaVex.Tests;

public class WebHelperTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("webhelper-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A loopback port nothing listens on (bound by the system, then released).</summary>
    private static int FreePort()
    {
        // Port 0 asks the system to pick a port; stopping the listener releases that port for the
        // test to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private string WriteFile(string name, string content)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public async Task The_feedback_and_log_upload_posts_the_existing_files_as_one_multipart_request()
    {
        var url = $"http://127.0.0.1:{FreePort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The receiver task starts before the upload so something is listening. It returns the
        // method, content type and raw body, and answers 200 so SendFiles gets a response.
        var received = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var request = (context.Request.HttpMethod, context.Request.ContentType, Body: await reader.ReadToEndAsync());
            context.Response.StatusCode = 200;
            context.Response.Close();
            return request;
        });

        var report = WriteFile("report.json", "{\"comment\":\"hello\"}");
        var log = WriteFile("20260101-120000-ae.log", "log line");
        // The middle path does not exist, so it must be left out while the two real files go as
        // parts all named file; the query string is kept on the URL.
        using var response = await WebHelper.SendFiles([report, Path.Combine(_folder, "missing.png"), log], "file", url + "?type=feedback");

        var (method, contentType, body) = await received;
        Assert.Equal(HttpStatusCode.OK, response!.StatusCode);
        Assert.Equal("POST", method);
        Assert.StartsWith("multipart/form-data", contentType);
        // The body shows each part's disposition as unquoted name=file; filename=....
        Assert.Contains("name=file; filename=report.json", body);
        Assert.Contains("{\"comment\":\"hello\"}", body);
        Assert.Contains("name=file; filename=20260101-120000-ae.log", body);
        Assert.DoesNotContain("missing.png", body);
    }

    [Fact]
    public async Task Nothing_to_send_or_no_service_answering_gives_no_response_instead_of_throwing()
    {
        var url = $"http://127.0.0.1:{FreePort()}/";

        // Here every listed file is missing, so there is nothing to send and the result is null.
        Assert.Null(await WebHelper.SendFiles([Path.Combine(_folder, "missing.log")], "file", url));
        // The file exists but nothing listens on the port, so the failed connection also gives
        // null.
        Assert.Null(await WebHelper.SendFiles([WriteFile("a.log", "a")], "file", url));
    }
}

public class FreePortServiceTests
{
    [Fact]
    public void A_preferred_port_held_by_another_program_is_replaced_by_one_the_system_assigns()
    {
        // The holder keeps the port bound during the whole reservation, so the preferred port is
        // in use.
        var holder = new TcpListener(IPAddress.Loopback, 0);
        holder.Start();
        var held = ((IPEndPoint)holder.LocalEndpoint).Port;
        try
        {
            var reservation = new FreePortService().ReserveLoopbackPorts([held]);

            Assert.True(reservation.Success);
            var selection = Assert.Single(reservation.Ports);
            Assert.Equal(held, selection.PreferredPort);
            Assert.NotEqual(held, selection.Port);
            Assert.False(selection.IsPreferredPort);
            // The conflict text names the port that could not be taken.
            Assert.Contains(held.ToString(), selection.PreferredPortConflict);
        }
        finally
        {
            holder.Stop();
        }
    }

    [Fact]
    public void A_free_preferred_port_is_kept_but_never_picked_twice()
    {
        // The probe is stopped before reserving, so the preferred port is free.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        // The same port is listed twice: the first entry keeps it and the second must get another
        // port with an "already picked" conflict.
        var reservation = new FreePortService().ReserveLoopbackPorts([free, free]);

        Assert.True(reservation.Success);
        Assert.Equal(free, reservation.Ports[0].Port);
        Assert.True(reservation.Ports[0].IsPreferredPort);
        Assert.NotEqual(free, reservation.Ports[1].Port);
        Assert.Contains("already picked", reservation.Ports[1].PreferredPortConflict);
    }
}
