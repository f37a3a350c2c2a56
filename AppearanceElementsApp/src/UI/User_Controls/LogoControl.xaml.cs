using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls
{
    /// <summary>
    /// Interaction logic for LogoControl.xaml
    /// </summary>
    public partial class LogoControl : UserControl
    {
        /// <summary>
        /// Instantiate the user control.
        /// </summary>
        public LogoControl()
        {
            // Loads the layout from LogoControl.xaml; the class adds no logic.
            InitializeComponent();
        }
    }
}
