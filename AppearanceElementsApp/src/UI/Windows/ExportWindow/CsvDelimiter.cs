namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// Field delimiter used by the rendered CSV.
/// </summary>
public enum CsvDelimiter
{
	/// <summary><c>;</c></summary>
	Semicolon,

	/// <summary>Tab.</summary>
	Tab,

	/// <summary><c>,</c></summary>
	Comma,
}
