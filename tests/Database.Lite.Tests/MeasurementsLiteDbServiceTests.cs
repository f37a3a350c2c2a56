/*
 * Runs the measurement database service against real files in a fresh temporary folder, wired the
 * way the class summary describes: a disk storage service on a Files subfolder and a LiteDB
 * context on a database file beside it. Every test starts from InitializeAsync, which connects the
 * storage, then the service, then creates the "local"/"default" vault the tests write into.
 * DisposeAsync disconnects before the folder is removed. The tests cover vault lookup, storing and
 * reloading measurements with and without file bytes, predicate search, deletion, missing entries,
 * damaged stored files, duplicate source identifiers and a locked database file.
 */
using Database.Files.Disk;
using Database.Lite;
using Database.Lite.Services;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.Vault.Database;
using Jalsavo.Vault.Database.Exceptions;
using Jalsavo.Vault.Database.Helpers;
using LiteDB;

namespace Database.Lite.Tests;

/// <summary>
/// The vault as the app's VaultService.Initialize joins it: a MeasurementsLiteDbService over local-measurements.db
/// with a DiskStorageService on the Files folder, in a temp folder.
/// </summary>
public sealed class MeasurementsLiteDbServiceTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, database and
    /// stored files.
    /// </summary>
    private readonly string _vaultPath = Directory.CreateTempSubdirectory("vault-").FullName;
    private IMeasurementsDbService _db = null!;
    private Vault _vault = null!;

    private string FilesPath => Path.Combine(_vaultPath, "Files");

    public async Task InitializeAsync()
    {
        DiskStorageService diskStorageService = new();
        // Storage is connected before it is handed to the service, which writes measurement file
        // bytes through it while records go to the database file.
        await diskStorageService.Connect(DiskStorageConfiguration.Configure(FilesPath));
        _db = new MeasurementsLiteDbService(LiteDbContext.Configure(Path.Combine(_vaultPath, "local-measurements.db")), diskStorageService);
        await _db.Connect();
        _vault = await _db.CreateVault(new Vault { Owner = "local", Name = "default" });
    }

    public async Task DisposeAsync()
    {
        // Disconnecting comes before the recursive delete, which removes the database file and
        // every stored file with the folder.
        await _db.Disconnect();
        Directory.Delete(_vaultPath, true);
    }

    /// <summary>
    /// Builds a composite measurement whose layout the tests index into. Components[0] is a single
    /// gloss value of 87.5, and Components[1].Components[0] is a file component carrying the given
    /// bytes as surface.png. The timestamp is fixed, so calls differ only in source id and bytes.
    /// </summary>
    private static MeasurementComponent Measurement(string sourceId, byte[] image) => new()
    {
        Type = MeasurementTypes.Composite,
        SourceIdentifier = sourceId,
        SourceTimestamp = new DateTimeOffset(2026, 3, 1, 10, 0, 0, TimeSpan.Zero),
        Components =
        [
            new() { Type = MeasurementTypes.Single, Name = "Gloss60", Data = new SingleMeasurementData { Value = 87.5 } },
            new()
            {
                Type = MeasurementTypes.Composite, Name = "Images", Components =
                [
                    new() { Type = MeasurementTypes.File, Name = "Surface", Data = new FileBinaryData { Filename = "surface.png", MimeType = "image/png", BinaryData = image } }
                ]
            }
        ]
    };

    /// <summary>
    /// The meta's Name is the source id, and its two tags are the ones the reload test expects to
    /// come back normalized.
    /// </summary>
    private async Task<(MeasurementMeta Meta, MeasurementComponent Component)> Add(string sourceId, string project, byte[] image)
    {
        var tuple = await _db.AddMeasurement(_vault.Identifier, Measurement(sourceId, image),
            new MeasurementMeta { Project = project, Name = sourceId, Tags = ["Glossy Red", "lab-2"] });
        return (tuple.Meta, tuple.Component);
    }

    /// <summary>
    /// Stored files sit under the vault's folder in four nested single-character folders taken from
    /// the hash's first four characters, then the hash itself. A hash starting "3f9a" lands at
    /// Files/&lt;vault&gt;/3/f/9/a/&lt;hash&gt;.
    /// </summary>
    private string StoredFilePath(string hash) =>
        Path.Combine(FilesPath, _vault.Identifier, hash[0].ToString(), hash[1].ToString(), hash[2].ToString(), hash[3].ToString(), hash);

    [Fact]
    public async Task Vaults_are_found_by_name_and_listed_per_owner()
    {
        // Finds the second vault or creates it, so a second owner exists alongside "local".
        Vault internalVault = await _db.SearchVaultByName("internal", "default") ?? await _db.CreateVault(new Vault { Owner = "internal", Name = "default" });

        Assert.Equal(_vault.Identifier, (await _db.SearchVaultByName("local", "default"))?.Identifier);
        Assert.Equal(internalVault.Identifier, (await _db.SearchVaultByName("internal", "default"))?.Identifier);
        // Listing is per owner: the "internal" vault does not appear among the vaults of "local".
        Assert.Equal([_vault.Identifier], (await _db.GetVaults("local")).Select(vault => vault.Identifier));
        Assert.Equal("default", (await _db.GetVault("internal", internalVault.Identifier)).Name);
    }

    [Fact]
    public async Task A_stored_measurement_loads_back_with_its_meta_and_file_bytes()
    {
        byte[] image = [137, 80, 78, 71, 1, 2, 3];
        // The expected storage name is the SHA-256 hash of the bytes, computed with the same
        // helper the path below is built from.
        string hash = HashHelpers.ComputeSha256Hash(image);

        var (meta, component) = await Add("m-1", "Paint", image);

        Assert.Equal(image, File.ReadAllBytes(StoredFilePath(hash)));
        Assert.Equal(component.Identifier, meta.MeasurementIdentifier);
        // Tags come back normalized. "Glossy Red" becomes "glossyred" and "lab-2" becomes "lab-",
        // so letters are lowercased while spaces and digits are dropped.
        Assert.Equal(["glossyred", "lab-"], meta.Tags);

        // Passing true loads file bytes, so the file component holds FileBinaryData with the bytes
        // and their hash read back.
        var (loaded, loadedMeta) = await _db.GetMeasurementAndMeta(_vault.Identifier, component.Identifier, true);
        Assert.Equal(("m-1", "Paint", MeasurementTypes.Composite), (loadedMeta!.Name, loadedMeta.Project, loadedMeta.MeasurementType));
        Assert.Equal("m-1", loaded!.SourceIdentifier);
        Assert.Equal(87.5, loaded.Components[0].Data.Value);
        var file = Assert.IsType<FileBinaryData>(loaded.Components[1].Components[0].Data);
        Assert.Equal(image, file.BinaryData);
        Assert.Equal(("surface.png", "image/png", hash), (file.Filename, file.MimeType, file.HashData.Hash));

        // With false, the file component comes back typed FileReference, and its FileIdentifier is
        // the content hash instead of the bytes.
        var withoutFiles = await _db.GetMeasurement(_vault.Identifier, component.Identifier, false);
        var reference = Assert.IsType<FileReferenceData>(withoutFiles!.Components[1].Components[0].Data);
        Assert.Equal((MeasurementTypes.FileReference, hash), (withoutFiles.Components[1].Components[0].Type, reference.FileIdentifier));
    }

    [Fact]
    public async Task Measurements_are_found_by_predicate()
    {
        await Add("m-1", "Paint", [1]);
        await Add("m-2", "Leather", [2]);

        // Metas are searched by project and measurements by source id, so each query picks exactly
        // one, a different measurement each time. The count query applies its own predicate.
        var metas = await _db.SearchMeasurementsMeta(_vault.Identifier, meta => meta.Project == "Leather", meta => meta.Timestamp!, true, 0, 10);
        var components = await _db.SearchMeasurements(_vault.Identifier, measurement => measurement.SourceIdentifier == "m-1", measurement => measurement.Timestamp!, true, 0, 10, false);

        Assert.Equal(["m-2"], metas.Select(meta => meta.SourceIdentifier));
        Assert.Equal(["m-1"], components.Select(measurement => measurement.SourceIdentifier));
        Assert.Equal(1, await _db.GetMeasurementsMetaCount(_vault.Identifier, meta => meta.Project == "Paint"));
    }

    [Fact]
    public async Task A_deleted_measurement_loses_its_record_and_its_files()
    {
        byte[] image = [4, 5, 6];
        var (_, component) = await Add("m-1", "Paint", image);

        // Deleting removes the record, its meta and the stored file named by the image's hash.
        await _db.DeleteMeasurement(_vault.Identifier, component.Identifier);

        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetMeasurement(_vault.Identifier, component.Identifier, false));
        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetMeasurementMeta(_vault.Identifier, component.Identifier));
        Assert.False(File.Exists(StoredFilePath(HashHelpers.ComputeSha256Hash(image))));
    }

    [Fact]
    public async Task Unknown_ids_throw_EntryNotFound_and_unknown_source_ids_give_null()
    {
        // A freshly generated ObjectId is well formed but was never stored.
        string unknown = ObjectId.NewObjectId().ToString();

        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetVault("local", unknown));
        // A known vault id under the wrong owner also counts as not found.
        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetVault("someone-else", _vault.Identifier));
        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetMeasurementAndMeta(_vault.Identifier, unknown, false));
        // The combined lookup by source id throws when nothing matches, while the two single
        // lookups below return null.
        await Assert.ThrowsAsync<EntryNotFoundException>(() => _db.GetMeasurementAndMetaBySourceIdentifier(_vault.Identifier, "none", false));
        Assert.Null(await _db.GetMeasurementBySourceIdentifier(_vault.Identifier, "none", false));
        Assert.Null(await _db.GetMeasurementMetaBySourceIdentifier(_vault.Identifier, "none"));
    }

    [Fact]
    public async Task Loading_files_fails_when_a_file_is_gone_or_its_bytes_changed()
    {
        byte[] image = [7, 8, 9];
        var (_, component) = await Add("m-1", "Paint", image);
        string path = StoredFilePath(HashHelpers.ComputeSha256Hash(image));

        // Overwriting one byte keeps the file present but changes its hash, which loading with
        // files detects.
        File.WriteAllBytes(path, [7, 8, 0]);
        var changed = await Assert.ThrowsAsync<VaultException>(() => _db.GetMeasurement(_vault.Identifier, component.Identifier, true));
        Assert.Contains("hash", changed.Message);

        File.Delete(path);
        await Assert.ThrowsAsync<VaultFileNotFoundException>(() => _db.GetMeasurement(_vault.Identifier, component.Identifier, true));
        // Loading without files still succeeds, because the stored file is not read in that case.
        Assert.NotNull(await _db.GetMeasurement(_vault.Identifier, component.Identifier, false));
    }

    [Fact]
    public async Task A_source_id_is_stored_once_and_updates_need_ids()
    {
        await Add("m-1", "Paint", [1]);

        // A second measurement with the same source id is rejected by LiteDB itself, with
        // LiteException rather than a vault exception.
        await Assert.ThrowsAsync<LiteException>(() => Add("m-1", "Paint", [2]));
        // Meta and measurements built without an identifier cannot be updated and raise
        // VaultException.
        await Assert.ThrowsAsync<VaultException>(() => _db.UpdateMeasurementMeta(_vault.Identifier, new MeasurementMeta { Name = "x" }));
        await Assert.ThrowsAsync<VaultException>(() => _db.UpdateMeasurement(_vault.Identifier, Measurement("m-3", [3])));
    }

    [Fact]
    public void A_database_file_open_elsewhere_is_refused()
    {
        // The stream opened below stays open with FileShare.None until the test ends, so Configure
        // cannot open the file and reports VaultFileAccessException.
        string path = Path.Combine(_vaultPath, "other.db");
        using FileStream locked = new(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

        Assert.Throws<VaultFileAccessException>(() => LiteDbContext.Configure(path));
    }
}
