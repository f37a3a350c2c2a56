/*
 * Pairs an OverlayLineColour value with the brush that draws it and its display name.
 */
using System.Windows.Media;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Business.Factories
{
    public sealed record OverlayLineColourOption(
        OverlayLineColour Value,
        Brush             Brush,
        string            Name
    );
}
