/*
 * Creates its own view model, makes it the DataContext, and passes each of the five click handlers
 * to the matching view model method. Direction clicks build up a sequence there, and the start
 * click checks it and then resets it.
 */
using System.Windows.Controls;
using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.CodeEntryLogoControl;

public partial class CodeEntryLogoControl
{
    private readonly CodeEntryLogoControlViewModel _viewModel;

    public CodeEntryLogoControl()
    {
        InitializeComponent();
        // The view model is built after InitializeComponent and set as the DataContext, so markup
        // bindings resolve against it.
        _viewModel = new CodeEntryLogoControlViewModel();
        DataContext = _viewModel;
    }

    private void UpClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Up();
    }

    private void DownClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Down();
    }

    private void LeftClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Left();
    }

    private void RightClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Right();
    }

    private void StartClick(object sender, RoutedEventArgs e)
    {
        _viewModel.Start();
    }
}
