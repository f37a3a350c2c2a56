/*
 * Shared EF Core base for device contexts, declaring the project and measurement sets that every
 * device schema exposes.
 */
using Microsoft.EntityFrameworkCore;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema;

public abstract class GenericDbContext<TDbContext> : DbContext, IDeviceDatabaseContext<TDbContext>, IContextFactory<TDbContext>
    where TDbContext : DbContext
{
    protected GenericDbContext() { }

    protected GenericDbContext(DbContextOptions options) : base(options)
    {
    }

    public DbSet<EntityProject>? Projects { get; set; }

    public DbSet<EntityMeasurement>? Measurement { get; set; }

    /// <summary>
    /// Lets generic code that holds only a parameterless instance build a configured context of the
    /// concrete type.
    /// </summary>
    public abstract TDbContext CreateDbContext(DbContextOptions options);
}
