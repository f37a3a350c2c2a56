namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Unit, accuracy and measuring environment of a component's data.
/// </summary>
/// <typeparam name="TComponent">The component type.</typeparam>
public record Metadata<TComponent> : IMetadata<TComponent> where TComponent : IMeasurementComponent<TComponent>
{
    #region Properties

    /// <summary>The unit of the value.</summary>
    public string Unit { get; set; }

    /// <summary>The accuracy of the value.</summary>
    public string Accuracy { get; set; }

    /// <summary>The environment (temperature, humidity, …) measured with the value.</summary>
    public IMeasurementComponent<TComponent> Environment { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="Metadata{TComponent}"/>.
/// </summary>
/// <typeparam name="TComponent">The component DTO type.</typeparam>
public record MetadataGenericDto<TComponent> : IMetadata<TComponent> where TComponent : IMeasurementComponent<TComponent>
{
    #region Properties

    /// <inheritdoc cref="Metadata{TComponent}.Unit"/>
    public string Unit { get; set; }

    /// <inheritdoc cref="Metadata{TComponent}.Accuracy"/>
    public string Accuracy { get; set; }

    /// <inheritdoc cref="Metadata{TComponent}.Environment"/>
    public IMeasurementComponent<TComponent> Environment { get; set; }

    #endregion
}
