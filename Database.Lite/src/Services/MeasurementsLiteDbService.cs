/*
 * Keeps vaults, measurement components and their metadata in LiteDB: vaults share one collection,
 * and each vault gets its own component collection and metadata collection, named after the vault
 * ID. Adding or updating a measurement first hands embedded binary file children to the file
 * storage service and stores references in their place. Reads can swap those references back for
 * file bytes. Each metadata record points to its component through the measurement identifier, and
 * deletes go through metadata first, then remove the component and its stored files. Disconnect
 * disposes the database passed to the constructor, and only once.
 */
using System.Linq.Expressions;
using LiteDB;
using LiteDB.Async;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.DataVault.Entities.Converters;
using Jalsavo.DataVault.Entities.Helpers;
using Jalsavo.Vault.Database;
using Jalsavo.Vault.Database.Exceptions;
using Database.Lite.Converters;
using Database.Lite.Entities;

namespace Database.Lite.Services;

/// <summary>
///     Implementation of the measurements DB access service around LiteDB.
/// </summary>
public partial class MeasurementsLiteDbService : IMeasurementsDbService
{
    /// <summary>
    ///     Default constructor
    /// </summary>
    /// <param name="database">LiteDB database</param>
    /// <param name="fileStorageService">File storage service</param>
    public MeasurementsLiteDbService(LiteDatabaseAsync database, IMeasurementsFileStorageService fileStorageService)
    {
        // The database belongs to this service from here on, because Disconnect disposes it.
        _db = database;
        _fileStorageService = fileStorageService;
    }

    #region IMeasurementsDbService

