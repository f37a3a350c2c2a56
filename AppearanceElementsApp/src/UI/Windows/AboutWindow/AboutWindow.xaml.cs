using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.Windows.AboutWindow;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        DataContext = new AboutWindowViewModel();
    }
    
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Handles a double-click on the open-source licences grid. A double-click on the URL or
    /// License cell opens the address shown in it, if it is a well-formed absolute URI.
    /// Clicks elsewhere are ignored.
    /// </summary>
    private void DataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // There is nothing to open unless the sender is a grid with a selected row.
        if (sender is not DataGrid grid || grid.SelectedItem is null)
        {
            return;
        }

        // The original source may be a content element such as a Run, which is not a
        // FrameworkElement. Such clicks are ignored.
        if (e.OriginalSource is not FrameworkElement originalSource)
        {
            return;
        }

        DataGridCell? cell = GetDataGridCellFromElement(originalSource);
        string? header = cell?.Column.Header?.ToString();
        // Headers are matched by their exact text, so renaming either column header turns off
        // opening links for it.
        if (header is not ("URL" or "License"))
        {
            return;
        }

        // Only a cell whose content is a TextBlock has readable text here.
        if (cell?.Content is not TextBlock textBlock)
        {
            return;
        }

        string url = textBlock.Text;
        // Relative or malformed text is never passed to the shell.
        if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            ShellHelper.ExecuteFile(url);
        }
    }

    /// <summary>
    /// Walks up the visual tree from the element the double-click originated on until it finds
    /// the containing <see cref="DataGridCell"/> (the element itself may be the cell or one of
    /// its presenter descendants, e.g. the <see cref="TextBlock"/>).
    /// </summary>
    private DataGridCell? GetDataGridCellFromElement(FrameworkElement element)
    {
        // The walk stops at the first cell ancestor. It yields null when it reaches the root or a
        // parent that is not a FrameworkElement.
        while (element is not null && element is not DataGridCell)
        {
            element = VisualTreeHelper.GetParent(element) as FrameworkElement;
        }

        return element as DataGridCell;
    }
}
