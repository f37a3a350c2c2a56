using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.ControlExpander;

/// <summary>
/// The expander's default look: its own style in Themes/Generic.xaml (header, collapse, expand and
/// pop-out buttons over the content) rather than the plain content control's.
/// </summary>
public partial class ControlExpander
{
    #region Constructors

    /// <summary>
    /// Runs once for the type; without it the expander would keep the base type's style instead of
    /// its own template.
    /// </summary>
    static ControlExpander() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlExpander),
            new FrameworkPropertyMetadata(typeof(ControlExpander)));

    #endregion
}