    /// <summary>
    /// Only sets the flag. No database handle is opened here, since the instance comes from the
    /// constructor.
    /// </summary>
    public Task Connect()
    {
        IsConnected = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// A second call returns early, and _isDisposed makes sure the database is disposed at most
    /// once. Calling Connect again afterwards sets IsConnected but does not reopen the disposed
    /// database.
    /// </summary>
    public Task Disconnect()
    {
        if (!IsConnected)
        {
            return Task.CompletedTask;
        }

        IsConnected = false;

        if (!_isDisposed)
        {
            _isDisposed = true;
            _db.Dispose();
        }

        return Task.CompletedTask;
    }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// A domain-typed predicate is rewritten by PredicateHelper into one over the LiteDB DTO, so
    /// callers can filter without knowing the storage shape. With a null predicate every document
    /// in the vault's metadata collection is counted. The collection is fetched directly, so no
    /// indexes are ensured here.
    /// </summary>
    public Task<int> GetMeasurementsMetaCount(string vaultId, Expression<Func<MeasurementMeta, bool>>? predicate)
    {
        if (predicate != null)
        {
            var liteExpression = PredicateHelper.ConvertBooleanExpression<MeasurementMeta, MeasurementMetaLiteDto>(predicate);
            return _db.GetCollection<MeasurementMetaLiteDto>($"mmeta_{vaultId}").CountAsync(liteExpression);
        }

        return _db.GetCollection<MeasurementMetaLiteDto>($"mmeta_{vaultId}").CountAsync();
    }

    /// <summary>
    /// Works like GetMeasurementsMetaCollection's counting sibling above, but counts component
    /// documents in the vault's measurements collection.
    /// </summary>
    public Task<int> GetMeasurementsCount(string vaultId, Expression<Func<MeasurementComponent, bool>>? predicate)
    {
        if (predicate != null)
        {
            var liteExpression = PredicateHelper.ConvertBooleanExpression<MeasurementComponent, MeasurementComponentLiteDto>(predicate);
            return _db.GetCollection<MeasurementComponentLiteDto>($"measurements_{vaultId}").CountAsync(liteExpression);
        }

        return _db.GetCollection<MeasurementComponentLiteDto>($"measurements_{vaultId}").CountAsync();
    }

    /// <summary>
    /// Called before every metadata operation. EnsureIndexAsync only creates an index when it is
    /// missing, so repeated calls are harmless.
    /// </summary>
    private async Task<ILiteCollectionAsync<MeasurementMetaLiteDto>> GetMeasurementsMetaCollection(string vaultId)
    {
        var collection = _db.GetCollection<MeasurementMetaLiteDto>($"mmeta_{vaultId}");
        // These two indexes are unique, so a second metadata record with the same measurement or
        // source identifier is rejected by LiteDB on insert.
        await collection.EnsureIndexAsync(item => item.MeasurementIdentifier, true);
        await collection.EnsureIndexAsync(item => item.SourceIdentifier, true);
        await collection.EnsureIndexAsync(item => item.Project);
        await collection.EnsureIndexAsync(item => item.Batch);
        return collection;
    }

    /// <summary>
    /// The unique SourceIdentifier index lets GetMeasurementBySourceIdentifier expect at most one
    /// match. The SourceTimestamp index supports ordering and range queries.
    /// </summary>
    private async Task<ILiteCollectionAsync<MeasurementComponentLiteDto>> GetMeasurementsCollection(string vaultId)
    {
        var collection = _db.GetCollection<MeasurementComponentLiteDto>($"measurements_{vaultId}");
        await collection.EnsureIndexAsync(item => item.SourceIdentifier, true);
        await collection.EnsureIndexAsync(item => item.SourceTimestamp);
        return collection;
    }

    private ILiteCollectionAsync<VaultLiteDto> GetVaultsCollection()
    {
        return _db.GetCollection<VaultLiteDto>("vaults");
    }

    /// <summary>
    /// Builds the LiteDB DTO from the generic DTO and copies Owner onto it explicitly. It then
    /// inserts the document and writes the new ObjectId back, so the returned vault carries its
    /// storage identifier.
    /// </summary>
    public async Task<Vault> CreateVault(Vault vault)
    {
        var vaultsCollection = GetVaultsCollection();
        var genericDto = vault.ToGenericDto();
        var serviceDto = new VaultLiteDto(genericDto) { Owner = vault.Owner };
        // InsertAsync returns the generated id as a BsonValue. The cast works because the document
        // id is an ObjectId.
        serviceDto.ObjectId = (ObjectId)await vaultsCollection.InsertAsync(serviceDto);
        genericDto.Apply(serviceDto);
        return genericDto.ToEntity();
    }

    /// <summary>
    /// vaultId must parse as an ObjectId. The owner must match as well, so asking for another
    /// owner's vault throws EntryNotFoundException, just as a missing vault does. A null ownerId
    /// matches only vaults whose Owner is null.
    /// </summary>
    public async Task<Vault> GetVault(string? ownerId, string vaultId)
    {
        var objectId = new ObjectId(vaultId);
        var dto = await GetVaultsCollection().FindOneAsync(predicate => predicate.ObjectId == objectId && predicate.Owner == ownerId);
        if (dto == null)
        {
            throw new EntryNotFoundException();
        }

        var vault = new VaultGenericDto { Owner = dto.Owner }.Apply(dto);
        return vault.ToEntity();
    }

    /// <summary>
    /// Unlike GetVault, a miss returns null instead of throwing. The first vault with that name and
    /// owner is returned.
    /// </summary>
    public async Task<Vault?> SearchVaultByName(string? ownerId, string vaultName)
    {
        var dto = await GetVaultsCollection().FindOneAsync(predicate => predicate.Name == vaultName && predicate.Owner == ownerId);

        if (dto == null)
        {
            return null;
        }

        return new VaultGenericDto { Owner = ownerId }.Apply<VaultGenericDto, VaultLiteDto>(dto).ToEntity();
    }

    /// <summary>
    /// Returns an empty list when the owner has no vaults. The owner passed in is set on each
    /// result rather than read from the stored document.
    /// </summary>
    public async Task<List<Vault>> GetVaults(string? ownerId)
    {
        var dtos = await GetVaultsCollection().FindAsync(predicate => predicate.Owner == ownerId);
        return dtos
              .Where(dto => dto != null)
              .Select(vaultLiteDto => new VaultGenericDto { Owner = ownerId }.Apply<VaultGenericDto, VaultLiteDto>(vaultLiteDto)
              .ToEntity()).ToList();
    }

    /// <summary>
    /// The order matters. Files are stored first so the inserted component holds references instead
    /// of bytes. The component is inserted next so its identifier exists. Then the metadata is
    /// built from the stored component and inserted. The returned tuple carries both saved
    /// entities.
    /// </summary>
    public async Task<MeasurementComponentMetaTuple?> AddMeasurement(string vaultId, MeasurementComponent measurementComponent, MeasurementMeta? measurementMeta = null)
    {
        var measurements = await GetMeasurementsCollection(vaultId);
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);

        var dto = measurementComponent.ToGenericDto();
        await StoreFiles(vaultId, dto);

        // Timestamp is set here to the current UTC time, replacing any value the caller supplied.
        // The metadata copies it below, so both records agree.
        var measurementLiteDto = new MeasurementComponentLiteDto(dto) { Type = dto.Type, Timestamp = DateTimeOffset.UtcNow };
        measurementLiteDto.ObjectId = (ObjectId)await measurements.InsertAsync(measurementLiteDto);
        var measurementEntity = measurementLiteDto.ToGenericDto().ToEntity();

        measurementMeta ??= new MeasurementMeta { MeasurementIdentifier = default! };
        measurementMeta.MeasurementType = measurementEntity.Type;
        measurementMeta.Timestamp = measurementEntity.Timestamp;
        measurementMeta.SourceIdentifier = measurementEntity.SourceIdentifier;
        measurementMeta.SourceTimestamp = measurementEntity.SourceTimestamp;
        // Tags are lowercased, then stripped of every character other than a–z and hyphen. For
        // example, "Temp_Sensor-2 A" becomes "temp_sensor-2 a" and then "tempsensor-a". A null
        // Tags array stays null.
        measurementMeta.Tags = measurementMeta.Tags?.Select(tag => TagAlienCharactersRegex().Replace(tag.ToLower(), string.Empty)).ToArray();

        var metaGenericDto = measurementMeta.ToGenericDto();
        // Links the metadata to the component through the component's Identifier, which is read
        // after the ObjectId from the insert has been assigned.
        var metaLiteDto = new MeasurementMetaLiteDto(metaGenericDto) { MeasurementIdentifier = measurementLiteDto.Identifier};
        metaLiteDto.ObjectId = (ObjectId)await measurementsMeta.InsertAsync(metaLiteDto);
        metaGenericDto.Apply(metaLiteDto);

        return new MeasurementComponentMetaTuple()
        {
            Meta = metaGenericDto.ToEntity(),
            Component = measurementEntity
        };
    }

