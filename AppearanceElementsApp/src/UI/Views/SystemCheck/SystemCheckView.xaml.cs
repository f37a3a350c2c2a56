/*
 * Code-behind for the system check view that only loads its XAML content.
 */
using System.Windows.Controls;
namespace AppearanceElementsApp.UI.Views.SystemCheck;

public partial class SystemCheckView : UserControl
{
    public SystemCheckView()
    {
        InitializeComponent();
    }
}
