/*
 * Reaches device measurement data in two ways through shared static services. GetDatabase reads a
 * master.db file from a local directory. GatherData queries a transfer service at a fixed local
 * host, prints the entity count of each collection in the returned database, and then downloads
 * the first listed measurement into a temp import folder under the application base directory.
 */
using Jalsavo.MeasurementDataTransferService;
using Jalsavo.MeasurementDataTransferService.Database;
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using Jalsavo.MeasurementDataTransferService.PublicApi;
using Jalsavo.MeasurementDataTransferService.PublicApi.Entities;
using System.IO;
using System.Reflection;

namespace AppearanceElementsApp.Device_sdk.Ometrix;

public static class OptimapData
{
    private static readonly DatabaseReaderService _databaseReaderService = new();

    private static readonly IDatabaseDataTransferService _transferService = new DatabaseDataTransferService();

    private const string _optimapHost = "http://localhost:8080/";

    #region local processing

    /// <summary>
    /// Returns null, not an exception, when the directory has no master.db file.
    /// </summary>
    public static async Task<DeviceDatabase> GetDatabase(string directory)
    {
        bool _ = new FileInfo(directory + "\\master.db").Exists;
        if(!_)
            return null;

        DeviceDatabase device = await _databaseReaderService.ReadDatabase(directory + "\\master.db", DeviceType.Optimap);

        return device;
    }

    #endregion

    #region remote processing

    /// <summary>
    /// Because this is declared async void, callers cannot await it or observe its failures. Every
    /// exception is caught here, and only its message is printed to the console. It returns quietly
    /// when no measurement is listed.
    /// </summary>
    public static async void GatherData()
    {
        try
        {
            // boilerplate
            var device = await _transferService.GetDatabase(_optimapHost);

            Console.WriteLine($"# {device.DeviceType}");

            // for each entity collection inside the device show the number of available entities
            foreach (var collection in device.GetType().GetProperties())
            {
                // Only properties whose values are sequences of reference types match
                // IEnumerable<object>; all other properties are skipped.
                if (collection.GetValue(device) is IEnumerable<object> entities)
                {
                    Console.WriteLine($"  - {collection.Name}: {entities.Count()}");
                }
            }


            // saving a device
            string targetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp_OptimapImport");


            // boilerplate
            var measurements = await _transferService.GetMeasurements(_optimapHost);
            EntityMeasurement _1stMeasurement = measurements.FirstOrDefault();
            if (_1stMeasurement == null)
                return;

            // download a measurement
            await _transferService.DownloadMeasurement(_optimapHost, _1stMeasurement.Identifier, targetPath);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"# {ex.Message}");
        }
    }

    #endregion
}
