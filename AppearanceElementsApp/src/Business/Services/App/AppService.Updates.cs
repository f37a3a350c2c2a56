namespace AppearanceElementsApp.Business.Services.App;

public partial class AppService
{
    #region Update check results

    /// <summary>
    /// Raised whenever an update check (the one at start or the scheduled <c>CheckUpdateJob</c>) has fetched the
    /// version information, on the thread that ran the check.
    /// </summary>
    public event EventHandler<AppVersionInfo>? VersionInformationChecked;

    /// <summary>The version information of the last update check, or null while none has finished.</summary>
    public AppVersionInfo? LastVersionInformation => _versionInfo;

    #endregion
}
