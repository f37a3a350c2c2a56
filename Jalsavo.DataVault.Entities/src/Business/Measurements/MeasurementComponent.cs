using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// One node of a measurement: a composite of child components, a single value, a file, …
/// </summary>
public record MeasurementComponent : Identifiable, IMeasurementComponent<MeasurementComponent>
{
    #region Properties

    /// <summary>What kind of node this is.</summary>
    public MeasurementTypes Type { get; set; }

    /// <summary>The name of the node (usually the metric or file name).</summary>
    public string Name { get; set; }

    /// <summary>When the component was stored.</summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>When the component was measured at its source.</summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>The data of the node (value, file, file reference), if any.</summary>
    public IMeasurementData Data { get; set; }

    /// <summary>Unit, accuracy and environment of the data.</summary>
    public IMetadata<MeasurementComponent> Metadata { get; set; }

    /// <summary>The device and place the measurement comes from.</summary>
    public IMeasurementSource Source { get; set; }

    /// <summary>The child components.</summary>
    public List<MeasurementComponent> Components { get; set; }

    /// <summary>The signature given at the source.</summary>
    public string SourceSignature { get; set; }

    /// <summary>The signature of the stored component.</summary>
    public string Signature { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="MeasurementComponent"/>.
/// </summary>
public record MeasurementComponentGenericDto : IdentifiableGenericDto, IMeasurementComponentDto<MeasurementComponentGenericDto>
{
    #region Properties

    /// <inheritdoc cref="MeasurementComponent.Type"/>
    public MeasurementTypes Type { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Name"/>
    public string Name { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Timestamp"/>
    public DateTimeOffset? Timestamp { get; set; }

    /// <inheritdoc cref="MeasurementComponent.SourceTimestamp"/>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Data"/>
    public IMeasurementData Data { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Metadata"/>
    public IMetadata<MeasurementComponentGenericDto> Metadata { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Source"/>
    public IMeasurementSource Source { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Components"/>
    public List<MeasurementComponentGenericDto> Components { get; set; }

    /// <inheritdoc cref="MeasurementComponent.SourceSignature"/>
    public string SourceSignature { get; set; }

    /// <inheritdoc cref="MeasurementComponent.Signature"/>
    public string Signature { get; set; }

    #endregion
}
