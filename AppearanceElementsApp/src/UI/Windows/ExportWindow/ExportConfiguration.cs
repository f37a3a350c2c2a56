/*
 * Each record describes one export format and passes its save-dialog filter string up to the base
 * record, so a caller can read FileFilter without knowing which format it holds.
 */
namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// FileFilter uses the Windows file dialog form "label|pattern".
/// </summary>
public record ExportConfiguration(string FileFilter);

public record CsvConfiguration(
	bool ExportWithAttachments,
	CsvDelimiter Delimiter,
	CsvTimeFormat TimeFormat,
	CsvDecimalSeparator DecimalSeparator,
	CsvFileEncoding FileEncoding) : ExportConfiguration("CSV File (*.csv)|*.csv");

/// <summary>
/// MetricSelection falls back to AllMetrics when the caller omits it.
/// </summary>
public record PdfConfiguration(
	bool ExportWithAttachments,
	string CompanyName,
	string CompanyAddress,
	PdfMetricSelection MetricSelection = PdfMetricSelection.AllMetrics
) : ExportConfiguration("PDF File (*.pdf)|*.pdf");

public record XyzConfiguration() : ExportConfiguration("Heightmap XYZ File (*.xyz)|*.xyz");

public record RaaConfiguration() : ExportConfiguration("Jalsavo Appearance Archive File (*.raa)|*.raa");
