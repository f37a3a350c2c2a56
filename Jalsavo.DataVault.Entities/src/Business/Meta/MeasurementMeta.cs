using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Meta;

/// <summary>
/// The searchable description of a stored measurement (names, project, batch, tags, time), kept apart from its
/// component tree and pointing to it through <see cref="MeasurementIdentifier"/>.
/// </summary>
public record MeasurementMeta : Identifiable, IMeasurementMeta
{
    #region Properties

    /// <summary>The identifier of the measurement component this meta describes.</summary>
    public string MeasurementIdentifier { get; set; }

    /// <summary>The module that took the measurement.</summary>
    public string ModuleIdentifier { get; set; }

    /// <summary>The type of the measurement's root component.</summary>
    public MeasurementTypes? MeasurementType { get; set; }

    /// <summary>When the measurement was stored.</summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>When the measurement was taken at its source.</summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>The index of the measurement in its series.</summary>
    public int? Index { get; set; }

    /// <summary>The name of the measurement.</summary>
    public string Name { get; set; }

    /// <summary>The project.</summary>
    public string Project { get; set; }

    /// <summary>The batch.</summary>
    public string Batch { get; set; }

    /// <summary>The customer.</summary>
    public string Customer { get; set; }

    /// <summary>Free comments.</summary>
    public string Comments { get; set; }

    /// <summary>Tags.</summary>
    public string[] Tags { get; set; }

    /// <summary>Text the full-text search looks into.</summary>
    public string SearchableText { get; set; }

    /// <summary>The display name of the module behind <see cref="ModuleIdentifier"/>, filled in by the viewers that list metas.</summary>
    public string ModuleName { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="MeasurementMeta"/>.
/// </summary>
public record MeasurementMetaGenericDto : IdentifiableGenericDto, IMeasurementMeta
{
    #region Properties

    /// <inheritdoc cref="MeasurementMeta.MeasurementIdentifier"/>
    public string MeasurementIdentifier { get; set; }

    /// <inheritdoc cref="MeasurementMeta.ModuleIdentifier"/>
    public string ModuleIdentifier { get; set; }

    /// <inheritdoc cref="MeasurementMeta.MeasurementType"/>
    public MeasurementTypes? MeasurementType { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Timestamp"/>
    public DateTimeOffset? Timestamp { get; set; }

    /// <inheritdoc cref="MeasurementMeta.SourceTimestamp"/>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Index"/>
    public int? Index { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Name"/>
    public string Name { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Project"/>
    public string Project { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Batch"/>
    public string Batch { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Customer"/>
    public string Customer { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Comments"/>
    public string Comments { get; set; }

    /// <inheritdoc cref="MeasurementMeta.Tags"/>
    public string[] Tags { get; set; }

    /// <inheritdoc cref="MeasurementMeta.SearchableText"/>
    public string SearchableText { get; set; }

    #endregion
}
