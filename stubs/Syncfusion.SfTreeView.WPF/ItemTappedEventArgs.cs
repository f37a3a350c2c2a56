// Stand-in for Syncfusion.UI.Xaml.TreeView.ItemTappedEventArgs: the node a tree view item tap hit.
using Syncfusion.UI.Xaml.TreeView.Engine;

namespace Syncfusion.UI.Xaml.TreeView;

/// <summary>
/// Arguments of a tap on a tree view item.
/// </summary>
public class ItemTappedEventArgs(TreeViewNode node) : EventArgs
{
    public TreeViewNode Node { get; } = node;
}
