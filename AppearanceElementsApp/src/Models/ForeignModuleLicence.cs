/*
 * Record pairing the names a licence was issued for with a connected device.
 */
namespace AppearanceElementsApp.Models;

public record ForeignModuleLicence(IReadOnlyList<string> IssuedFor, string ConnectedDevice);
