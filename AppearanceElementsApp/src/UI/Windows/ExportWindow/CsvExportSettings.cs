/*
 * Holds the user's export choices for CSV and PDF, plus the last selected tab.
 * CreateCultureDefaults builds a starting set from the current culture, while a plain `new` keeps
 * the property initializers, so the two differ in time format.
 */
using System.Globalization;

namespace AppearanceElementsApp.UI.Windows.ExportWindow;

public class CsvExportSettings
{
	/// <summary>
	/// Defaults for a new export: delimiter and decimal separator follow the current
	/// culture; encoding, time format and attachments are fixed.
	/// </summary>
	public static CsvExportSettings CreateCultureDefaults()
	{
		var listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
		var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		// The list separator maps ";" to Semicolon, "\t" to Tab and anything else, such as "," or
		// "|", to Comma. A decimal separator of "," gives Comma, and every other value gives
		// Point.
		return new CsvExportSettings
		{
			Delimiter = listSeparator switch
			{
				";" => CsvDelimiter.Semicolon,
				"\t" => CsvDelimiter.Tab,
				_ => CsvDelimiter.Comma,
			},
			DecimalSeparator = decimalSeparator == ","
				? CsvDecimalSeparator.Comma
				: CsvDecimalSeparator.Point,
			FileEncoding = CsvFileEncoding.Utf8Bom,
			TimeFormat = CsvTimeFormat.Iso8601Utc,
			ExportWithAttachments = false,
		};
	}

	public CsvDelimiter Delimiter { get; set; }
	/// <summary>
	/// Iso8601Local applies only to instances not built by CreateCultureDefaults, which sets
	/// Iso8601Utc.
	/// </summary>
	public CsvTimeFormat TimeFormat { get; set; } = CsvTimeFormat.Iso8601Local;
	public CsvDecimalSeparator DecimalSeparator { get; set; }
	public CsvFileEncoding FileEncoding { get; set; } = CsvFileEncoding.Utf8Bom;
	public bool ExportWithAttachments { get; set; }
	public ConfigurationType LastSelectedTab { get; set; } = ConfigurationType.Raa;
	public PdfMetricSelection PdfMetricSelection { get; set; }
}
