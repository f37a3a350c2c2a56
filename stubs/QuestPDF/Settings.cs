// Stand-in for QuestPDF.Settings of the QuestPDF library: the licence the document generation runs under.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>
/// Library-wide settings.
/// </summary>
public static class Settings
{
    #region Properties

    /// <summary>The licence the caller declares for the documents it generates.</summary>
    public static LicenseType? License { get; set; }

    #endregion
}
