namespace PdfExport.Attributes;

/// <summary>
/// Puts a property of the report's general information on the cover page, under a section heading.
/// </summary>
/// <param name="section">The cover section the value is listed in (e.g. "General", "Company").</param>
/// <param name="name">The label of the value.</param>
[AttributeUsage(AttributeTargets.Property)]
public class PdfCoverAttribute(string section, string name) : NamedAttribute(name)
{
    #region Properties

    /// <summary>The cover section the value is listed in.</summary>
    public string Section { get; } = section;

    #endregion
}
