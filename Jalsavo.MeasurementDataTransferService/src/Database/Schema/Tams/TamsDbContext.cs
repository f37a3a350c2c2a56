/*
 * Entity Framework Core model of the Tams device database, adding four one-to-one result relations
 * to the inherited project and measurement sets.
 */
using Microsoft.EntityFrameworkCore;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Tams;

public class TamsDbContext : GenericDbContext<TamsDbContext>
{
    /// <summary>
    /// ReadSpecificDatabase creates instances through this constructor only to call
    /// CreateDbContext.
    /// </summary>
    public TamsDbContext()
    {
    }

    public TamsDbContext(DbContextOptions options) : base(options)
    {
    }

    public override TamsDbContext CreateDbContext(DbContextOptions options)
        => new TamsDbContext(options);

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Each result row names its measurement by MEAS_ID, as in OptimapDbContext.
        modelBuilder.Entity<EntityMeasurement>(entity =>
        {
            // No result has a navigation back to its measurement; WithOne() with no argument keeps
            // each link one-directional.
            entity.HasOne(e => e.CcTextureTResult).WithOne().HasForeignKey<EntityCcTextureTResult>(e => e.MeasurementId);
            entity.HasOne(e => e.CcWsBandsResult).WithOne().HasForeignKey<EntityCcWsBandsResult>(e => e.MeasurementId);
            entity.HasOne(e => e.CcTamsStdResult).WithOne().HasForeignKey<EntityCcTamsStdResult>(e => e.MeasurementId);
            entity.HasOne(e => e.EcRmWsBandsResult).WithOne().HasForeignKey<EntityEcRmWsBandsResult>(e => e.MeasurementId);
        });
    }
}
