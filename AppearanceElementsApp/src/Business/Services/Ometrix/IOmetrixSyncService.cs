using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Services.Ometrix;

/// <summary>
/// Backend service that pushes local measurement measurements to the cloud
/// any time internet becomes available, regardless of which UI is open.
/// </summary>
public interface IOmetrixSyncService
{
    /// <summary>
    /// The result may be null, and callers must handle that.
    /// </summary>
    Task<string?> EnsureFamilySynced(OmetrixSyncFamily family);
    Task<bool> StopAndDrain(TimeSpan timeout);
    void Initialize();
}

/// <summary>
/// Aesthetix is zero, so a default-initialised family is Aesthetix.
/// </summary>
public enum OmetrixSyncFamily
{
    Aesthetix,
    Tams,
}
