// Stand-in for Jalsavo.Sdk.Devices.Aesthetix.Business.HardwareLicenceStore of the maker's device SDK: the store of the
// Halcon hardware licence the Aesthetix kernel starts with. The licence service cannot be had, so this store never
// holds a licence and never downloads one: the licence check stays in force.
namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

/// <summary>
/// The Aesthetix kernel's hardware licence store. It holds no licence: <see cref="HasLicence"/> is always false and
/// <see cref="Refresh"/> always fails, so the kernel is left to find an installed licence itself.
/// </summary>
public sealed class HardwareLicenceStore
{
    #region Fields

    private string? _installationRoot;

    #endregion

    #region Properties

    /// <summary>False: no valid hardware licence is stored.</summary>
    public bool HasLicence => false;

    /// <summary>The stored licence file; none is stored.</summary>
    public string? LicenceFile => null;

    /// <summary>The folder the store keeps licences in.</summary>
    public string LicenceDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Jalsavo Instruments Ltd", "HardwareLicences");

    /// <summary>The Halcon installation the store was seeded from, if any.</summary>
    internal string? InstallationRoot => _installationRoot;

    #endregion

    #region Methods

    /// <summary>
    /// Notes the Halcon installation. Nothing is copied from it: a licence found there is not validated by this store.
    /// </summary>
    public void SeedFromInstallation(string halconRoot)
    {
        _installationRoot = halconRoot;
    }

    /// <summary>Waits for a running refresh; none is ever running.</summary>
    public Task WaitForRefresh(TimeSpan timeout) => Task.CompletedTask;

    /// <summary>Asks for the current licence; no licence service is reachable, so no licence is obtained.</summary>
    /// <returns>False: no valid licence was obtained.</returns>
    public Task<bool> Refresh() => Task.FromResult(false);

    #endregion
}
