/*
 * Code-behind for a window that closes from its button and then tells the user that flag changes
 * take effect only after a restart.
 */
using System;
using System.Windows;
using Jalsavo.SeltaVex.Services;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;

public partial class FeatureFlagsWindow : Window
{
    public FeatureFlagsWindow() { InitializeComponent(); }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Resolves the dialog service at the moment it is called and shows an information box with no
    /// choice to make.
    /// </summary>
    private void WindowsClosed(object sender, EventArgs e) => Ioc.Resolve<IDialogService>()
        .ShowMessageBox("LOC_Feature_Flags", "LOC_Feature_Flags_Restart_To_Apply", MessageIcons.Information);
}
