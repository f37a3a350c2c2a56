// Stand-in for Syncfusion.UI.Xaml.TreeView.Engine.TreeViewNode: a node of a tree view, wrapping one item.
namespace Syncfusion.UI.Xaml.TreeView.Engine;

/// <summary>
/// A tree node and the item it shows.
/// </summary>
public class TreeViewNode
{
    /// <summary>Gets or sets the item the node shows.</summary>
    public object? Content { get; set; }

    /// <summary>Gets or sets the nodes of the item's children.</summary>
    public List<TreeViewNode> ChildNodes { get; set; } = [];

    /// <summary>Gets or sets whether the node's children are shown.</summary>
    public bool IsExpanded { get; set; } = true;
}
