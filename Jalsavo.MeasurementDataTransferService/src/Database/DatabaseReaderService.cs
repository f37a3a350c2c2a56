/*
 * Loads a downloaded SQLite device database into memory. ReadDatabase picks the EF Core context
 * type for the device type, and ReadSpecificDatabase opens that context on the file, reads every
 * project and every measurement with three of its result records loaded eagerly, and returns them
 * in a DeviceDatabase. The context is disposed before the result is returned, so callers get fully
 * materialized lists that no longer depend on the file.
 */
using Microsoft.EntityFrameworkCore;
using Jalsavo.MeasurementDataTransferService.Database.Schema;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Optimap;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Tams;
using Jalsavo.MeasurementDataTransferService.PublicApi.Entities;
using Jalsavo.MeasurementDataTransferService.PublicApi.Exceptions;

namespace Jalsavo.MeasurementDataTransferService.Database;

public class DatabaseReaderService : IDatabaseReaderService
{
    public DatabaseReaderService()
    {
        // Initializes the SQLitePCL native provider, which has to happen before EF Core opens any
        // SQLite connection.
        SQLitePCL.Batteries.Init();
    }

    public async Task<DeviceDatabase> ReadDatabase(string filename, DeviceType deviceType)
    {
        DeviceDatabase deviceDatabase;

        switch (deviceType)
        {
            case DeviceType.Tams:
                deviceDatabase = await ReadTamsDatabase(deviceType, filename);
                break;
            case DeviceType.Optimap:
                deviceDatabase = await ReadOptimapDatabase(deviceType, filename);
                break;
            // Any value other than Tams and Optimap ends here with a DataTransferException rather
            // than falling back to some default context.
            default:
                throw new DataTransferException($"Device type {deviceType} is unknown to {nameof(DatabaseReaderService)}.");
        }

        return deviceDatabase;
    }

    private Task<DeviceDatabase> ReadTamsDatabase(DeviceType deviceType, string filename)
    {
        return ReadSpecificDatabase<TamsDbContext>(deviceType, filename);
    }

    private Task<DeviceDatabase> ReadOptimapDatabase(DeviceType deviceType, string filename)
    {
        return ReadSpecificDatabase<OptimapDbContext>(deviceType, filename);
    }

    private async Task<DeviceDatabase> ReadSpecificDatabase<TDbContext>(DeviceType deviceType, string filename)
        where TDbContext : DbContext, IDeviceDatabaseContext<TDbContext>, new()
    {
        var deviceDatabaseContextBuilder = new DbContextOptionsBuilder<TDbContext>();
        deviceDatabaseContextBuilder.UseSqlite($"Data Source={filename}");

        var deviceDatabase = new DeviceDatabase(deviceType);

        // This instance comes from the parameterless constructor and serves only as a factory:
        // CreateDbContext returns a second context bound to the SQLite options, and that second
        // context is the one queried and disposed.
        var connectionFactory = new TDbContext();
        using var deviceDatabaseContext = connectionFactory.CreateDbContext(deviceDatabaseContextBuilder.Options);

        // A set that is null on the context yields an empty list instead of null.
        deviceDatabase.Projects = deviceDatabaseContext.Projects != null
                                      ? await deviceDatabaseContext.Projects.ToListAsync()
                                      : new List<EntityProject>();
        deviceDatabase.Measurements = deviceDatabaseContext.Measurement != null
                                          ? await deviceDatabaseContext.Measurement
                                              .Include(e => e.CcWsBandsResult)
                                              .Include(e => e.CcTamsStdResult)
                                              .Include(e => e.EcRmWsBandsResult)
                                              .ToListAsync()
                                          : new List<EntityMeasurement>();

        return deviceDatabase;
    }
}
