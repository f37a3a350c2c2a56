using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// How <see cref="RaeFileExporter"/> writes an RAE file.
/// </summary>
public record RaeBinaryExportOptions
{
    #region Properties

    /// <summary>The language (culture name, e.g. "en-US") the export is made in; written into the file's header.</summary>
    public string Language { get; init; } = "en-US";

    /// <summary>Whether the bytes of the measurements' files go into the file; without them only references remain.</summary>
    public bool IncludeFiles { get; init; }

    /// <summary>How hard the file is compressed.</summary>
    public ExportCompressionLevel CompressionLevel { get; init; }

    #endregion
}
