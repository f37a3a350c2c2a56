/*
 * Code-behind that only loads the layout defined in XAML through InitializeComponent and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.User_Controls.DeviceManager;
using CommunityToolkit.Mvvm.Input;

namespace AppearanceElementsApp.UI.Views.DataCollectionPage
{
    /// <summary>
    /// Interaction logic for DataCollectionPageView.xaml
    /// </summary>
    public partial class DataCollectionPageView : UserControl
    {
        public DataCollectionPageView()
        {
            InitializeComponent();
        }
    }
}
