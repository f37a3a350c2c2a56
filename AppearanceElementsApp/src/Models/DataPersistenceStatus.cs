namespace AppearanceElementsApp.Models
{
    /// <summary>
    /// Data persistence status
    /// </summary>
    public enum DataPersistenceStatus
    {
        /// <summary>
        /// Unknown status
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Volatile means the data is not persisted to disk
        /// </summary>
        Volatile = 1,

        /// <summary>
        /// Still processing
        /// </summary>
        InProgress = 2,

        /// <summary>
        /// Data persisted on local disk
        /// </summary>
        Local = 3,

        /// <summary>
        /// Data persisted on a remote server
        /// </summary>
        Remote = 4,

        /// <summary>
        /// Unable to process
        /// </summary>
        Error = 5,

        /// <summary>
        /// Waiting to be processed
        /// </summary>
        InQueue = 6,

        /// <summary>
        /// Data written to an export file
        /// </summary>
        Exported = 7,

        /// <summary>
        /// Data unchanged since it was loaded
        /// </summary>
        Clean = 8
    }
}
