/*
 * Opens a configuration window for one device and its module, passing both to a new view model
 * that becomes the data context for the XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.Windows.Aesthetix.AesthetixDeviceConfigWindow
{
    /// <summary>
    /// Interaction logic for AesthetixDeviceConfigWindow.xaml
    /// </summary>
    public partial class AesthetixDeviceConfigWindow : Window
    {
        public AesthetixDeviceConfigWindow(Models.Aesthetix.AesthetixDevice aesthetixDevice, Models.Aesthetix.AesthetixModule module)
        {
            InitializeComponent();
            this.DataContext = new AesthetixDeviceConfigWindowViewModel(aesthetixDevice, module);
        }
    }
}
