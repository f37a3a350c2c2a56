namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Base of every entity stored in a vault: its own identifier, a version and the identifier it has at its source.
/// </summary>
public abstract record Identifiable : IIdentifiable
{
    #region Properties

    /// <summary>The identifier given by the vault.</summary>
    public string Identifier { get; set; }

    /// <summary>The version of the entity.</summary>
    public int? Version { get; set; }

    /// <summary>The identifier at the source (device, file, other vault).</summary>
    public string SourceIdentifier { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="Identifiable"/>.
/// </summary>
public record IdentifiableGenericDto : IIdentifiable
{
    #region Properties

    /// <inheritdoc cref="Identifiable.Identifier"/>
    public string Identifier { get; set; }

    /// <inheritdoc cref="Identifiable.Version"/>
    public int? Version { get; set; }

    /// <inheritdoc cref="Identifiable.SourceIdentifier"/>
    public string SourceIdentifier { get; set; }

    #endregion
}
