using System.Diagnostics.CodeAnalysis;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace AppearanceElementsApp.Business.Services.Vault;

/// <summary>
/// A measurement file in <see cref="VaultId"/> was changed or removed.
/// </summary>
/// <remarks>
/// A <see cref="VaultMeasurementChangeKind.Changed"/> notification carries the measurement's
/// metadata; a <see cref="VaultMeasurementChangeKind.Removed"/> notification carries only the
/// identifiers.
/// </remarks>
public sealed record VaultMeasurementsChangedEventArgs
{
    /// <summary>The identifier of the Vault the file changed in.</summary>
    public required string VaultId { get; init; }

    /// <summary>What happened to the file.</summary>
    public required VaultMeasurementChangeKind Kind { get; init; }

    /// <summary>
    /// The changed measurement's metadata. <see langword="null"/> for a
    /// <see cref="VaultMeasurementChangeKind.Removed"/>.
    /// </summary>
    public MeasurementMeta? Meta { get; init; }

    /// <inheritdoc cref="MeasurementMeta.Name" />
    public string? MeasurementIdentifier { get; init; }
    /// <inheritdoc cref="MeasurementMeta.ModuleIdentifier" />
    public string? ModuleId { get; init; }
}
