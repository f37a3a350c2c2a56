/*
 * Data persistence states, with Unknown as the zero default ahead of Volatile through Error.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum DataPersistenceStatus
{
	Unknown,

	Volatile,
	InProgress,
	Local,
	Remote,
	Error
}
