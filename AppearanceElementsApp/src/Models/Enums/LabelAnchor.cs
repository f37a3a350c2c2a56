namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// Center is zero, so an anchor that is never set centres the text.
/// </summary>
public enum LabelAnchor
{
    /// <summary>Center the rendered text on the box centre.</summary>
    Center,
    /// <summary>Align the rendered text with the upper-left corner of the box.</summary>
    TopLeft
}
