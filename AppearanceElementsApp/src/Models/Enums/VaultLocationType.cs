/*
 * Vault location kinds, Internal, Local or Remote, with Unknown as the zero default.
 */
namespace AppearanceElementsApp.Models.Enums;

public enum VaultLocationType
{
	Unknown,

	Internal,
	Local,
	Remote,
}
