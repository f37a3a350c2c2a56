/*
 * Tests a disk-backed file store. Each test connects a new service to a temporary directory, then
 * stores and loads bytes under the vault name "v". The temporary root is created per test instance
 * and deleted recursively on dispose, so tests never see each other's files.
 */
using Jalsavo.Vault.Database.Converters;
using Jalsavo.Vault.Database.Exceptions;

namespace Database.Files.Disk.Tests;

public sealed class DiskStorageServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("files-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task Same_bytes_are_kept_once_under_their_hash()
    {
        DiskStorageService storage = new();
        await storage.Connect(DiskStorageConfiguration.Configure(_root));

        var (first, firstExisted) = await storage.StoreFile("v", [1, 2, 3], "image/png");
        var (second, secondExisted) = await storage.StoreFile("v", [1, 2, 3], "image/png");

        // One tuple comparison checks four things: both stores return the same identifier, that
        // identifier equals the hash text, and the first store reports the file as new while the
        // second reports it as existing.
        Assert.Equal((first.Identifier, first.Hash.Hash, false, true), (second.Identifier, first.Identifier, firstExisted, secondExisted));
        Assert.Equal([1, 2, 3], await storage.LoadFile("v", first.Identifier, first.Hash));
    }

    [Fact]
    public async Task A_stored_file_info_converts_to_its_transport_form_and_back()
    {
        DiskStorageService storage = new();
        await storage.Connect(DiskStorageConfiguration.Configure(_root));
        var (info, _) = await storage.StoreFile("v", [1, 2, 3], "image/png");

        // Converting to the transport form and back must give a value equal to the original.
        Assert.Equal(info, info.ToGenericDto().ToGenericDto());
    }

    [Fact]
    public async Task Calls_before_connecting_and_paths_outside_the_storage_are_refused()
    {
        DiskStorageService storage = new();
        await Assert.ThrowsAsync<UninitializedVaultServiceException>(() => storage.StoreFile("v", [1], "image/png"));

        // Rooting storage in a subdirectory means the relative path below climbs out of that root,
        // which must raise ArgumentException instead of being read.
        await storage.Connect(DiskStorageConfiguration.Configure(Path.Combine(_root, "Files")));
        await Assert.ThrowsAsync<ArgumentException>(() => storage.LoadFile("v", "abcd/../../../../../../../../secret"));
    }
}
