// Stand-in for the image properties of a TAMS device in the maker's device SDK (TamsCommunication.TamsImageProperties):
// the size of the live frames.
namespace Jalsavo.Sdk.Devices.Tams.Entities;

/// <summary>The size of a TAMS device's live frames (8-bit grey, row by row).</summary>
public sealed class TamsImageProperties
{
    /// <summary>Width of a frame [px].</summary>
    public int ImageWidth { get; init; }

    /// <summary>Height of a frame [px].</summary>
    public int ImageHeight { get; init; }
}
