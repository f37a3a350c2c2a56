using System.Windows.Controls;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.Views.DataCollectionPage;
using SimpleFeedReader;

namespace AppearanceElementsApp.UI.Views.HomePage;

/// <summary>
/// Interaction logic for HomePageView.xaml.
/// </summary>
public partial class HomePageView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HomePageView"/> class.
    /// </summary>
    public HomePageView()
    {
        // Builds the elements declared in HomePageView.xaml; named elements stay null until this
        // runs.
        InitializeComponent();
    }
}
