/*
 * Sets up the Entity Framework Core model for Optimap data on top of a shared generic context. One
 * override builds new contexts of this type from options. The other shapes the model in two steps.
 * First, it links a measurement one-to-one with four kinds of result. Second, it removes computed
 * or runtime-only properties from the measurement and eight result types, so they are never mapped
 * to columns.
 */
using Microsoft.EntityFrameworkCore;
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Optimap {
    /// <summary>
    /// Database context for Optimap measurement data.
    /// </summary>
    public class OptimapDbContext : GenericDbContext<OptimapDbContext> {

        /// <summary>
        /// Default constructor
        /// </summary>
        public OptimapDbContext() {
        }

        /// <summary>
        /// Constructs the context with the given options.
        /// </summary>
        public OptimapDbContext(DbContextOptions options) : base(options) {
        }

        /// <summary>
        /// Overrides the base class factory; each call returns a fresh context that uses the given
        /// options.
        /// </summary>
        public override OptimapDbContext CreateDbContext(DbContextOptions options) {
            return new OptimapDbContext(options);
        }

        /// <summary>
        /// Initializes the shape of the model.
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder) {
            // Details is calculated (generated) in code when required and not stored in the Database.
            modelBuilder.Entity<EntityMeasurement>(entity => {
                // WithOne() is given no navigation back to the measurement, so the link is
                // one-way. The foreign key is the result's MeasurementId, so each result row
                // refers to exactly one measurement.
                entity.HasOne(e => e.CcTextureTResult)
                    .WithOne()
                    .HasForeignKey<EntityCcTextureTResult>(e => e.MeasurementId);
                entity.HasOne(e => e.CcWsBandsResult)
                    .WithOne()
                    .HasForeignKey<EntityCcWsBandsResult>(e => e.MeasurementId);
                entity.HasOne(e => e.CcTamsStdResult)
                    .WithOne()
                    .HasForeignKey<EntityCcTamsStdResult>(e => e.MeasurementId);
                entity.HasOne(e => e.EcRmWsBandsResult)
                    .WithOne()
                    .HasForeignKey<EntityEcRmWsBandsResult>(e => e.MeasurementId);

                entity.Ignore(b => b.Details);
            });

            // Ignoring Timestamp, Details and Iteration keeps EF Core from mapping them to
            // columns, so changes to them are never saved and they come back at their defaults
            // after a load.
            modelBuilder.Entity<EntityCcJalberexResult>()
                .Ignore(b => b.Timestamp)
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration);
            modelBuilder.Entity<EntityCcTamsStdResult>()
                .Ignore(b => b.Timestamp)
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration);
            // This lambda form applies the same three ignores as the chained calls around it; the
            // two styles behave the same.
            modelBuilder.Entity<EntityCcWsBandsResult>(entity => {
                entity.Ignore(b => b.Timestamp);
                entity.Ignore(b => b.Details);
                entity.Ignore(b => b.Iteration);
            });
            // The order of the Ignore calls has no effect on the model that results.
            modelBuilder.Entity<EntityEcRmGmStdResult>()
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration)
                .Ignore(b => b.Timestamp);
            modelBuilder.Entity<EntityEcORoughResult>()
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration)
                .Ignore(b => b.Timestamp);
            modelBuilder.Entity<EntityEcRmTamsStdResult>()
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration)
                .Ignore(b => b.Timestamp);
            modelBuilder.Entity<EntityEcRmVwStdResult>()
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration)
                .Ignore(b => b.Timestamp);
            modelBuilder.Entity<EntityEcRmWsBandsResult>()
                .Ignore(b => b.Timestamp)
                .Ignore(b => b.Details)
                .Ignore(b => b.Iteration);
        }
    }
}
