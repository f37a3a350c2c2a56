// Stand-in for QuestPDF.Infrastructure.LicenseType of the QuestPDF library.
namespace QuestPDF.Infrastructure;

/// <summary>The licence a caller declares in <see cref="QuestPDF.Settings.License"/>.</summary>
public enum LicenseType
{
    /// <summary>The free community licence.</summary>
    Community
}
