using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.Views.HomeMenu
{
    /// <summary>
    /// Interaction logic for HomeMenuView.xaml
    /// </summary>
    public partial class HomeMenuView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HomeMenuView()
        {
            // Builds the XAML-defined controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