    /// <summary>
    ///     Stores the attached files in the measurement and stores the reference into the DTO. This is for DB insertion. This
    ///     is a recursive method as files can be inside children.
    /// </summary>
    /// <param name="vaultId">ID of the vault to store the file</param>
    /// <param name="dto">Measurement to store</param>
    private async Task<List<string>> StoreFiles(string vaultId, MeasurementComponentGenericDto dto)
    {
        // Collects the identifiers of files stored at this level only. Identifiers returned by the
        // recursive calls are not added to this list.
        var internalList = new List<string>();

        // Only the Components of the given DTO and their descendants are examined, never the DTO's
        // own Data. A null or empty list leaves the DTO untouched.
        if (dto.Components != null && dto.Components.Count > 0)
        {
            var children = new List<MeasurementComponentGenericDto>();
            foreach (var componentGenericDto in dto.Components)
            {
                switch (componentGenericDto.Data)
                {
                    case FileBinaryDataGenericDto binaryDto:
                        // The MIME type falls back to application/octet-stream when the binary
                        // child has none. The storage service decides the identifier, the stored
                        // MIME type and the hash that go into the reference.
                        var saveResult = await _fileStorageService
                            .StoreFile(vaultId, binaryDto.BinaryData, binaryDto.MimeType ?? "application/octet-stream");
                        var fileInfo = saveResult.Item1;
                        var replacementFileData = new FileReferenceData
                        {
                            FileIdentifier = fileInfo.Identifier, Filename = binaryDto.Filename, MimeType = fileInfo.MimeType
                        };
                        replacementFileData.Metadata = binaryDto.Metadata?.ToEntity();
                        replacementFileData.HashData = fileInfo.Hash;
                        var replacedData = replacementFileData;
                        var replacementDto = replacedData.ToGenericDto();

                        children.Add(componentGenericDto with { Type = MeasurementTypes.FileReference, Data = replacementDto });
                        internalList.Add(replacedData.FileIdentifier);
                        break;
                    default:
                        children.Add(componentGenericDto);
                        break;
                }

                // Recursion happens after the child was queued. It rewrites the child's Components
                // list in place, and that list object is the one held by the queued copy.
                if (componentGenericDto.Components?.Count > 0)
                {
                    await StoreFiles(vaultId, componentGenericDto);
                }
            }
            // The collection is cleared and refilled rather than replaced, so the DTO keeps the
            // same list object while each child is swapped for its possibly converted version.
            dto.Components.Clear();
            dto.Components.AddRange(children);
        }

        return internalList;
    }

