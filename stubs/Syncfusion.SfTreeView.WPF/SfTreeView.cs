// Stand-in for Syncfusion.UI.Xaml.TreeView.SfTreeView: a WPF TreeView that reports a click on an item through
// ItemTapped and, when ChildPropertyName is set, wraps each item of its source and its children in a TreeViewNode,
// so item templates and template selectors receive nodes as Syncfusion's tree view hands them out.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.UI.Xaml.TreeView.Engine;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TreeView")]

namespace Syncfusion.UI.Xaml.TreeView;

/// <summary>
/// A tree view over the items of <see cref="ItemsControl.ItemsSource"/>. Without <see cref="ChildPropertyName"/> the items
/// and their hierarchy are shown as usual (for example through a <see cref="HierarchicalDataTemplate"/>); with it, the
/// items and the children read from that property are wrapped in <see cref="TreeViewNode"/>s.
/// </summary>
public class SfTreeView : System.Windows.Controls.TreeView
{
    #region Dependency properties

    /// <summary>The name of the property holding an item's children.</summary>
    public static readonly DependencyProperty ChildPropertyNameProperty = DependencyProperty.Register(
        nameof(ChildPropertyName), typeof(string), typeof(SfTreeView), new PropertyMetadata(null, OnChildPropertyNameChanged));

    #endregion

    #region Fields

    /// <summary>The items last given as the source, before they were wrapped in nodes.</summary>
    private IEnumerable? _items;

    #endregion

    #region Events

    /// <summary>Raised when an item is clicked; <see cref="ItemTappedEventArgs.Node"/> holds the clicked item's node.</summary>
    public event EventHandler<ItemTappedEventArgs>? ItemTapped;

    #endregion

    #region Properties

    /// <summary>Gets or sets the name of the property holding an item's children.</summary>
    public string? ChildPropertyName
    {
        get => (string?)GetValue(ChildPropertyNameProperty);
        set => SetValue(ChildPropertyNameProperty, value);
    }

    #endregion

    #region Nodes

    private static void OnChildPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var tree = (SfTreeView)d;

        // Every level shows its node's children, expanded as the node says.
        var containerStyle = new Style(typeof(TreeViewItem));
        containerStyle.Setters.Add(new Setter(ItemsControl.ItemsSourceProperty, new Binding(nameof(TreeViewNode.ChildNodes))));
        containerStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty,
            new Binding(nameof(TreeViewNode.IsExpanded)) { Mode = BindingMode.TwoWay }));
        tree.ItemContainerStyle = containerStyle;

        if (tree._items is not null)
        {
            tree.SetCurrentValue(ItemsSourceProperty, tree.CreateNodes(tree._items));
        }
    }

    /// <summary>Shows the items of a new source, as nodes when children are named; the binding that set the source stays.</summary>
    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        if (newValue is null or List<TreeViewNode> || string.IsNullOrEmpty(ChildPropertyName))
        {
            _items = newValue is List<TreeViewNode> ? _items : newValue;
            base.OnItemsSourceChanged(oldValue, newValue);
            return;
        }

        _items = newValue;
        SetCurrentValue(ItemsSourceProperty, CreateNodes(newValue));
    }

    /// <summary>Wraps the items and, recursively, their children in nodes.</summary>
    private List<TreeViewNode> CreateNodes(IEnumerable items)
    {
        var nodes = new List<TreeViewNode>();

        foreach (object? item in items)
        {
            var children = string.IsNullOrEmpty(ChildPropertyName) || item is null
                ? null
                : item.GetType().GetProperty(ChildPropertyName)?.GetValue(item) as IEnumerable;

            nodes.Add(new TreeViewNode { Content = item, ChildNodes = children is null ? [] : CreateNodes(children) });
        }

        return nodes;
    }

    #endregion

    #region Clicks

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
                var node = item.DataContext as TreeViewNode ?? new TreeViewNode { Content = item.DataContext };
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(node));
                return;
            }
        }
    }

    #endregion
}
