/*
 * Declares an internal contract that reads a database file into a DeviceDatabase for a given
 * device type.
 */
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using Jalsavo.MeasurementDataTransferService.PublicApi.Entities;

namespace Jalsavo.MeasurementDataTransferService.Database;

internal interface IDatabaseReaderService
{
    Task<DeviceDatabase> ReadDatabase(string filename, DeviceType deviceType);
}
