// Stand-in for Jalsavo.Sdk.Porter.Result.MessageHasMeasurementDataFlags of the maker's porter SDK: what an imported
// document was found to carry.
namespace Jalsavo.Sdk.Porter.Result;

/// <summary>
/// What a document (a PDF's attachment) carries, as the PDF importer reports it.
/// </summary>
[Flags]
public enum MessageHasMeasurementDataFlags
{
    /// <summary>Nothing found.</summary>
    None = 0,

    /// <summary>The document is an attachment of the PDF.</summary>
    Attachment = 1,

    /// <summary>The attachment is an archive (RAA, a zip of RAE files).</summary>
    Archive = 2,

    /// <summary>The attachment holds measurement files (RAE).</summary>
    MeasurementData = 4
}
