// Stand-in for Jalsavo.Sdk.Devices.Business.Converters.IMeasurementResultConverter<TResult> of the maker's device SDK:
// converts between a stored measurement (meta + component tree) and a result object.
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace Jalsavo.Sdk.Devices.Business.Converters;

/// <summary>Converts between a stored measurement (meta + component tree) and a result object.</summary>
/// <typeparam name="TResult">The result type.</typeparam>
public interface IMeasurementResultConverter<TResult>
{
    #region Methods

    /// <summary>Makes a result from a measurement's meta and components.</summary>
    /// <param name="meta">The measurement's meta.</param>
    /// <param name="component">The measurement's root component.</param>
    /// <param name="asDeepCopy">True to convert the files (images, maps) too, giving a full copy.</param>
    /// <returns>The result, or null when the measurement cannot be read.</returns>
    TResult? ConvertToResult(MeasurementMeta meta, MeasurementComponent component, bool asDeepCopy = true);

    /// <summary>Fills an existing result from a measurement's meta and components (files included).</summary>
    void ConvertToResult(MeasurementMeta meta, MeasurementComponent component, TResult resultIn);

    /// <summary>Makes the meta of a result.</summary>
    MeasurementMeta ConvertToMeasurementMeta(TResult result);

    /// <summary>Makes the component tree of a result.</summary>
    MeasurementComponent ConvertToMeasurementComponent(TResult result);

    /// <summary>Fills a result from a component tree.</summary>
    /// <param name="measurementComponent">The root component.</param>
    /// <param name="result">The result to fill.</param>
    /// <param name="includingMeta">True to fill the meta values too when the tree holds them.</param>
    /// <param name="includeFiles">True to fill the files (images, maps) too.</param>
    /// <returns>False when the tree has no components.</returns>
    bool PopulateResultFromMeasurementComponents(MeasurementComponent measurementComponent, TResult result,
        bool includingMeta = false, bool includeFiles = true);

    /// <summary>Fills the files (images, maps) of an already converted result from its component tree.</summary>
    void ConvertFiles(MeasurementComponent measurementComponent, TResult result) =>
        PopulateResultFromMeasurementComponents(measurementComponent, result, false, true);

    #endregion
}
