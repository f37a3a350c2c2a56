/*
 * WPF window code-behind whose constructor only loads the window's XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AppearanceElementsApp.UI.Windows.FeedbackWindow
{
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            // Named XAML elements stay unset until this call builds them.
            InitializeComponent();

        }
    }
}
