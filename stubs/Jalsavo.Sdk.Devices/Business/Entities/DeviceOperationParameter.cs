// Stand-in for Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter of the maker's device SDK: one named
// argument of a connection, command or measurement.
namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>A named argument of a connection, command or measurement (for example "state" = true).</summary>
public sealed record DeviceOperationParameter
{
    #region Properties

    /// <summary>The argument's name.</summary>
    public string Key { get; init; } = string.Empty;

    /// <summary>The argument's value.</summary>
    public object? Value { get; init; }

    #endregion
}
