/*
 * Code-behind that only loads the XAML for this pop-out window.
 */
using System.Windows;

namespace AppearanceElementsApp.UI.Windows.DbResultsViewerPopOutWindow;

public partial class DbResultsViewerPopOutWindow : Window
{
    public DbResultsViewerPopOutWindow()
    {
        InitializeComponent();
    }
}
