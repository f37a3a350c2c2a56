/*
 * Holds the disk folder path used for file storage. Instances come only from the static Configure
 * factory, which stores the path exactly as given.
 */
using Jalsavo.Vault.Database.Configurations;

namespace Database.Files.Disk
{
    public class DiskStorageConfiguration : IFileStorageConfiguration
    {
        public readonly string StoragePath;
        
        
        private DiskStorageConfiguration(string storagePath)
        {
            this.StoragePath = storagePath;
        }
        
        
        public static DiskStorageConfiguration Configure(string storagePath)
        {
            return new DiskStorageConfiguration(storagePath);
        }
        
    }
}
