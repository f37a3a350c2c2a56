/*
 * Status words where Unknown is zero and None, with value 3, is a separate entry.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum StatusMessage
{
	Unknown,

	Error,
	OK,
	None,
	Yes,
	No,
	Online,
	Offline,
	Connected,
	Disconnected,
	Valid,
	Invalid
}
