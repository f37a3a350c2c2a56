using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Control2D;

/// <summary>
/// The 2D CNC table of the Aesthetix device page (<see cref="Control2DManagerViewModel"/>): jogging, homing, the
/// points of a job and its profiles, measuring or cutting at each point.
/// </summary>
public partial class Control2DManagerView : UserControl
{
    #region Constructor

    /// <summary>Creates the view; its DataContext is a <see cref="Control2DManagerViewModel"/>.</summary>
    public Control2DManagerView()
    {
        // Builds the XAML layout; named elements and bindings exist only after this call returns.
        InitializeComponent();
    }

    #endregion
}
