/*
 * Runs DatabaseDataTransferService against the TamsDevice class fixture. xUnit creates that
 * fixture once and shares it with every test here, so all of them reach the same loopback web
 * server and its seeded pages. The tests read measurements through the index page and download one
 * measurement's batch folder. They also check which exception each failure raises: an unknown id,
 * a measurement without a file path, an index with no known database, and a database link the
 * server answers with 404.
 */
using Jalsavo.MeasurementDataTransferService.PublicApi;
using Jalsavo.MeasurementDataTransferService.PublicApi.Exceptions;

namespace Jalsavo.MeasurementDataTransferService.Tests;

public class DatabaseDataTransferServiceTests(TamsDevice device) : IClassFixture<TamsDevice>
{
    private readonly DatabaseDataTransferService _service = new();

    [Fact]
    public async Task GetMeasurements_reads_the_tams_database_the_index_links_with_each_result()
    {
        // The rows are ordered by identifier, so the positional asserts below do not depend on the
        // order the service returns them in.
        var measurements = (await _service.GetMeasurements(device.Host)).OrderBy(m => m.Identifier).ToList();

        Assert.Equal([1, 2], measurements.Select(m => m.Identifier));
        // Each contrast comes from the result row the fixture links to its measurement by
        // MeasurementId. The null-conditional turns a measurement without a result into null
        // instead of an exception.
        Assert.Equal([1.5, 2.5], measurements.Select(m => m.CcTamsStdResult?.Contrast));
        // The fixture stores RawFilepath as /data/MEASUREMENT_RESULTS/batch1/, so this expectation
        // pins Filepath to the part of that path after the results folder.
        Assert.Equal("/batch1/", measurements[0].Filepath);
    }

    [Fact]
    public async Task DownloadMeasurement_writes_every_file_the_batch_page_links()
    {
        // A Guid-named folder under temp keeps runs apart, and the finally block removes it even
        // when an assert fails.
        var target = Path.Combine(Path.GetTempPath(), "mdts-" + Guid.NewGuid());
        try
        {
            Assert.True(await _service.DownloadMeasurement(device.Host, 1, target));

            // The batch page links ../, ./scan.csv, /batch1/height%20map.png and notes.txt. So the
            // parent link must be skipped, relative and rooted links must both resolve, and %20
            // must become a space in the saved name. Order() is used because Directory.GetFiles
            // gives no fixed order.
            Assert.Equal(["height map.png", "notes.txt", "scan.csv"], Directory.GetFiles(target).Select(Path.GetFileName).Order());
            Assert.Equal("x;y\n1;2\n", File.ReadAllText(Path.Combine(target, "scan.csv")));
        }
        finally
        {
            if (Directory.Exists(target)) Directory.Delete(target, true);
        }
    }

    /// <summary>
    /// Id 99 is not in the database at all, while id 2 exists but was seeded without a RawFilepath.
    /// </summary>
    [Theory]
    [InlineData(99)] // no such measurement
    [InlineData(2)]  // no path to its batch files
    public async Task DownloadMeasurement_throws_for_an_unknown_measurement_or_one_without_a_file_path(int measurementIdentifier)
    {
        await Assert.ThrowsAsync<DataTransferException>(() => _service.DownloadMeasurement(device.Host, measurementIdentifier, Path.GetTempPath()));
    }

    [Fact]
    public async Task GetDatabase_refuses_an_index_that_links_no_known_database()
    {
        // The other/ index links only a text file, so no database type matches; ParamName ties the
        // error to the deviceType argument.
        var error = await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _service.GetDatabase(device.Host + "other/"));

        Assert.Equal("deviceType", error.ParamName);
    }

    [Fact]
    public async Task GetDatabase_reports_a_database_the_device_does_not_send_as_a_transfer_error()
    {
        // The broken/ index links master.db.sqlite3 relatively, which resolves to
        // broken/master.db.sqlite3, a page the fixture answers with 404.
        await Assert.ThrowsAsync<DataTransferException>(() => _service.GetDatabase(device.Host + "broken/"));
    }
}
