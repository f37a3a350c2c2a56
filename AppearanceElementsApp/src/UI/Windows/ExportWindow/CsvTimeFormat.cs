namespace AppearanceElementsApp.UI.Windows.ExportWindow;

/// <summary>
/// The time convention applied to date/time values in the rendered CSV.
/// </summary>
public enum CsvTimeFormat
{
	/// <summary>ISO-8601 in UTC.</summary>
	Iso8601Utc,

	/// <summary>ISO-8601 in the local time zone with its offset suffix.</summary>
	Iso8601Local,
}
