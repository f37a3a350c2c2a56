using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// On-disk shape of the per-user settings file.
/// </summary>
public class UserSettingsFile
{
    /// <summary>
    /// A new instance starts at version 1 with an empty user list.
    /// </summary>
    public int Version { get; set; } = 1;
    public List<User> Users { get; set; } = [];
}
