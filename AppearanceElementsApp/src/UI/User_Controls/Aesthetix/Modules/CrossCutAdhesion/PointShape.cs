namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;

/// <summary>
/// A selection of chart symbols to visualize the crosscut tape results.
/// </summary>
public enum PointShape
{
    /// <summary>
    /// Ellipse is zero, so it is the shape a default value selects.
    /// </summary>
    Ellipse,
    Square,
    Corner,
    Cross
}
