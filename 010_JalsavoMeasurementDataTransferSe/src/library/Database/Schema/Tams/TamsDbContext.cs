using Microsoft.EntityFrameworkCore;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Tams;

public class TamsDbContext : GenericDbContext<TamsDbContext>
{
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
    }
}
