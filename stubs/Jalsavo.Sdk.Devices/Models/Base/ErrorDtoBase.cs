// Part of the stand-in for the maker's device SDK (Jalsavo.Sdk.Devices.Models.Base): what the TAMS and Aesthetix error
// DTOs share.
namespace Jalsavo.Sdk.Devices.Models.Base;

/// <summary>An error a device reported for one metric.</summary>
public abstract class ErrorDtoBase
{
    #region Properties

    /// <summary>The metric the error belongs to.</summary>
    public string? ErrorMetricId { get; set; }

    /// <summary>The device's error code.</summary>
    public int ErrorCode { get; set; }

    /// <summary>The device's error message.</summary>
    public string? ErrorMessage { get; set; }

    #endregion
}
