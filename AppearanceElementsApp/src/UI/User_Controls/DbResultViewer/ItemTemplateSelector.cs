/*
 * Chooses a tree view item template from the measurement type of a node's content, looking the
 * template up by resource key from the nearest enclosing UserControl. Three keys cover every
 * handled type: component-like types, single-value types, and image or file types.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Syncfusion.UI.Xaml.TreeView.Engine;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.UI.Resources.Shared;

namespace AppearanceElementsApp.UI.User_Controls.DbResultViewer;

public class ItemTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        
        // Items that are not tree view nodes, content that is not a MeasurementComponent, and
        // unlisted types all get null.
        if(item is not TreeViewNode node) return null;

        if (node.Content is MeasurementComponent measurement)
        {
            // TryFindResource searches the UserControl's resources, then upward through the tree
            // and the application resources, and returns null instead of throwing when the key is
            // missing; the as cast also gives null for a resource that is not a template.
            return measurement.Type switch
            {
                MeasurementTypes.Component =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("MeasurementComponentTemplate") as DataTemplate,
                
                MeasurementTypes.DoubleLabeled =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("SingleMeasurementTemplate") as DataTemplate,
                
                MeasurementTypes.Image =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("ImageTemplate") as DataTemplate,

                // the layout the vault gives back: containers, values, and files loaded or referenced
                MeasurementTypes.Composite or MeasurementTypes.Measurement =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("MeasurementComponentTemplate") as DataTemplate,

                MeasurementTypes.Single =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("SingleMeasurementTemplate") as DataTemplate,

                MeasurementTypes.File or MeasurementTypes.FileData or MeasurementTypes.FileReference =>
                    container.FindParentOfType<UserControl>()
                        .TryFindResource("ImageTemplate") as DataTemplate,
                
                _ => null
            };
        }

        return null;
    }
}
