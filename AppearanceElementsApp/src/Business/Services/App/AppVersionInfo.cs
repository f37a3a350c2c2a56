using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Updating;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Info relating to the version of the launched application.
/// </summary>
public record AppVersionInfo {
    /// <summary>
    /// Gets the version details of the current application.
    /// </summary>
    public required ReleaseVersionInfo CurrentVersion { get; init; }

    /// <summary>
    /// Gets the latest available version info from the production server.
    /// </summary>
    public ReleaseVersionInfo? RemoteVersion { get; init; }

    /// <summary>
    /// Gets a value indicating whether the application has any available updates.
    /// </summary>
    public UpdateStatus UpdateStatus { get; init; }

    /// <summary>
    /// Gets a value indicating whether the application is running on a development machine.
    /// </summary>
    public bool IsDevMachine { get; init; } = true;
}
