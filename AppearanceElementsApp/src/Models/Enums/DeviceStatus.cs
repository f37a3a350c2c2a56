/*
 * Device states where Online is the zero default, while Unknown has value 4.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum DeviceStatus
{
	Online,
	Offline,
	Warning,
	Error,
	Unknown,
	Refreshing
}
