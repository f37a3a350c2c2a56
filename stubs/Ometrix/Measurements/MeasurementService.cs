// Stand-in for the maker's Ometrix measurement database behind Ometrix.Services.IMeasurementService: without the
// Ometrix cloud, bundles are kept in memory for the run, holding which measurements they contain.
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Ometrix.Services;

/// <summary>An in-memory <see cref="IMeasurementService"/>: bundle ids and the source identifiers in each bundle.</summary>
public class MeasurementService : IMeasurementService
{
    #region Fields

    private readonly Lock _gate = new();
    private readonly Dictionary<(string ManagedBy, string Name), string> _bundleIds = [];
    private readonly Dictionary<string, HashSet<string>> _bundles = [];

    #endregion Fields

    #region Methods

    /// <inheritdoc />
    public Task<string?> GetOrCreateManagedBundle(string managedBy, string bundleName)
    {
        using (_gate.EnterScope())
        {
            if (!_bundleIds.TryGetValue((managedBy, bundleName), out var bundleId))
            {
                bundleId = Guid.NewGuid().ToString("N");
                _bundleIds[(managedBy, bundleName)] = bundleId;
                _bundles[bundleId] = new HashSet<string>(StringComparer.Ordinal);
            }

            return Task.FromResult<string?>(bundleId);
        }
    }

    /// <inheritdoc />
    public async Task SyncMeasurementTuples(string bundleId, IAsyncEnumerable<MeasurementComponentMetaTuple> tuples,
        CancellationToken cancellationToken = default)
    {
        await foreach (var tuple in tuples.WithCancellation(cancellationToken))
        {
            var sourceIdentifier = tuple.Meta?.SourceIdentifier ?? tuple.Component?.SourceIdentifier;
            if (sourceIdentifier is null)
            {
                continue;
            }

            using (_gate.EnterScope())
            {
                Bundle(bundleId).Add(sourceIdentifier);
            }
        }
    }

    /// <inheritdoc />
    public Task<IReadOnlyCollection<string>> GetMeasurementSourceIdentifiers(string bundleId)
    {
        using (_gate.EnterScope())
        {
            return Task.FromResult<IReadOnlyCollection<string>>(Bundle(bundleId).ToList());
        }
    }

    /// <inheritdoc />
    public Task DeleteMeasurementsNotIn(string bundleId, IReadOnlySet<string> sourceIdentifiers)
    {
        using (_gate.EnterScope())
        {
            Bundle(bundleId).RemoveWhere(id => !sourceIdentifiers.Contains(id));
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task DeleteMeasurementsBySourceIdentifiers(string bundleId, IReadOnlyCollection<string> sourceIdentifiers)
    {
        using (_gate.EnterScope())
        {
            Bundle(bundleId).ExceptWith(sourceIdentifiers);
        }

        return Task.CompletedTask;
    }

    /// <summary>The bundle's source identifiers; call while holding the gate.</summary>
    /// <exception cref="KeyNotFoundException">No bundle has this id.</exception>
    private HashSet<string> Bundle(string bundleId) =>
        _bundles.TryGetValue(bundleId, out var bundle)
            ? bundle
            : throw new KeyNotFoundException($"There is no Ometrix bundle {bundleId}.");

    #endregion Methods
}
