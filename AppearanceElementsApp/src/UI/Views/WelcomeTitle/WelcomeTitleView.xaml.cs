/*
 * Code-behind that only loads the XAML for the welcome title view.
 */
using System.Windows;

using Process = System.Diagnostics.Process;

namespace AppearanceElementsApp.UI.Views.WelcomeTitle;

public partial class WelcomeTitleView
{
    public WelcomeTitleView()
    {
        InitializeComponent();
    }
}
