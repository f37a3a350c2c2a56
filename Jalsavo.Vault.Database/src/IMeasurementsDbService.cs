/*
 * Contract for the measurement store. It covers the connection lifecycle, vaults owned by an owner
 * id, and measurements inside a vault together with their separate meta records. Measurements can
 * be looked up by measurement id or source identifier, searched by time range or by expression
 * with skip/limit paging, counted, updated and deleted. Custom value serialization can also be
 * registered. Every measurement method takes the vault id as its first argument.
 */
using System.Linq.Expressions;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Entities = Jalsavo.DataVault.Entities;

namespace Jalsavo.Vault.Database;

/// <summary>
/// A service class that retrieves, processes and stores measurements.
/// </summary>
public interface IMeasurementsDbService
{
    /// <summary>
    /// Connect takes no arguments, unlike the file storage service's Connect, which receives its
    /// configuration.
    /// </summary>
    Task Connect();
    Task Disconnect();
    bool IsConnected { get; }
    
    Task<Entities.Business.Vaults.Vault> CreateVault(Entities.Business.Vaults.Vault vault);
    /// <summary>
    /// Vault lookups are scoped to an owner id; only GetVaults returns a list, and the others
    /// return a single Vault.
    /// </summary>
    Task<Entities.Business.Vaults.Vault> GetVault(string ownerId, string vaultId);
    Task<List<Entities.Business.Vaults.Vault>> GetVaults(string ownerId);
    Task<Entities.Business.Vaults.Vault> SearchVaultByName(string ownerId, string vaultName);

    /// <summary>
    /// The meta argument is optional and defaults to null; the result comes back as a
    /// MeasurementComponentMetaTuple.
    /// </summary>
    Task<MeasurementComponentMetaTuple> AddMeasurement(string vaultId, Entities.Business.Measurements.MeasurementComponent measurementComponent, Entities.Business.Meta.MeasurementMeta? measurementMeta = null);
    /// <summary>
    /// Single lookups return nullable results, so a missing id can come back as null rather than as
    /// an exception.
    /// </summary>
    Task<Entities.Business.Meta.MeasurementMeta?> GetMeasurementMeta(string vaultId, string measurementId);
    Task<Entities.Business.Meta.MeasurementMeta?> GetMeasurementMetaBySourceIdentifier(string vaultId, string sourceIdentifier);
    /// <summary>
    /// Component lookups take a loadFiles flag, while meta lookups have none.
    /// </summary>
    Task<Entities.Business.Measurements.MeasurementComponent?> GetMeasurement(string vaultId, string measurementId, bool loadFiles);
    Task<Entities.Business.Measurements.MeasurementComponent?> GetMeasurementBySourceIdentifier(string vaultId, string sourceIdentifier, bool loadFiles);
    /// <summary>
    /// Returns the component and the meta as a tuple in which either part may be null on its own.
    /// </summary>
    Task<(Entities.Business.Measurements.MeasurementComponent?, Entities.Business.Meta.MeasurementMeta?)> GetMeasurementAndMeta(string vaultId, string measurementId, bool loadFiles);
    Task<(Entities.Business.Measurements.MeasurementComponent?, Entities.Business.Meta.MeasurementMeta?)> GetMeasurementAndMetaBySourceIdentifier(string vaultId, string sourceIdentifier, bool loadFiles);

    /// <summary>
    /// The time-range search puts loadFiles before skip and limit, while the expression overload
    /// takes it last, so positional calls must follow each overload's order.
    /// </summary>
    Task<IEnumerable<Entities.Business.Measurements.MeasurementComponent>> SearchMeasurements(string vaultId, DateTimeOffset startTime, DateTimeOffset endTime, bool loadFiles, int skip, int limit);
    /// <summary>
    /// predicate filters, orderPredicate picks the sort key and ascending sets its direction, with
    /// skip and limit for paging.
    /// </summary>
    Task<IEnumerable<Entities.Business.Measurements.MeasurementComponent>> SearchMeasurements(string vaultId, Expression<Func<Entities.Business.Measurements.MeasurementComponent, bool>> predicate,
        Expression<Func<Entities.Business.Measurements.MeasurementComponent,
            object>> orderPredicate, bool ascending, int skip,
        int limit, bool loadFiles);
    /// <summary>
    /// Meta searches mirror the component searches but return meta records and take no loadFiles
    /// flag.
    /// </summary>
    Task<IEnumerable<Entities.Business.Meta.MeasurementMeta>> SearchMeasurementsMeta(string vaultId, DateTimeOffset startTime, DateTimeOffset endTime, int skip, int limit);
    Task<IEnumerable<Entities.Business.Meta.MeasurementMeta>> SearchMeasurementsMeta(string vaultId, Expression<Func<Entities.Business.Meta.MeasurementMeta, bool>> predicate,
        Expression<Func<Entities.Business.Meta.MeasurementMeta, object>> orderPredicate, bool ascending, int skip,
        int limit);

    Task DeleteMeasurement(string vaultId, string measurementIdentifier);
    /// <summary>
    /// Bulk deletion filters on meta records, not on components.
    /// </summary>
    Task DeleteMeasurements(string vaultId, Expression<Func<Entities.Business.Meta.MeasurementMeta, bool>> predicate);
    Task DeleteAllMeasurements(string vaultId);
    Task DeleteAllMeasurementsInModule(string vaultId, string moduleId);

    /// <summary>
    /// Custom serialization is registered by the generic type argument here and by a type-name
    /// string in the overload below; both pair a to-string function with a from-string function.
    /// </summary>
    void AddCustomSerialization<TValue>(Func<object?, string?> serializeFunction,
        Func<string?, object?> deserializeFunction);
    void AddCustomSerializationByTypeName(string typeName, Func<object?, string?> serializeFunction,
        Func<string?, object?> deserializeFunction);

    /// <summary>
    /// Updates receive the complete updated object and return the resulting meta or component.
    /// </summary>
    Task<Entities.Business.Meta.MeasurementMeta> UpdateMeasurementMeta(string vaultId, Entities.Business.Meta.MeasurementMeta updatedMeta);
    Task<Entities.Business.Measurements.MeasurementComponent> UpdateMeasurement(string vaultId, Entities.Business.Measurements.MeasurementComponent updatedMeasurementComponent);

    /// <summary>
    /// Counts all measurements based on a filter
    /// </summary>
    /// <param name="vaultId">The id of the vault</param>
    /// <param name="predicate">A filter that is evaluated when counting the measurements</param>
    /// <returns>The amount of measurement meta objects that correspond to the predicate</returns>
    Task<int> GetMeasurementsMetaCount(string vaultId,
        Expression<Func<Entities.Business.Meta.MeasurementMeta, bool>> predicate);
    
    /// <summary>
    /// Counts all measurements based on a filter
    /// </summary>
    /// <param name="vaultId">The id of the vault</param>
    /// <param name="predicate">A filter that is evaluated when counting the measurements</param>
    /// <returns>The amount of measurements that correspond to the predicate</returns>
    Task<int> GetMeasurementsCount(string vaultId,
        Expression<Func<Entities.Business.Measurements.MeasurementComponent, bool>> predicate);
}
