/*
 * Update check outcomes, where the zero default says the remote status is unknown.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum UpdateStatus
{
	RemoteStatusUnknown,

	AppIsUpToDate,
	UpdateAvailable
}
