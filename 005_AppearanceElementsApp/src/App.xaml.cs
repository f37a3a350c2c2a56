using System.Windows;

namespace AppearanceElementsApp;

/// <summary>
/// The Appearance Elements application: the entry point, holding the app-wide resources of <c>App.xaml</c>
/// (the <c>LOC_*</c> string dictionary).
/// </summary>
public partial class App : Application
{
}
