// Stand-in for Syncfusion.Windows.PropertyGrid.PropertyGrid: a plain WPF control holding which property
// categories are collapsed.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.PropertyGrid")]

namespace Syncfusion.Windows.PropertyGrid;

/// <summary>
/// Shows an object's properties grouped in categories.
/// </summary>
public class PropertyGrid : Control
{
    /// <summary>
    /// Syncfusion collapses the shown category; this stub only records its name.
    /// </summary>
    private readonly HashSet<string> _collapsedCategories = new(StringComparer.Ordinal);

    /// <summary>Collapses the category named <paramref name="categoryName"/>.</summary>
    public void CollapseCategory(string categoryName) => _collapsedCategories.Add(categoryName);
}
