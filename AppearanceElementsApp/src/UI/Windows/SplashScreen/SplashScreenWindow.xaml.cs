/*
 * Splash window with one status line that callers replace through SetStatus.
 */
using System.Windows;

namespace AppearanceElementsApp.UI.Windows.SplashScreen;

public partial class SplashScreenWindow : Window
{
    public SplashScreenWindow()
    {
        InitializeComponent();
    }

    /// <summary>Updates the status line.</summary>
    public void SetStatus(string text)
    {
        StatusText.Text = text;
    }
}
