namespace Jalsavo.Vault.Database.Configurations;

/// <summary>
/// Marks the settings a file storage service is connected with
/// (see <see cref="IMeasurementsFileStorageService.Connect"/>); each storage has its own kind.
/// </summary>
public interface IFileStorageConfiguration
{
}
