using System.Windows;
using System.Windows.Controls;
using Entities;
using System.Windows.Media.Animation;

namespace AppearanceElementsApp.UI.Windows.FeedbackWindow
{
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            InitializeComponent();

        }
    }
}
