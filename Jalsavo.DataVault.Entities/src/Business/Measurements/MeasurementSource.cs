namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// The device and place a measurement comes from.
/// </summary>
public record MeasurementSource : IMeasurementSource
{
    #region Properties

    /// <summary>The identifier (serial number) of the device.</summary>
    public string DeviceIdentifier { get; set; }

    /// <summary>The name of the place.</summary>
    public string LocationName { get; set; }

    /// <summary>The latitude of the place.</summary>
    public string Latitude { get; set; }

    /// <summary>The longitude of the place.</summary>
    public string Longitude { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="MeasurementSource"/>.
/// </summary>
public record MeasurementSourceGenericDto : IMeasurementSource
{
    #region Properties

    /// <inheritdoc cref="MeasurementSource.DeviceIdentifier"/>
    public string DeviceIdentifier { get; set; }

    /// <inheritdoc cref="MeasurementSource.LocationName"/>
    public string LocationName { get; set; }

    /// <inheritdoc cref="MeasurementSource.Latitude"/>
    public string Latitude { get; set; }

    /// <inheritdoc cref="MeasurementSource.Longitude"/>
    public string Longitude { get; set; }

    #endregion
}
