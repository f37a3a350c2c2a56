using QuestPDF.Infrastructure;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// What a CSV export of the ID table writes besides the table. The delimiter, decimal separator, time format and
/// encoding are the ones the export window saved last (<see cref="Business.Services.CsvExportSettingsService"/>).
/// </summary>
public sealed class CsvOptions
{
    #region Properties

    /// <summary>Whether the camera pictures are written next to the CSV file.</summary>
    public bool ExportWithAttachments { get; init; }

    /// <summary>
    /// The quality the pictures are asked for. The CSV export writes them losslessly (PNG), which meets every
    /// quality.
    /// </summary>
    public ImageCompressionQuality Quality { get; init; } = ImageCompressionQuality.Medium;

    #endregion
}
