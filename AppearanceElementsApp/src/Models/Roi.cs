/*
 * Sealed internal subclasses that add nothing of their own, exposing four Aesthetix model types
 * under the Models namespace.
 */
namespace AppearanceElementsApp.Models;

internal sealed class BloomData : AppearanceElementsApp.Models.Aesthetix.BloomData
{
}
internal sealed class DrillData : AppearanceElementsApp.Models.Aesthetix.DrillData
{
}
internal sealed class MicroPeaksData : AppearanceElementsApp.Models.Aesthetix.MicroPeaksData
{
}
internal sealed class Circle : AppearanceElementsApp.Models.Aesthetix.Circle
{
}
