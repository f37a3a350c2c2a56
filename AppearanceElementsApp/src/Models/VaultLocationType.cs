namespace AppearanceElementsApp.Models
{
    /// <summary>
    /// Vault location type
    /// </summary>
    public enum VaultLocationType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Internal used for local storage
        /// </summary>
        Internal = 1,

        /// <summary>
        /// Local disk
        /// </summary>
        Local = 2,

        /// <summary>
        /// Remote Server
        /// </summary>
        Remote = 3
    }
}
