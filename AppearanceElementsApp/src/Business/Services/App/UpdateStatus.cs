namespace AppearanceElementsApp.Business.Services.App
{
    /// <summary>
    /// Status of the remote version
    /// </summary>
    public enum UpdateStatus
    {
        /// <summary>
        /// Unknown
        /// </summary>
        RemoteStatusUnknown = 0,

        /// <summary>
        /// App is up to date
        /// </summary>
        AppIsUpToDate = 1,

        /// <summary>
        /// Update is available
        /// </summary>
        UpdateAvailable = 2,

        /// <summary>
        /// Other name of <see cref="UpdateAvailable"/>
        /// </summary>
        Available = UpdateAvailable,

        /// <summary>
        /// Other name of <see cref="AppIsUpToDate"/>
        /// </summary>
        UpToDate = AppIsUpToDate
    }
}
