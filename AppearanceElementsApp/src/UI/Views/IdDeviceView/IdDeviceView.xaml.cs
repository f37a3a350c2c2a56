using System.Windows.Controls;

namespace AppearanceElementsApp.UI.Views.IdDeviceView;

/// <summary>
/// Interaction logic for IdDeviceView.xaml.
/// </summary>
public partial class IdDeviceView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IdDeviceView"/> class.
    /// </summary>
    public IdDeviceView()
    {
        // Builds the elements declared in IdDeviceView.xaml.
        InitializeComponent();
    }
}
