/*
 * Code-behind for a user control that, once loaded, collapses the "Status Report" category of its
 * property grid so it starts closed.
 */
using System.Windows.Controls;
using System.Windows;

namespace AppearanceElementsApp.UI.Views.DeviceBrowser
{
    /// <summary>
    /// Interaction logic for DeviceBrowser.xaml
    /// </summary>
    public partial class DeviceBrowser : UserControl
    {
        public DeviceBrowser()
        {
            InitializeComponent();
        }
        private void DeviceBrowserLoaded(object sender, RoutedEventArgs e)
        {
            PrpGrdDeviceProperties.CollapseCategory("Status Report");
        }
    }
}
