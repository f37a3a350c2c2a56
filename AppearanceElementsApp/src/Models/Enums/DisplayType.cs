/*
 * Display kinds with no Unknown entry, so Aesthetix is zero and the default.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum DisplayType
{
	Aesthetix,
	Available,
	IdInline,
	IdMini,
	IdMock,
	SelectType,
	Tams
}
