/*
 * Public entry point, keyed by host, that fetches a device database, lists its measurements, or
 * downloads one measurement to a target path, returning success.
 */
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

namespace Jalsavo.MeasurementDataTransferService.PublicApi;

public interface IDatabaseDataTransferService
{
    Task<DeviceDatabase> GetDatabase(string host);
    
    Task<IEnumerable<EntityMeasurement>> GetMeasurements(string host);

    Task<bool> DownloadMeasurement(string host, int measurementIdentifier, string targetPath);
}
