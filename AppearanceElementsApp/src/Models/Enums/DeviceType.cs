/*
 * Kinds of device, with Unknown as the zero default ahead of each named type.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum DeviceType
{
	Unknown,

	Aesthetix,
	IdInline,
	IdMini,
	IdMock,
	Optimap,
	Tams
}
