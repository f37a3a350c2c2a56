// Stand-in for Syncfusion.UI.Xaml.TreeView.SfTreeView: a tree view that reports a click on an item through ItemTapped.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.UI.Xaml.TreeView.Engine;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TreeView")]

namespace Syncfusion.UI.Xaml.TreeView;

/// <summary>
/// A WPF <see cref="System.Windows.Controls.TreeView"/> (items and hierarchy as usual, for example through a
/// <see cref="HierarchicalDataTemplate"/>) that raises <see cref="ItemTapped"/> when the left mouse button is released
/// over an item, with the item as the node's content.
/// </summary>
public class SfTreeView : System.Windows.Controls.TreeView
{
    #region Events

    /// <summary>Raised when an item is clicked; <see cref="ItemTappedEventArgs.Node"/> holds the clicked item.</summary>
    public event EventHandler<ItemTappedEventArgs>? ItemTapped;

    #endregion Events

    #region Protected methods

    /// <inheritdoc />
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);

        // The innermost item container under the pointer is the item clicked.
        for (var element = e.OriginalSource as DependencyObject; element != null && element != this;
             element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
        {
            if (element is TreeViewItem item)
            {
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(new TreeViewNode { Content = item.DataContext }));
                return;
            }
        }
    }

    #endregion Protected methods
}
