/*
 * Chooses a context menu item's style by reflection: an item whose runtime type has a public
 * HeaderText property gets ColumnItemStyle, and every other item, including null, gets
 * DefaultItemStyle.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;

public class ContextMenuItemStyleSelector : StyleSelector

{
    public Style ColumnItemStyle { get; set; }
    public Style DefaultItemStyle { get; set; }

    public override
        Style SelectStyle(object item, DependencyObject container)
    {
        if (item?.GetType().GetProperty("HeaderText") != null)

        {
            return ColumnItemStyle;
        }

        return DefaultItemStyle;
    }
}
