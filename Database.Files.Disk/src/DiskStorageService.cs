/*
 * Stores, loads and deletes byte blobs on local disk, each named by the SHA-256 hash of its
 * content inside a per-vault folder. Connect must run first, because it resolves the configured
 * root to a full path. The other public methods check the configuration before doing anything. All
 * paths come from GetFilename, and DeleteFile then prunes any folders left empty.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.Vault.Database;
using Jalsavo.Vault.Database.Configurations;
using Jalsavo.Vault.Database.Contracts;
using Jalsavo.Vault.Database.Exceptions;
using Jalsavo.Vault.Database.Helpers;

namespace Database.Files.Disk;

public class DiskStorageService : IMeasurementsFileStorageService
{

    private DiskStorageConfiguration _configuration;

    private string _storagePath;
    
    
    public Task Connect(IFileStorageConfiguration configuration)
    {
        _configuration = configuration as DiskStorageConfiguration;

        _storagePath = Path.GetFullPath(_configuration!.StoragePath);
        
        return Task.CompletedTask;
    }

    
    public Task Disconnect()
    {
        return Task.CompletedTask;
    }
    
    
    private string GetFilename(string vaultId, string identifier, bool create)
    {
        // The first four characters of the identifier become nested folders. For example,
        // identifier "abcd12" in vault "v1" maps to root/v1/a/b/c/d/abcd12. An identifier shorter
        // than four characters throws when indexed.
        string directoryPath = Path.Combine(_storagePath, vaultId, identifier[0].ToString(), identifier[1].ToString(), identifier[2].ToString(), identifier[3].ToString());
        string path = Path.Combine(directoryPath, identifier);

        // The path is normalised before the check, so ".." segments in vaultId or identifier
        // cannot climb above the root.
        if (!IsInsideStoragePath(Path.GetFullPath(path)))
        {
            throw new ArgumentException("The file path lies outside of the storage path.", nameof(identifier));
        }
            
        // Only StoreFile asks for folder creation.
        if (create && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
            
        return path;
    }


    private bool IsInsideStoragePath(string fullPath)
    {
        // The trailing separator keeps a sibling such as "/data/store2" from matching a root of
        // "/data/store".
        string root = Path.TrimEndingDirectorySeparator(_storagePath) + Path.DirectorySeparatorChar;
        return fullPath.StartsWith(root, StringComparison.Ordinal);
    }


    public async Task<(PersistedFileInfo, bool)> StoreFile(string vaultId, byte[] data, string mimeType)
    {
        ExceptionHelper.ExpectNotNull<UninitializedVaultServiceException>(_configuration, "Tried to store a file to an unconnected disk storage.");

        string calculatedHash = HashHelpers.ComputeSha256Hash(data);

        PersistedFileInfo info = new PersistedFileInfo()
        {
            Identifier = calculatedHash,
            MimeType = mimeType,
            Hash = new HashData()
            {
                Algorithm = HashAlgorithms.Sha256,
                Hash = calculatedHash
            }        
        };
        
        string path = GetFilename(vaultId, info.Identifier, true);
        
        // Identical content maps to the same path, so an existing file is left as it is and
        // reported through the returned flag.
        bool fileExists = File.Exists(path);

        if (!fileExists)
        {
            await File.WriteAllBytesAsync(path, data);
        }
        
        return (info, fileExists);        
    }


    public async Task<byte[]> LoadFile(string vaultId, string identifier, HashData hashCheck  = null)
    {
        ExceptionHelper.ExpectNotNull<UninitializedVaultServiceException>(_configuration, "Tried to load a file from an unconnected disk storage.");

        string path = GetFilename(vaultId, identifier, false);
        
        try
        {
            byte[] data = await File.ReadAllBytesAsync(path);

            // A null hashCheck skips verification, and only the hash string is compared.
            if (hashCheck != null && hashCheck.Hash != HashHelpers.ComputeSha256Hash(data))
            {
                throw new VaultException($"The hash of {path} does not match the stored hash.");
            }

            return data;
        }
        catch (IOException ex)
        {
            // Missing files or folders surface here and are wrapped together with the resolved
            // path.
            throw new VaultFileNotFoundException(path, "Unable to load file.", ex);
        }
    }


    public Task DeleteFile(string vaultId, string identifier)
    {
        ExceptionHelper.ExpectNotNull<UninitializedVaultServiceException>(_configuration, "Tried to load a file from an unconnected disk storage.");

        string path = GetFilename(vaultId, identifier, false);

        if (File.Exists(path))
        {
            File.Delete(path);
        }
        
        // The parent folder is pruned even when no file was found.
        RemoveEmptyFolders(Path.Combine(path, ".."));

        return Task.CompletedTask;
    }

    
    private void RemoveEmptyFolders(string path)
    {
        path = Path.GetFullPath(path);
        
        if (!Directory.Exists(path)) return;
        if (Directory.GetFiles(path).Length + Directory.GetDirectories(path).Length > 0) return;

        // The walk ends at the storage root, so the root itself is kept.
        if (path.Length <= _storagePath.Length)
        {
            return;
        }
        
        Directory.Delete(path);
        // Walks upward, so deleting root/v1/a/b/c/d/abcd12 can remove d, c, b, a and v1 in turn as
        // each becomes empty.
        RemoveEmptyFolders(Path.Combine(path, ".."));
    }
    
    
}
