// Stand-in for Xceed.Wpf.Toolkit.Core.Utilities.VisualTreeHelperEx: finds an element's descendants in the
// visual tree.
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Core.Utilities;

/// <summary>
/// Visual tree searches.
/// </summary>
public static class VisualTreeHelperEx
{
    /// <summary>Returns the first descendant of <paramref name="element"/> (itself included, breadth first)
    /// that is a <paramref name="type"/>, or null.</summary>
    public static Visual? FindDescendantByType(Visual? element, Type type)
    {
        if (element is null)
        {
            return null;
        }

        (element as FrameworkElement)?.ApplyTemplate();
        Queue<DependencyObject> pending = new([element]);
        while (pending.Count > 0)
        {
            DependencyObject current = pending.Dequeue();
            if (current is Visual visual && type.IsInstanceOfType(visual))
            {
                return visual;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                pending.Enqueue(VisualTreeHelper.GetChild(current, i));
            }
        }

        return null;
    }
}
