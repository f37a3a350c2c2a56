namespace PdfExport;

/// <summary>
/// Identifier is matched against a component's Name; Name is the label printed in the table.
/// </summary>
public record PdfData(string Identifier, string Name, string? Unit = null, int? Index = null)
{
    /// <summary>
    /// A metric read from one entry of a list value (e.g. the 10° entry of the sparkle density list), without a unit:
    /// <paramref name="colorDataIndex"/> is that entry's <see cref="Index"/>.
    /// </summary>
    public PdfData(string identifier, string name, int? colorDataIndex) : this(identifier, name, null, colorDataIndex)
    {
    }
}
