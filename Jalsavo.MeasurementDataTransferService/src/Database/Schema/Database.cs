/*
 * Defines Entity Framework context contracts: one builds a context from supplied options, and the
 * other also exposes the project and measurement tables of a device database.
 */
using Microsoft.EntityFrameworkCore;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema;

public interface IContextFactory<out TDbContext> where TDbContext : DbContext
{
    TDbContext CreateDbContext(DbContextOptions options);
}

public interface IDeviceDatabaseContext<out TDbContext> : IContextFactory<TDbContext> where TDbContext : DbContext
{
    DbSet<EntityProject> Projects { get; set; }
    DbSet<EntityMeasurement> Measurement { get; set; }
}
