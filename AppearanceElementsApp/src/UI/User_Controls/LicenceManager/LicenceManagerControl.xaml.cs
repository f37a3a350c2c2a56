using System.Windows;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.LicenceManager;

/// <summary>
///     The licence management panel, showing the licences in a grid.
/// </summary>
public partial class LicenceManagerControl
{
    /// <summary>
    /// No metadata is given, so the value stays null until set.
    /// </summary>
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(
            nameof(CloseCommand),
            typeof(ICommand),
            typeof(LicenceManagerControl));

    /// <summary>
    ///     Command supplied by the host that opens the dialog. A host with nothing
    ///     to clean up after the dialog closes can leave it unset.
    /// </summary>
    public ICommand? CloseCommand
    {
        // XAML and bindings call SetValue directly, so logic added to this wrapper would not run.
        get => (ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public LicenceManagerControl()
    {
        InitializeComponent();
    }
}
