namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// A hash of some data and the algorithm that computed it.
/// </summary>
public record HashData
{
    #region Properties

    /// <summary>The algorithm that computed <see cref="Hash"/>.</summary>
    public HashAlgorithms Algorithm { get; set; }

    /// <summary>The hash as a lower-case hex string.</summary>
    public string Hash { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="HashData"/>.
/// </summary>
public record HashDataGenericDto
{
    #region Properties

    /// <inheritdoc cref="HashData.Algorithm"/>
    public HashAlgorithms Algorithm { get; set; }

    /// <inheritdoc cref="HashData.Hash"/>
    public string Hash { get; set; }

    #endregion
}
