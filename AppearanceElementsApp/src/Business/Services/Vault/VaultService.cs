/*
 * Runs as a hosted service that opens a per-user LiteDB measurement database, backed by a disk
 * file store, and routes measurement create, read, update and delete calls to it. Initialization
 * is lazy and guarded by a semaphore, so most public methods work even if StartAsync failed or has
 * not run yet; each retries setup through RequireInitializedVault. On first setup it finds or
 * creates two default vaults, one owned by "local" and one by "internal". Beside the database it
 * keeps three in-memory structures: vault lists per owner, file-less measurement components per
 * identifier, and DbLink records saying which default vault holds a source identifier. Writes and
 * deletes update or evict these structures and then raise change events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Converters.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using Database.Files.Disk;
using Database.Lite;
using Database.Lite.Services;
using LiteDB.Async;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Jalsavo.DataVault.Entities.Business.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Tams.Models;
using Jalsavo.Vault.Database;
using Jalsavo.Vault.Database.Configurations;

namespace AppearanceElementsApp.Business.Services.Vault;

public class VaultService : IVaultService, IHostedService
{
    /// <summary>
    /// Becomes part of the folder name, giving "Vault-2", so a different value opens a separate,
    /// empty store directory.
    /// </summary>
    private const int _vaultVersion = 2;

    /// <summary>
    /// Links of source identifiers to the default vaults that hold them; every access locks on the
    /// list itself.
    /// </summary>
    private readonly List<DbLink> _databaseLinks = [];
    /// <summary>
    /// Vault lists keyed by owner id, filled only by LoadVaults; nothing in this class removes
    /// entries, and a reload overwrites them.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<Jalsavo.DataVault.Entities.Business.Vaults.Vault>> _vaultCache = new();
    /// <summary>
    /// Written only while _initializeLock is held, but read without it as a fast path in
    /// RequireInitializedVault and Shutdown.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Capacity of one, so only one Initialize body runs at a time; later callers wait and then see
    /// _initialized already set.
    /// </summary>
    private readonly SemaphoreSlim _initializeLock = new(1, 1);

    private Jalsavo.DataVault.Entities.Business.Vaults.Vault _internalVault;
    private Jalsavo.DataVault.Entities.Business.Vaults.Vault _localVault;
    private IMeasurementsDbService _localDatabase;

    /// <summary>
    /// Components stored without their files, keyed only by measurement identifier; filled on add
    /// and on file-less loads, and evicted by updates and deletes.
    /// </summary>
    private readonly ConcurrentDictionary<string, MeasurementComponent> _componentMetricsOnlyCache = new();

    public VaultService()
    {
    }

    public event EventHandler<string>? MeasurementAdded;
    public event EventHandler<VaultMeasurementsChangedEventArgs>? MeasurementsChanged;

    /// <summary>
    /// Failures are logged and swallowed so host startup continues; _initialized stays false, so
    /// the next vault call retries Initialize.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Initialize();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Error starting vault service.");
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await Shutdown();
    }

    [Log]
    private async Task Initialize()
    {
        // A second concurrent caller blocks here until the first finishes, then takes the
        // early-return branch below.
        await _initializeLock.WaitAsync();

        if (_initialized)
        {
            // Released by hand because this return happens before the try/finally that normally
            // releases the lock.
            _initializeLock.Release();
            return;
        }

        try
        {
            string localAppData = AppService.LocalAppData;
            // For example, a LocalAppData of C:\Users\x\AppData\Local gives
            // C:\Users\x\AppData\Local\Vault-2.
            string? vaultPath = Path.GetFullPath(Path.Combine(localAppData, $"Vault-{_vaultVersion}"));

            if (!Directory.Exists(vaultPath))
                Directory.CreateDirectory(vaultPath);

            // Measurement files are kept in a "Files" subfolder next to the database file.
            DiskStorageConfiguration fileSystemStorageService = DiskStorageConfiguration.Configure(Path.Combine(vaultPath, "Files"));

            DiskStorageService diskStorageService = new();
            await diskStorageService.Connect(fileSystemStorageService);

            LiteDatabaseAsync? litedb = LiteDbContext.Configure(Path.Combine(vaultPath, "local-measurements.db"));

            _localDatabase = new MeasurementsLiteDbService(litedb, diskStorageService);
            // The database must be connected before the vault searches below and before
            // serializers are registered on it.
            await _localDatabase.Connect();

            // Create these database entries if they do not exist
            _localVault = await _localDatabase.SearchVaultByName("local", "default") ?? await _localDatabase.CreateVault(new Jalsavo.DataVault.Entities.Business.Vaults.Vault
            {
                Owner = "local",
                Name = "default"
            });

            // Same find-or-create step as for the local vault, so both default vaults exist once
            // setup has succeeded.
            _internalVault = await _localDatabase.SearchVaultByName("internal", "default") ?? await _localDatabase.CreateVault(new Jalsavo.DataVault.Entities.Business.Vaults.Vault
            {
                Owner = "internal",
                Name = "default"
            });

            // Registered before _initialized is set, so no call can read or write through this
            // service before these converters exist.
            SetCustomSerializers();

            // Shutdown is thus reachable both from this application event and from StopAsync.
            AppService.Instance.StartingShutdown += Shutdown;

            // Set last, so a failure in any step above leaves the service uninitialized and
            // retryable.
            _initialized = true;
        }
        catch (Exception ex)
        {
            // Rethrown after logging so the awaiting caller sees the failure; StartAsync logs it a
            // second time.
            _initialized = false;
            RLog.Error(ex, "Unable to initialize database.");
            throw;
        }
        finally
        {
            _initializeLock.Release();
        }
    }

    /// <summary>
    /// Unlocked fast path; when not yet initialized, Initialize takes the lock and checks the flag
    /// again.
    /// </summary>
    private async Task RequireInitializedVault()
    {
        if (_initialized)
            return;

        await Initialize();
    }

    /// <summary>
    /// If we need to set custom serializers globally, we can do it here.
    /// </summary>
    private void SetCustomSerializers()
    {
        // Null members are omitted and enums are written as camelCase strings, so a member named
        // SomeValue is stored as "someValue"; only the metric-ID and scratch-sensitivity
        // registrations below use these settings.
        JsonSerializerSettings serializerSettings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Include,
            Converters =
            {
                new StringEnumConverter
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            }
        };

        // Each registration supplies a to-string and a from-string function for the database; a
        // null stored string reads back as null instead of being passed to the deserializer.
        _localDatabase.AddCustomSerialization<Point>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<Point>(serialized));

        _localDatabase.AddCustomSerialization<List<Point>>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<List<Point>>(serialized));

        _localDatabase.AddCustomSerialization<Point[]>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<Point[]>(serialized));

        _localDatabase.AddCustomSerialization<DataPersistenceStatus>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<DataPersistenceStatus>(serialized));

        _localDatabase.AddCustomSerialization<GraphCoord>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<GraphCoord>(serialized));

        _localDatabase.AddCustomSerialization<_3DPlotData>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<_3DPlotData>(serialized));

        _localDatabase.AddCustomSerialization<BloomData>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<BloomData>(serialized));

        _localDatabase.AddCustomSerialization<List<AesthetixErrorDto>>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<List<AesthetixErrorDto>>(serialized));

        _localDatabase.AddCustomSerialization<List<TamsErrorDto>>(JsonConvert.SerializeObject, serialized => serialized == null ? null : JsonConvert.DeserializeObject<List<TamsErrorDto>>(serialized));

        // The same settings are used on write and on read, so camelCase enum names round-trip to
        // the enum values.
        _localDatabase.AddCustomSerialization<AesthetixMetricIds>(value => JsonConvert.SerializeObject(value, serializerSettings), serialized => serialized == null ? null : JsonConvert.DeserializeObject<AesthetixMetricIds>(serialized, serializerSettings));

        _localDatabase.AddCustomSerialization<ScratchSensitivityLevels>(value => JsonConvert.SerializeObject(value, serializerSettings), serialized => serialized == null ? null : JsonConvert.DeserializeObject<ScratchSensitivityLevels>(serialized, serializerSettings));

        // Registers by type-name string rather than a compile-time type, mapping values stored
        // under the nested Metric_ID name onto AesthetixMetricIds.
        _localDatabase.AddCustomSerializationByTypeName("AppearanceElementsApp.Models.Aesthetix.Aesthetix_Device+Metric_ID", value => JsonConvert.SerializeObject(value, serializerSettings), serialized => serialized == null ? null : JsonConvert.DeserializeObject<AesthetixMetricIds>(serialized, serializerSettings));

        _localDatabase.AddCustomSerialization<List<AesthetixMetricIds>>(value => JsonConvert.SerializeObject(value, serializerSettings), serialized => serialized == null ? null : JsonConvert.DeserializeObject<List<AesthetixMetricIds>>(serialized, serializerSettings));

        // List form of the name-based mapping above, for a list whose element type is the nested
        // Metric_ID name.
        _localDatabase.AddCustomSerializationByTypeName("System.Collections.Generic.List`1[[AppearanceElementsApp.Models.Aesthetix.Aesthetix_Device+Metric_ID]]", value => JsonConvert.SerializeObject(value, serializerSettings), serialized => serialized == null ? null : JsonConvert.DeserializeObject<List<AesthetixMetricIds>>(serialized, serializerSettings));
    }

    /// <summary>
    /// Does nothing if setup never succeeded; it disconnects but leaves _initialized true.
    /// </summary>
    private async Task Shutdown()
    {
        if (!_initialized)
            return;

        if (_localDatabase != null)
            await _localDatabase.Disconnect();
    }

    [Log]
    public async Task AddComponentMeasurement(string vaultId, MeasurementMeta meta, MeasurementComponent component)
    {
        await RequireInitializedVault();

        // Normalize ScratchSensitivity for persistence/search regardless of the in-memory format.
        AesthetixMeasurementComponentToResultConverter.NormalizeScratchSensitivity(component);

        if (meta.SourceIdentifier == null)
            throw new ArgumentNullException(nameof(meta.SourceIdentifier));

        await AddMeasurement(vaultId, meta, component);
    }

    /// <summary>
    /// Stores the component and meta, records a link when the target is a default vault, caches a
    /// file-less clone of the stored component, then raises both events.
    /// </summary>
    private async Task AddMeasurement(string vaultId, MeasurementMeta meta, MeasurementComponent component)
    {
        var measurementTuple = await _localDatabase.AddMeasurement(vaultId, component, meta);

        // Only the two default vaults get DbLink entries; a measurement added to any other vault
        // id is stored but not linked.
        if (vaultId == _localVault?.Identifier)
            AddMeasurementDbLink(VaultLocationType.Local, vaultId, meta.SourceIdentifier);
        else if (vaultId == _internalVault?.Identifier)
            AddMeasurementDbLink(VaultLocationType.Internal, vaultId, meta.SourceIdentifier);

        // Keyed by the identifier on the component returned from the database, so it matches the
        // key GetMeasurement looks up later.
        _componentMetricsOnlyCache[measurementTuple.Component.Identifier] = MeasurementComponentHelpers.CloneWithoutFiles(measurementTuple.Component);

        // MeasurementAdded receives only the source identifier, while MeasurementsChanged carries
        // the meta returned by the database.
        MeasurementAdded?.Invoke(this, meta.SourceIdentifier);
        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = vaultId,
            Kind = VaultMeasurementChangeKind.Created,
            Meta = measurementTuple.Meta,
            MeasurementIdentifier = measurementTuple.Meta.MeasurementIdentifier
        });
    }

    [Log]
    public async Task<int> GetMeasurementsMetaCount(string vaultId, Expression<Func<MeasurementMeta, bool>>? predicate)
    {
        await RequireInitializedVault();

        return await _localDatabase.GetMeasurementsMetaCount(vaultId, predicate);
    }

    [Log]
    public async Task<int> GetMeasurementsCount(string vaultId, Expression<Func<MeasurementComponent, bool>>? predicate)
    {
        await RequireInitializedVault();

        return await _localDatabase.GetMeasurementsCount(vaultId, predicate);
    }

    /// <summary>
    /// A cache hit returns the same list instance held in the cache and skips the initialization
    /// check; pass disableCache to force a database read.
    /// </summary>
    public async Task<List<Jalsavo.DataVault.Entities.Business.Vaults.Vault>> GetVaults(string ownerId, bool disableCache = false)
    {
        if (!disableCache && _vaultCache.TryGetValue(ownerId, out List<Jalsavo.DataVault.Entities.Business.Vaults.Vault>? cachedVaults))
            return cachedVaults;

        return await LoadVaults(ownerId);
    }

    [Log]
    private async Task<List<Jalsavo.DataVault.Entities.Business.Vaults.Vault>> LoadVaults(string ownerId)
    {
        await RequireInitializedVault();

        List<Jalsavo.DataVault.Entities.Business.Vaults.Vault> vaults = await _localDatabase.GetVaults(ownerId);

        _vaultCache[ownerId] = vaults;

        return vaults;
    }

    public async Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault?> GetInternalVault()
    {
        await RequireInitializedVault();
        // Fallback when the field is unset; it reads the "internal" owner's vaults and picks the
        // one named "default", or null if none.
        if (_internalVault == null)
        {
            List<Jalsavo.DataVault.Entities.Business.Vaults.Vault> vaults = (await GetVaults("internal", false)).ToList();
            this._internalVault = vaults.FirstOrDefault(v => v.Name == "default");
        }

        return _internalVault;
    }

    public async Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault?> GetLocalVault()
    {
        await RequireInitializedVault();
        // Same fallback as GetInternalVault, for the "local" owner.
        if (_localVault == null)
        {
            List<Jalsavo.DataVault.Entities.Business.Vaults.Vault> vaults = (await GetVaults("local", false)).ToList();
            this._localVault = vaults.FirstOrDefault(v => v.Name == "default");
        }

        return _localVault;
    }

    [Log]
    public async Task<MeasurementMeta?> GetMeasurementMeta(string vaultId, string measurementIdentifier)
    {
        await RequireInitializedVault();

        MeasurementMeta? meta = await _localDatabase.GetMeasurementMeta(vaultId, measurementIdentifier);

        return meta;
    }

    [Log]
    public async Task<MeasurementComponent?> GetMeasurement(string vaultId, string measurementIdentifier, bool loadFiles)
    {
        // A cache hit ignores vaultId and skips the initialization check; any request that loads
        // files always goes to the database.
        if (!loadFiles
            && _componentMetricsOnlyCache.TryGetValue(measurementIdentifier, out MeasurementComponent? cachedComponent))
            return cachedComponent;

        return await LoadMeasurementDataOnly(vaultId, measurementIdentifier, loadFiles);
    }

    private async Task<MeasurementComponent?> LoadMeasurementDataOnly(string vaultId, string measurementIdentifier, bool loadFiles)
    {
        await RequireInitializedVault();

        MeasurementComponent? measurementComponent = await _localDatabase.GetMeasurement(vaultId, measurementIdentifier, loadFiles);

        // Only file-less results are cached, including a null result for a missing id, which later
        // cache hits return as null until an update or delete evicts it.
        if (!loadFiles)
            _componentMetricsOnlyCache[measurementIdentifier] = measurementComponent;

        return measurementComponent;
    }

    [Log]
    public async Task<MeasurementMeta?> GetMeasurementMetaBySourceIdentifier(string vaultId, string sourceIdentifier)
    {
        await RequireInitializedVault();

        return await _localDatabase.GetMeasurementMetaBySourceIdentifier(vaultId, sourceIdentifier);
    }

    [Log]
    public async Task<MeasurementComponent?> GetMeasurementBySourceIdentifier(string vaultId, string sourceIdentifier, bool loadFiles)
    {
        await RequireInitializedVault();

        return await _localDatabase.GetMeasurementBySourceIdentifier(vaultId, sourceIdentifier, loadFiles);
    }

    [Log]
    public async Task<(MeasurementComponent? Measurement, MeasurementMeta Meta)> GetMeasurementAndMeta(string vaultId, string measurementId, bool loadFiles)
    {
        await RequireInitializedVault();

        return await _localDatabase.GetMeasurementAndMeta(vaultId, measurementId, loadFiles);
    }

    [Log]
    public async Task<IEnumerable<MeasurementMeta>> GetMeasurementsMetas(string vaultId, Expression<Func<MeasurementMeta, bool>>? predicate, Expression<Func<MeasurementMeta, dynamic?>>? orderPredicate, bool ascending = false, int skip = 0, int limit = 0)
    {
        await RequireInitializedVault();

        // Return up to 'limit' metas.
        return await _localDatabase.SearchMeasurementsMeta(vaultId, predicate ?? (meta => true), orderPredicate ?? (meta => true), ascending, skip, limit);
    }

    [Log]
    public async Task<IEnumerable<MeasurementComponent>> GetMeasurements(string vaultId, Expression<Func<MeasurementComponent, bool>>? predicate, Expression<Func<MeasurementComponent, dynamic?>>? orderPredicate, bool ascending = false, int skip = 0, int limit = 0, bool loadFiles = false)
    {
        await RequireInitializedVault();

        // Return up to 'limit' measurements.
        return await _localDatabase.SearchMeasurements(vaultId, predicate ?? (meta => true), orderPredicate ?? (meta => true), ascending, skip, limit, loadFiles);
    }

    public async Task<MeasurementMeta> UpdateMeasurementMeta(string vaultId, MeasurementMeta updatedMeta)
    {
        await RequireInitializedVault();

        // Only the meta changes here, so the file-less component cache is left as it is.
        MeasurementMeta result = await _localDatabase.UpdateMeasurementMeta(vaultId, updatedMeta);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = vaultId,
            Kind = VaultMeasurementChangeKind.Updated,
            Meta = result,
            MeasurementIdentifier = result.MeasurementIdentifier
        });

        return result;
    }

    public async Task<MeasurementComponent> UpdateMeasurement(string vaultId, MeasurementComponent updatedMeasurementComponent)
    {
        await RequireInitializedVault();

        MeasurementComponent result = await _localDatabase.UpdateMeasurement(vaultId, updatedMeasurementComponent);

        // Evicted so the next file-less GetMeasurement reloads the updated component from the
        // database.
        _componentMetricsOnlyCache.TryRemove(result.Identifier, out _);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = vaultId,
            Kind = VaultMeasurementChangeKind.Updated,
            MeasurementIdentifier = result.Identifier
        });

        return result;
    }

    public async Task DeleteMeasurement(string vaultId, MeasurementMeta meta)
    {
        await RequireInitializedVault();

        // Both identifiers are checked before anything is deleted, so a rejected call leaves the
        // database, cache and links unchanged.
        if (meta.SourceIdentifier == null)
            throw new ArgumentNullException(nameof(meta.SourceIdentifier)) { Source = nameof(DeleteMeasurement) };

        if (meta.MeasurementIdentifier == null)
            throw new ArgumentNullException(nameof(meta.MeasurementIdentifier)) { Source = nameof(DeleteMeasurement) };

        await _localDatabase.DeleteMeasurement(vaultId, meta.MeasurementIdentifier);

        _componentMetricsOnlyCache.TryRemove(meta.MeasurementIdentifier, out _);

        RemoveMeasurementDbLink(vaultId, meta.SourceIdentifier);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = vaultId,
            Kind = VaultMeasurementChangeKind.Deleted,
            Meta = meta,
            MeasurementIdentifier = meta.MeasurementIdentifier
        });
    }

    public async Task DeleteMeasurements(string vaultId, Expression<Func<MeasurementMeta, bool>> predicate)
    {
        await RequireInitializedVault();

        await _localDatabase.DeleteMeasurements(vaultId, predicate);

        // The predicate cannot be matched against cache keys, so the whole component cache is
        // cleared, including entries from other vaults.
        _componentMetricsOnlyCache.Clear();

        // Every link for this vault is dropped, not just the matched sources; GetMeasurementLinks
        // rebuilds links per source on demand.
        RemoveAllVaultsDbLinks(vaultId);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = vaultId,
            Kind = VaultMeasurementChangeKind.Reset
        });
    }

    public async Task DeleteAllInternalMeasurements()
    {
        // We are only allowed to delete the internal measurements for now.
        await RequireInitializedVault();

        // Uses the _internalVault field directly instead of GetInternalVault, so it relies on
        // Initialize having found or created that vault.
        await _localDatabase.DeleteAllMeasurements(_internalVault.Identifier);

        _componentMetricsOnlyCache.Clear();

        RemoveAllVaultsDbLinks(_internalVault.Identifier);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = _internalVault.Identifier,
            Kind = VaultMeasurementChangeKind.Reset
        });
    }

    public async Task DeleteAllInternalMeasurementsInModule(string moduleId)
    {
        // We are only allowed to delete the internal measurements for now.
        await RequireInitializedVault();

        // Same reset as DeleteAllInternalMeasurements, limited by the database service to one
        // module, yet all internal-vault links and all cached components are still cleared.
        await _localDatabase.DeleteAllMeasurementsInModule(_internalVault.Identifier, moduleId);

        _componentMetricsOnlyCache.Clear();

        RemoveAllVaultsDbLinks(_internalVault.Identifier);

        MeasurementsChanged?.Invoke(this, new VaultMeasurementsChangedEventArgs
        {
            VaultId = _internalVault.Identifier,
            Kind = VaultMeasurementChangeKind.Reset,
            ModuleId = moduleId
        });
    }

    /// <summary>
    /// Determines all databases that contains this measurement, and returns their links.
    /// </summary>
    /// <param name="sourceId"></param>
    /// <returns></returns>
    public async Task<List<DbLink>> GetMeasurementLinks(string sourceId)
    {
        // Rebuilt from the database on each call rather than trusted from _databaseLinks, so it
        // also picks up measurements added outside AddMeasurement.
        List<DbLink> updatedLinks = [];

        // Check Local Vault
        Jalsavo.DataVault.Entities.Business.Vaults.Vault? localVault = await GetLocalVault();
        if (localVault?.Identifier != null)
        {
            MeasurementMeta? localMeta = await GetMeasurementMetaBySourceIdentifier(localVault.Identifier, sourceId);
            if (localMeta != null)
                updatedLinks.Add(new DbLink(VaultLocationType.Local, localVault.Identifier, sourceId));
        }

        // Check Internal Vault
        Jalsavo.DataVault.Entities.Business.Vaults.Vault? internalVault = await GetInternalVault();
        if (internalVault?.Identifier != null)
        {
            MeasurementMeta? internalMeta = await GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, sourceId);
            if (internalMeta != null)
                updatedLinks.Add(new DbLink(VaultLocationType.Internal, internalVault.Identifier, sourceId));
        }

        // Update links with those found in Local and Internal Vaults only
        lock (_databaseLinks)
        {
            // Old entries for this source are replaced by the freshly found ones under one lock,
            // so readers never see a half-updated set.
            _databaseLinks.RemoveAll(link => link.SourceId == sourceId);
            _databaseLinks.AddRange(updatedLinks);

            // Returns a new list, so callers can change it without touching the shared link list;
            // the result holds zero, one or two links.
            return _databaseLinks.Where(link => link.SourceId == sourceId).ToList();
        }
    }

    private void AddMeasurementDbLink(VaultLocationType vaultLocationType, string vaultId, string sourceId)
    {
        lock (_databaseLinks)
        {
            // No duplicate check; adding the same source to a vault twice leaves two equal links
            // until GetMeasurementLinks rebuilds them.
            _databaseLinks.Add(new DbLink(vaultLocationType, vaultId, sourceId));
        }
    }

    private void RemoveMeasurementDbLink(string vaultId, string sourceId)
    {
        lock (_databaseLinks)
        {
            // Removes only links matching both the vault and the source identifier.
            _databaseLinks.RemoveAll(m => m.VaultId == vaultId && m.SourceId == sourceId);
        }
    }

    private void RemoveAllVaultsDbLinks(string vaultId)
    {
        lock (_databaseLinks)
        {
            // Removes every link for the vault, whatever its source identifier.
            _databaseLinks.RemoveAll(m => m.VaultId == vaultId);
        }
    }
}
