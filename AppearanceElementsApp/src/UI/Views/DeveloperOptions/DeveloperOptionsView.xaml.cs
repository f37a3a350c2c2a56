using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.Views.DeveloperOptions;

/// <summary>
/// Interaction logic for DeveloperOptionsView.xaml.
/// </summary>
public partial class DeveloperOptionsView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeveloperOptionsView"/> class.
    /// </summary>
    public DeveloperOptionsView()
    {
        InitializeComponent();
    }

#pragma warning disable IDE1006
#pragma warning disable S4487
    /// <summary>
    /// Marking the wheel event handled stops it bubbling to ancestor elements, so the wheel does
    /// not also scroll any enclosing container.
    /// </summary>
    private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
#pragma warning restore S4487
#pragma warning restore IDE1006
    {
        e.Handled = true;
    }
}
