using System;
using System.Linq;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;

using Jalsavo.SeltaVex.Logger;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

/// <summary>
/// Extends the grid's selection handling: pointer presses on template columns other than the
/// checkbox selector column are ignored, and failures are logged instead of thrown.
/// </summary>
public class GridSelectionControllerExt: GridSelectionController
{
    public GridSelectionControllerExt(SfDataGrid dataGrid)
        : base(dataGrid)
    {
    }

    protected override void ProcessPointerPressed(MouseButtonEventArgs args, RowColumnIndex rowColumnIndex)
    {

        try
        {
            // Any index outside 0 to Columns.Count - 1 returns before the base handler runs, so
            // the press changes no selection.
            var visIndex = GridIndexResolver.ResolveToGridVisibleColumnIndex(this.DataGrid, rowColumnIndex.ColumnIndex);

            if (visIndex < 0)
                return;

            if (visIndex > DataGrid.Columns.Count - 1)
                return;
        
            var col = DataGrid.Columns.ElementAtOrDefault(visIndex);
            if (col is null)
                return;

            //early exit as this will throw in the deselect routine if its ever called given its complete reliance on selected rows
            if (col is GridTemplateColumn and not GridCheckBoxSelectorColumn)
                return;
    
            base.ProcessPointerPressed(args, rowColumnIndex);
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so a failed press never reaches the grid's caller.
            RLog.Error(ex, "Failed to process pointer pressed event in GridSelectionController.");
        }
    
    }

    protected override void ProcessKeyDown(KeyEventArgs args)
    {
        if (args.Key == Key.Space)
        {
            try
            {
                switch (args.OriginalSource)
                {
                    //early exit when clicking the grids vertical scrollbar thumb (fixed a crash)
                    case System.Windows.Controls.ScrollViewer:
                        // Marking the key handled stops the Space press from going any further.
                        args.Handled = true;
                        return;
                }
                base.ProcessKeyDown(args);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Unhandled space bar interaction in sfdatagrid caught.");
                // After a failure the key is also marked handled, so the press does not continue
                // past this handler.
                args.Handled = true;
            }
        }
        else
        {
            //key down (manually implemented pass through) as this class overrides the event handler
            base.ProcessKeyDown(args);
        }
    }
}
