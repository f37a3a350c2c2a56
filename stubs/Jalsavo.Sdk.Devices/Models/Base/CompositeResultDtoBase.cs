// Part of the stand-in for the maker's device SDK (Jalsavo.Sdk.Devices.Models.Base): what the TAMS, ID and Aesthetix
// result DTOs share (identity, batch, module, index, time, instrument).
using Jalsavo.Sdk.Devices.Business.Attributes;

namespace Jalsavo.Sdk.Devices.Models.Base;

/// <summary>The values every result DTO has.</summary>
public abstract class CompositeResultDtoBase
{
    #region Properties

    /// <summary>The result's identifier at its source.</summary>
    [DbInfo("MStr0005", "SourceIdentifier", true, "generalInfo")]
    public string SourceId { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>The batch.</summary>
    [DbInfo("MStr0001", "Batch", true, "generalInfo")]
    public string? Batch { get; set; }

    /// <summary>The module that measured.</summary>
    [DbInfo("MStr0006", "ModuleIdentifier", true, "generalInfo")]
    public string? ModuleId { get; set; }

    /// <summary>The index of the result in its series.</summary>
    [DbInfo("MInt0001", "Index", true, "generalInfo")]
    public int MeasurementIndex { get; set; }

    /// <summary>When the result was measured.</summary>
    [DbInfo("DT0001", "dateCreated", false, "generalInfo")]
    public DateTime DateCreated { get; set; } = DateTime.Now;

    /// <summary>The serial number of the instrument.</summary>
    [DbInfo("Str0001", "instrumentSn", false, "generalInfo")]
    public string? InstrumentSn { get; set; }

    #endregion
}
