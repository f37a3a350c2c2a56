namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// Decimal separator used by the rendered CSV.
/// </summary>
public enum CsvDecimalSeparator
{
	/// <summary>Use <c>.</c> as the decimal separator.</summary>
	Dot,

	/// <summary>Use <c>,</c> as the decimal separator.</summary>
	Comma,

	/// <summary>Other name of <see cref="Dot"/>.</summary>
	Point = Dot,
}
