using Jalsavo.SeltaVex.Logger;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;

/// <summary>
/// An extended version of the SelectionController to prevent any interaction with the CheckBoxSelectorColumn 
/// other than through the column header. 
///
/// This decision was prompted also by a known issue with unchecking row's checkbox, possibly via multiple-row-selecting
/// with ctrl-click, which can sometimes result in an InvalidOperation exception which then also resulted in the total
/// freezing of the application.
/// </summary>
public class GridSelectionControllerExt : GridSelectionController
{
    public GridSelectionControllerExt(SfDataGrid dataGrid) : base(dataGrid)
    {
    }

    protected override void ProcessPointerPressed(MouseButtonEventArgs args,
        Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex rowColumnIndex)
    {
        try
        {
            var columnIndex = DataGrid.ResolveToGridVisibleColumnIndex(rowColumnIndex.ColumnIndex);

            // A negative index means the press was not on a data column, so selection is left
            // unchanged.
            if (columnIndex < 0)
            {
                return;
            }

            if (columnIndex > DataGrid.Columns.Count - 1)
            {
                return;
            }

            var column = DataGrid.Columns.ElementAtOrDefault(columnIndex);
            if (column == null)
                return;


            // Presses on template columns other than the checkbox selector column never reach the
            // base, so clicking them does not change selection.
            if (column is GridTemplateColumn && column is not GridCheckBoxSelectorColumn)

            {
                return;
            }

            base.ProcessPointerPressed(args, rowColumnIndex);
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed rather than rethrown out of the pointer handler.
            RLog.Error(e, "Failed to process pointer pressed event in GridSelectionController.");
        }
    }

    protected override void ProcessKeyDown(KeyEventArgs args)
    {
        if (args.Key == Key.Space)
        {
            try

            {
                // Space from the ScrollViewer itself is consumed without selecting.
                if ((args.OriginalSource) is ScrollViewer _)
                {
                    args.Handled = true;
                    return;
                }

                base.ProcessKeyDown(args);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Unhandled space bar interaction in sfdatagrid caught.");
                // Marking handled stops the failed keystroke from being processed further.
                args.Handled = true;
            }
        }
        else
        {
            base.ProcessKeyDown(args);
        }
    }
}
