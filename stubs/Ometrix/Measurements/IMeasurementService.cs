// Stand-in for Ometrix.Services.IMeasurementService of the maker's Ometrix libraries: the Ometrix measurement
// database the app mirrors its result views into, as bundles of measurements.
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Ometrix.Services;

/// <summary>Bundles of measurements, each measurement known by its source identifier.</summary>
public interface IMeasurementService
{
    /// <summary>The id of the bundle <paramref name="bundleName"/> managed by <paramref name="managedBy"/>, created if missing.</summary>
    Task<string?> GetOrCreateManagedBundle(string managedBy, string bundleName);

    /// <summary>Adds or replaces the measurements of the stream in the bundle.</summary>
    Task SyncMeasurementTuples(string bundleId, IAsyncEnumerable<MeasurementComponentMetaTuple> tuples,
        CancellationToken cancellationToken = default);

    /// <summary>The source identifiers of the bundle's measurements.</summary>
    Task<IReadOnlyCollection<string>> GetMeasurementSourceIdentifiers(string bundleId);

    /// <summary>Removes the bundle's measurements whose source identifier is not in <paramref name="sourceIdentifiers"/>.</summary>
    Task DeleteMeasurementsNotIn(string bundleId, IReadOnlySet<string> sourceIdentifiers);

    /// <summary>Removes the bundle's measurements with these source identifiers.</summary>
    Task DeleteMeasurementsBySourceIdentifiers(string bundleId, IReadOnlyCollection<string> sourceIdentifiers);
}