    /// <summary>
    ///     Loads the attached files in the measurement and replaces the reference with the data. This is for memory access.
    ///     This is a recursive method as files can be inside children.
    /// </summary>
    /// <param name="vaultId">ID of the vault to store the file</param>
    /// <param name="dto">Measurement to load</param>
    private async Task LoadFiles(string vaultId, MeasurementComponentLiteDto dto)
    {
        // Mirrors StoreFiles in reverse. Each FileReference child becomes a FileData child holding
        // the loaded bytes, and the identifier, filename, MIME type, metadata and hash are all
        // kept.
        if (dto.Components != null && dto.Components.Count > 0)
        {
            var children = new List<MeasurementComponentLiteDto>();
            foreach (var componentGenericDto in dto.Components)
            {
                switch (componentGenericDto.Data)
                {
                    case FileReferenceDataGenericDto referenceDto:
                        // The stored hash, if any, is passed along with the identifier so the
                        // storage service receives the expected hash together with the file.
                        var fileContent = await _fileStorageService
                            .LoadFile(vaultId, referenceDto.FileIdentifier, referenceDto.HashData?.ToEntity());
                        var replacementFileData = new FileBinaryData
                        {
                            BinaryData = fileContent,
                            FileIdentifier = referenceDto.FileIdentifier,
                            Filename = referenceDto.Filename,
                            MimeType = referenceDto.MimeType,
                            Metadata = referenceDto.Metadata?.ToEntity(),
                            HashData = referenceDto.HashData?.ToEntity()
                        };
                        var replacementDto = replacementFileData.ToGenericDto();
                        children.Add(componentGenericDto with { Type = MeasurementTypes.FileData, Data = replacementDto });
                        break;
                    default:
                        children.Add(componentGenericDto);
                        break;
                }

                // Nested children are converted in place, the same way as in StoreFiles.
                if (componentGenericDto.Components?.Count > 0)
                {
                    await LoadFiles(vaultId, componentGenericDto);
                }
            }
            dto.Components.Clear();
            dto.Components.AddRange(children);
        }
    }

    /// <summary>
    ///     Deletes the files referenced in the measurement from the file storage.
    ///     This is a recursive method as files can be inside children.
    /// </summary>
    /// <param name="vaultId">ID of the vault holding the files</param>
    /// <param name="dto">Measurement whose files are deleted</param>
    private async Task DeleteFiles(string vaultId, MeasurementComponentGenericDto dto)
    {
        // As with storing, files attached directly to the top-level DTO are not looked at, only
        // those in its child components.
        if (dto.Components == null || dto.Components.Count == 0)
        {
            return;
        }

        foreach (var componentGenericDto in dto.Components)
        {
            // Only reference data is deleted. A child still holding binary data has no stored file
            // to remove.
            if (componentGenericDto.Data is FileReferenceDataGenericDto referenceDto)
            {
                await _fileStorageService.DeleteFile(vaultId, referenceDto.FileIdentifier);
            }

            if (componentGenericDto.Components?.Count > 0)
            {
                await DeleteFiles(vaultId, componentGenericDto);
            }
        }
    }

