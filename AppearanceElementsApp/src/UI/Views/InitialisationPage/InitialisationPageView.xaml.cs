/*
 * Code-behind for the initialisation page view that only loads its XAML content.
 */
using System.Windows.Controls;
namespace AppearanceElementsApp.UI.Views.InitialisationPage;

public partial class InitialisationPageView : UserControl
{
    public InitialisationPageView()
    {
        InitializeComponent();
    }
}
