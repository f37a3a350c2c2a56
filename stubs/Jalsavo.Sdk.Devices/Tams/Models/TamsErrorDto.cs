// Stand-in for Jalsavo.Sdk.Devices.Tams.Models.TamsErrorDto of the maker's device SDK: an error a TAMS device reported
// for one metric.
using Jalsavo.Sdk.Devices.Models.Base;

namespace Jalsavo.Sdk.Devices.Tams.Models;

/// <summary>An error a TAMS device reported for one metric.</summary>
public sealed class TamsErrorDto : ErrorDtoBase;