    /// <summary>
    /// measurementId is the component's ObjectId string. The metadata is found through its
    /// MeasurementObjectId, not through its own id. If no metadata exists, EntryNotFoundException
    /// is thrown.
    /// </summary>
    public async Task<MeasurementMeta> GetMeasurementMeta(string vaultId, string measurementId)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        var objectId = new ObjectId(measurementId);
        var metaDto = await measurementsMeta.FindOneAsync(predicate => predicate.MeasurementObjectId == objectId);
        if (metaDto == null)
        {
            throw new EntryNotFoundException();
        }
        var metaGenericDto = new MeasurementMetaGenericDto { MeasurementIdentifier = metaDto.MeasurementIdentifier }.Apply(metaDto);
        return metaGenericDto.ToEntity();
    }

    /// <summary>
    /// Returns null on a miss. The unique SourceIdentifier index means at most one record can
    /// match.
    /// </summary>
    public async Task<MeasurementMeta?> GetMeasurementMetaBySourceIdentifier(string vaultId, string sourceIdentifier)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        var metaDto = await measurementsMeta.FindOneAsync(predicate => predicate.SourceIdentifier == sourceIdentifier);
        if (metaDto == null)
        {
            return null;
        }

        var metaGenericDto = new MeasurementMetaGenericDto { MeasurementIdentifier = metaDto.MeasurementIdentifier }.Apply(metaDto);
        return metaGenericDto.ToEntity();
    }

    /// <summary>
    /// With loadFiles false, file children come back as references without bytes. With true, every
    /// referenced file is read from storage first.
    /// </summary>
    public async Task<MeasurementComponent> GetMeasurement(string vaultId, string measurementId, bool loadFiles)
    {
        var measurements = await GetMeasurementsCollection(vaultId);
        var objectId = new ObjectId(measurementId);
        var measurementLiteDto = await measurements.FindByIdAsync(objectId);
        if (measurementLiteDto == null)
        {
            throw new EntryNotFoundException();
        }

        if (loadFiles)
        {
            await LoadFiles(vaultId, measurementLiteDto);
        }

        return measurementLiteDto.ToGenericDto().ToEntity();
    }

    public async Task<MeasurementComponent?> GetMeasurementBySourceIdentifier(string vaultId, string sourceIdentifier, bool loadFiles)
    {
        var measurements = await GetMeasurementsCollection(vaultId);
        var measurementLiteDto = await measurements.FindOneAsync(predicate => predicate.SourceIdentifier == sourceIdentifier);
        if (measurementLiteDto == null)
        {
            return null;
        }

        if (loadFiles)
        {
            await LoadFiles(vaultId, measurementLiteDto);
        }

        return measurementLiteDto.ToGenericDto().ToEntity();
    }

    /// <summary>
    /// Runs two separate lookups, and either one may throw EntryNotFoundException if its record is
    /// missing.
    /// </summary>
    public async Task<(MeasurementComponent, MeasurementMeta)> GetMeasurementAndMeta(string vaultId, string measurementId, bool loadFiles)
    {
        var measurement = await GetMeasurement(vaultId, measurementId, loadFiles);
        var meta = await GetMeasurementMeta(vaultId, measurementId);
        return (measurement, meta);
    }

    /// <summary>
    /// The metadata is resolved first, and its MeasurementIdentifier then locates the component.
    /// Missing metadata throws here, while a missing component throws inside GetMeasurement.
    /// </summary>
    public async Task<(MeasurementComponent, MeasurementMeta)> GetMeasurementAndMetaBySourceIdentifier(
        string vaultId, string sourceIdentifier, bool loadFiles)
    {
        var meta = await GetMeasurementMetaBySourceIdentifier(vaultId, sourceIdentifier);
        if (meta == null)
        {
            throw new EntryNotFoundException();
        }

        var measurement = await GetMeasurement(vaultId, meta.MeasurementIdentifier, loadFiles);
        return (measurement, meta);
    }

    /// <summary>
    /// Both bounds are inclusive and compared on the numeric form of the source timestamp. For
    /// example, a start and end of the same instant return only records stamped exactly then. Skip
    /// and limit are applied by LiteDB in the query.
    /// </summary>
    public async Task<IEnumerable<MeasurementMeta>> SearchMeasurementsMeta(
        string vaultId, DateTimeOffset startTime, DateTimeOffset endTime, int skip, int limit)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);

        var list = await measurementsMeta
                   .FindAsync(predicate =>
                                  predicate.SourceTimestampNumeric >= startTime.ToNumeric() && predicate.SourceTimestampNumeric <= endTime.ToNumeric(),
                              skip, limit);
        list = list.Where(dto => dto != null);

        return list?.Select(dto => new MeasurementMetaGenericDto { MeasurementIdentifier = dto.MeasurementIdentifier }.Apply(dto).ToEntity()) ??
               throw new EntryNotFoundException();
    }

    /// <summary>
    /// Both the filter and the sort key are written against MeasurementMeta and converted to DTO
    /// expressions. The query then filters, sorts, skips and limits in that order. For example,
    /// skip 20 with limit 10 yields the 21st to 30th records in the chosen order.
    /// </summary>
    public async Task<IEnumerable<MeasurementMeta>> SearchMeasurementsMeta(string vaultId, Expression<Func<MeasurementMeta, bool>> predicate,
                                                                           Expression<Func<MeasurementMeta, object>> orderPredicate, bool ascending, int skip,
                                                                           int limit)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        var convertedPredicate = PredicateHelper.ConvertBooleanExpression<MeasurementMeta, MeasurementMetaLiteDto>(predicate);
        var convertedOrderPredicate = PredicateHelper.ConvertObjectExpression<MeasurementMeta, MeasurementMetaLiteDto>(orderPredicate);
        var query = measurementsMeta.Query().Where(convertedPredicate);
        query = ascending ? query.OrderBy(convertedOrderPredicate) : query.OrderByDescending(convertedOrderPredicate);
        var dtos = await query.Skip(skip).Limit(limit).ToListAsync();
        return dtos?.Select(dto => new MeasurementMetaGenericDto { MeasurementIdentifier = dto.MeasurementIdentifier }.Apply(dto).ToEntity()) ??
               throw new EntryNotFoundException();
    }

    /// <summary>
    /// Converts and runs the query the same way as the metadata search, but over the component
    /// collection. File loading is optional.
    /// </summary>
    public async Task<IEnumerable<MeasurementComponent>> SearchMeasurements(
        string vaultId, Expression<Func<MeasurementComponent, bool>> predicate,
        Expression<Func<MeasurementComponent, object>> orderPredicate, bool ascending, int skip, int limit, bool loadFiles)
    {
        var measurements = await GetMeasurementsCollection(vaultId);

        var convertedPredicate = PredicateHelper.ConvertBooleanExpression<MeasurementComponent, MeasurementComponentLiteDto>(predicate);
        var convertedOrderPredicate = PredicateHelper.ConvertObjectExpression<MeasurementComponent, MeasurementComponentLiteDto>(orderPredicate);
        var query = measurements.Query().Where(convertedPredicate);
        query = ascending ? query.OrderBy(convertedOrderPredicate) : query.OrderByDescending(convertedOrderPredicate);
        var dtos = await query.Skip(skip).Limit(limit).ToListAsync();
        var list = dtos;
        if (list == null)
        {
            throw new EntryNotFoundException();
        }

        if (loadFiles)
        {
            // The results are turned into a list so that LoadFiles mutates exactly the instances
            // that the final Select converts, and the query is not enumerated twice.
            list = list.ToList();
            foreach (var measurementLiteDto in list)
            {
                await LoadFiles(vaultId, measurementLiteDto);
            }
        }

        // Conversion is deferred and runs when the caller enumerates the result.
        return list.Select(dto => dto.ToGenericDto().ToEntity());
    }

    /// <summary>
    /// This is the time-range version for components. Its bounds are inclusive on the numeric
    /// source timestamp, as in the metadata range search.
    /// </summary>
    public async Task<IEnumerable<MeasurementComponent>> SearchMeasurements(string vaultId, DateTimeOffset startTime, DateTimeOffset endTime, bool loadFiles,
                                                                            int skip, int limit)
    {
        var measurements = await GetMeasurementsCollection(vaultId);

        var list = await measurements
                   .FindAsync(predicate =>
                                  predicate.SourceTimestampNumeric >= startTime.ToNumeric() && predicate.SourceTimestampNumeric <= endTime.ToNumeric(),
                              skip, limit);
        list = list.Where(dto => dto != null);
        if (list == null)
        {
            throw new EntryNotFoundException();
        }

        if (loadFiles)
        {
            list = list.ToList();
            foreach (var measurementLiteDto in list)
            {
                await LoadFiles(vaultId, measurementLiteDto);
            }
        }

        return list.Select(dto => dto.ToGenericDto().ToEntity());
    }

    /// <summary>
    /// Deletes the metadata record first, then the component's stored files, then the component
    /// itself. Either record may already be missing, and that is skipped silently rather than
    /// thrown.
    /// </summary>
    public async Task DeleteMeasurement(string vaultId, string measurementIdentifier)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        var measurements = await GetMeasurementsCollection(vaultId);
        var objectId = new ObjectId(measurementIdentifier);
        var metaDto = await measurementsMeta.FindOneAsync(predicate => predicate.MeasurementObjectId == objectId);
        if (metaDto != null)
        {
            await measurementsMeta.DeleteAsync(metaDto.ObjectId);
        }

        var measurement = await measurements.FindByIdAsync(objectId);
        if (measurement != null)
        {
            // Files are removed before the component document, while their references can still be
            // read from it.
            await DeleteFiles(vaultId, measurement.ToGenericDto());
            await measurements.DeleteAsync(measurement.ObjectId);
        }
    }

    /// <summary>
    /// The predicate selects metadata records, and each match is deleted through DeleteMeasurement
    /// using its MeasurementIdentifier. Each call fetches the collections and checks their indexes
    /// again.
    /// </summary>
    public async Task DeleteMeasurements(string vaultId, Expression<Func<MeasurementMeta, bool>> predicate)
    {
        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        var convertedPredicate = PredicateHelper.ConvertBooleanExpression<MeasurementMeta, MeasurementMetaLiteDto>(predicate);

        var dtos = await measurementsMeta.Query().Where(convertedPredicate).ToListAsync();
        if (dtos == null)
        {
            throw new EntryNotFoundException();
        }

        foreach (var dto in dtos)
        {
            await DeleteMeasurement(vaultId, dto.MeasurementIdentifier);
        }
    }

    /// <summary>
    /// Deletion is driven by the metadata collection. Each metadata record is removed, then the
    /// component it points to and that component's files.
    /// </summary>
    public async Task DeleteAllMeasurements(string vaultId)
    {
        var metaCollection = await GetMeasurementsMetaCollection(vaultId);
        var measurementsCollection = await GetMeasurementsCollection(vaultId);
        var metas = await metaCollection.FindAllAsync();
        foreach (var metaDto in metas)
        {
            if (metaDto != null)
            {
                await metaCollection.DeleteAsync(metaDto.ObjectId);
                var measurement = await measurementsCollection.FindByIdAsync(metaDto.MeasurementObjectId);
                if (measurement != null)
                {
                    await DeleteFiles(vaultId, measurement.ToGenericDto());
                    await measurementsCollection.DeleteAsync(measurement.ObjectId);
                }
            }
        }
    }

    public async Task DeleteAllMeasurementsInModule(string vaultId, string moduleId)
    {
        var metaCollection = await GetMeasurementsMetaCollection(vaultId);
        var measurementsCollection = await GetMeasurementsCollection(vaultId);
        var metas = await metaCollection.FindAllAsync();
        foreach (var metaDto in metas)
        {
            // The module filter runs in memory over every metadata record in the vault, not as a
            // database query.
            if (metaDto != null && metaDto.ModuleIdentifier == moduleId)
            {
                await metaCollection.DeleteAsync(metaDto.ObjectId);

                var measurement = await measurementsCollection.FindByIdAsync(metaDto.MeasurementObjectId);
                if (measurement != null)
                {
                    await DeleteFiles(vaultId, measurement.ToGenericDto());
                    await measurementsCollection.DeleteAsync(measurement.ObjectId);
                }
            }
        }
    }

    /// <summary>
    /// Forwards to a static helper without passing this instance, so the registration cannot be
    /// tied to this particular service.
    /// </summary>
    public void AddCustomSerialization<TValue>(Func<object, string> serializeFunction, Func<string, object> deserializeFunction)
    {
        TypeSerializationHelper.AddCustomSerialization<TValue>(serializeFunction, deserializeFunction);
    }

    /// <summary>
    /// Same as above, but keyed by a type name string instead of a generic type argument.
    /// </summary>
    public void AddCustomSerializationByTypeName(string typeName, Func<object, string> serializeFunction, Func<string, object> deserializeFunction)
    {
        TypeSerializationHelper.AddCustomSerializationByTypeName(typeName, serializeFunction, deserializeFunction);
    }

    /// <summary>
    /// The metadata must name its measurement, and that measurement's metadata must already exist,
    /// otherwise GetMeasurementMeta throws. The whole stored document is replaced by the caller's
    /// values. Tags are stored as given, without the filtering done in AddMeasurement.
    /// </summary>
    public async Task<MeasurementMeta> UpdateMeasurementMeta(string vaultId, MeasurementMeta updatedMeta)
    {
        if (string.IsNullOrEmpty(updatedMeta.MeasurementIdentifier))
        {
            throw new VaultException("Unable to update meta, measurement ID is empty.");
        }

        var existingMeta = await GetMeasurementMeta(vaultId, updatedMeta.MeasurementIdentifier);
        // Works on a copy, so overwriting Identifier does not change the caller's object.
        var internalMeta = updatedMeta with { };
        // Points the update at the stored metadata document regardless of which Identifier the
        // caller sent.
        internalMeta.Identifier = existingMeta.Identifier;
        var metaGenericDto = internalMeta.ToGenericDto();
        var liteDto = new MeasurementMetaLiteDto(metaGenericDto) { MeasurementIdentifier = existingMeta.MeasurementIdentifier };

        var measurementsMeta = await GetMeasurementsMetaCollection(vaultId);
        // UpdateAsync returns false when no document has that id, and that is reported as a
        // VaultException.
        if (!await measurementsMeta.UpdateAsync(liteDto.ObjectId, liteDto))
        {
            throw new VaultException($"Unable to update meta for measurement ID {existingMeta.MeasurementIdentifier} and meta ID {existingMeta.Identifier}.");
        }

        var resultDto = new MeasurementMetaGenericDto { MeasurementIdentifier = liteDto.MeasurementIdentifier }.Apply(liteDto);
        return resultDto.ToEntity();
    }

    /// <summary>
    /// Requires an existing component. New binary children are stored and turned into references,
    /// and Timestamp is reset to the current time. The returned entity holds file references, not
    /// bytes. The metadata record is left unchanged.
    /// </summary>
    public async Task<MeasurementComponent> UpdateMeasurement(string vaultId, MeasurementComponent updatedMeasurementComponent)
    {
        if (string.IsNullOrEmpty(updatedMeasurementComponent.Identifier))
        {
            throw new VaultException("Unable to update meta, measurement ID is empty.");
        }

        // Used only to confirm the component exists and to name it in the error message. Files are
        // not loaded.
        var existingMeasurement = await GetMeasurement(vaultId, updatedMeasurementComponent.Identifier, false);

        var dto = updatedMeasurementComponent.ToGenericDto();
        await StoreFiles(vaultId, dto);

        var liteDto = new MeasurementComponentLiteDto(dto) { Type = dto.Type, Timestamp = DateTimeOffset.UtcNow };

        var measurements = await GetMeasurementsCollection(vaultId);
        // The update is keyed by the DTO's ObjectId, so an identifier that matches nothing makes
        // this false.
        var updated = await measurements.UpdateAsync(liteDto.ObjectId, liteDto);
        if (!updated)
        {
            throw new VaultException($"Unable to update measurement for measurement ID {existingMeasurement.Identifier}.");
        }

        var genericDto = liteDto.ToGenericDto();
        return genericDto.ToEntity();
    }

    /// <summary>
    /// Matches any character other than a lowercase ASCII letter or a hyphen. It runs after
    /// ToLower, so uppercase letters survive as lowercase.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("[^a-z-]")]
    private static partial System.Text.RegularExpressions.Regex TagAlienCharactersRegex();

    #endregion

    #region Attributes

    /// <summary>
    /// Disposed by Disconnect. No other member disposes it.
    /// </summary>
    private readonly LiteDatabaseAsync _db;
    /// <summary>
    /// Stores, loads and deletes the file bodies whose references sit inside component documents.
    /// </summary>
    private readonly IMeasurementsFileStorageService _fileStorageService;
    /// <summary>
    /// Keeps Disconnect from disposing the database twice.
    /// </summary>
    private bool _isDisposed;

    #endregion
}
