namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// Byte encoding the rendered CSV is written in.
/// </summary>
public enum CsvFileEncoding
{
	/// <summary>UTF-8 with the byte-order-mark prefix (<c>EF BB BF</c>).</summary>
	Utf8Bom = 1,

	/// <summary>UTF-8 without the byte-order-mark prefix.</summary>
	Utf8 = 0,
}
