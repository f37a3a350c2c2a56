using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.Views.LicenceManager
{
    /// <summary>
    /// Interaction logic for LicenceManagerView.xaml
    /// </summary>
    public partial class LicenceManagerView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LicenceManagerView()
        {
            InitializeComponent();
        }
    }
}
