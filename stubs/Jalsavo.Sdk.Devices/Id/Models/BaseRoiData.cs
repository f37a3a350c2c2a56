// Stand-in for Jalsavo.Sdk.Devices.Id.Models.BaseRoiData of the maker's device SDK: the edge, line-spread and
// modulation-transfer curves of each sharpness region of one frame.
namespace Jalsavo.Sdk.Devices.Id.Models;

/// <summary>One region's curve.</summary>
/// <typeparam name="TData">The curve's values.</typeparam>
/// <param name="Data">The curve's values.</param>
public sealed record RoiData<TData>(TData Data);

/// <summary>The curves of each sharpness region of one frame, in region order.</summary>
public sealed class BaseRoiData
{
    #region Properties

    /// <summary>Edge spread: the region's grey values, [line across the region, pixel along the scan].</summary>
    public List<RoiData<double[,]>> RoiEsfDataList { get; } = [];

    /// <summary>Line spread: the derivative of the mean edge profile.</summary>
    public List<RoiData<double[]>> RoiLsfDataList { get; } = [];

    /// <summary>Modulation transfer: the normalised spectrum of the line spread, from zero frequency up.</summary>
    public List<RoiData<double[]>> RoiMtfDataList { get; } = [];

    #endregion
}

/// <summary>A rectangle in image pixels.</summary>
/// <param name="X">Left [px].</param>
/// <param name="Y">Top [px].</param>
/// <param name="Width">Width [px].</param>
/// <param name="Height">Height [px].</param>
public readonly record struct RoiRect(double X, double Y, double Width, double Height);
