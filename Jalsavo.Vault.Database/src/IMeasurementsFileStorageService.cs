/*
 * Contract for storing files per vault as byte arrays: Connect takes the storage configuration,
 * StoreFile returns the file's PersistedFileInfo together with a flag, and LoadFile accepts an
 * optional HashData to check.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.Vault.Database.Configurations;
using Jalsavo.Vault.Database.Contracts;

namespace Jalsavo.Vault.Database;

/// <summary>
/// A service class that stores files.
/// </summary>
public interface IMeasurementsFileStorageService
{
    Task Connect(IFileStorageConfiguration configuration);
    Task Disconnect();
    
    Task<(PersistedFileInfo, bool)> StoreFile(string vaultId, byte[] data, string mimeType);
    Task<byte[]> LoadFile(string vaultId, string identifier, HashData? hashCheck = null);

    Task DeleteFile(string vaultId, string identifier);
}
