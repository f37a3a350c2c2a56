/*
 * Export configuration kinds Csv, Xyz, Pdf and Raa, numbered 0 to 3 in that order.
 */
namespace AppearanceElementsApp.UI.Windows.ExportWindow;

public enum ConfigurationType
{
	Csv,
	Xyz,
	Pdf,
	Raa,
}
