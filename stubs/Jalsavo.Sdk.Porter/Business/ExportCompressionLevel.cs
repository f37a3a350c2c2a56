// Stand-in for Jalsavo.Sdk.Porter.Business.ExportCompressionLevel of the maker's porter SDK:
// how hard an export (RAE/RAA) is compressed.
namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// The compression level of an exported file, from the fastest to the smallest.
/// </summary>
public enum ExportCompressionLevel
{
    /// <summary>Compress as fast as possible.</summary>
    HighSpeed,

    /// <summary>Balance speed and size.</summary>
    Balanced,

    /// <summary>Make the file as small as possible.</summary>
    SmallFilesize,

    /// <summary>High level.</summary>
    High
}
