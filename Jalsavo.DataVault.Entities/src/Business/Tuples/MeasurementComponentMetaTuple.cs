using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace Jalsavo.DataVault.Entities.Business.Tuples;

/// <summary>
/// A stored measurement: its meta and its component tree.
/// </summary>
public record MeasurementComponentMetaTuple
{
    #region Properties

    /// <summary>The meta of the measurement.</summary>
    public MeasurementMeta Meta { get; set; }

    /// <summary>The root component of the measurement.</summary>
    public MeasurementComponent Component { get; set; }

    #endregion
}

/// <summary>
/// Generic (transport) form of <see cref="MeasurementComponentMetaTuple"/>.
/// </summary>
public record MeasurementComponentMetaTupleGenericDto
{
    #region Properties

    /// <inheritdoc cref="MeasurementComponentMetaTuple.Meta"/>
    public MeasurementMetaGenericDto Meta { get; set; }

    /// <inheritdoc cref="MeasurementComponentMetaTuple.Component"/>
    public MeasurementComponentGenericDto Component { get; set; }

    #endregion
}
