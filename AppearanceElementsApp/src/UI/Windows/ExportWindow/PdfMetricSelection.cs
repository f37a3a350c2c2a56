namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// Which metric columns the PDF export emits.
/// </summary>
public enum PdfMetricSelection
{
	/// <summary>Every metric column.</summary>
	AllMetrics,

	/// <summary>Only the metrics shown in the table.</summary>
	TableMetrics,
}
