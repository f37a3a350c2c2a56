using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

/// <summary>
/// A vault: a named collection of measurements that belongs to an owner.
/// </summary>
public record Vault : Identifiable, IVault
{
    #region Properties

    /// <summary>The owner of the vault (for example "local", "internal" or a device serial number).</summary>
    public string Owner { get; set; }

    /// <summary>The name of the vault.</summary>
    public string Name { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="Vault"/>.
/// </summary>
public record VaultGenericDto : IdentifiableGenericDto, IVault
{
    #region Properties

    /// <inheritdoc cref="Vault.Owner"/>
    public string Owner { get; set; }

    /// <inheritdoc cref="Vault.Name"/>
    public string Name { get; set; }

    #endregion
}
