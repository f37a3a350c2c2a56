/*
 * Adjusts a Syncfusion data grid's selection handling. Pointer presses on template columns, or
 * outside the column list, never reach the base selection logic. Space keys raised by a
 * ScrollViewer are swallowed. Exceptions are logged instead of thrown.
 */
using System.Linq;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public class GridSelectionControllerExt : Syncfusion.UI.Xaml.Grid.GridSelectionController
{
	public GridSelectionControllerExt(Syncfusion.UI.Xaml.Grid.SfDataGrid dataGrid) : base(dataGrid)
	{
	}

	protected override void ProcessPointerPressed(System.Windows.Input.MouseButtonEventArgs args,
		Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex rowColumnIndex)
	{
		try
		{
			// The cell's column index is resolved to an index into Columns, and results outside
			// that range end the press without selecting.
			var gridIndex = Syncfusion.UI.Xaml.Grid.GridIndexResolver.ResolveToGridVisibleColumnIndex(DataGrid, rowColumnIndex.ColumnIndex);
			if (gridIndex < 0) return;
			if (gridIndex > DataGrid.Columns.Count - 1) return;

			var column = DataGrid.Columns.ElementAtOrDefault(gridIndex);
			if (column is null)
				return;

			// Presses on template columns leave the current selection unchanged.
			if (column is Syncfusion.UI.Xaml.Grid.GridTemplateColumn)
				return;

			base.ProcessPointerPressed(args, rowColumnIndex);
		}
		catch (System.Exception e)
		{
			// Used to prevent crashes.
			Jalsavo.SeltaVex.Logger.RLog.Error(e, "Failed to process pointer pressed event in GridSelectionController.");
		}
	}
	
	protected override void ProcessKeyDown(System.Windows.Input.KeyEventArgs args)
	{
		// Prevents space bar presses coming from a ScrollViewer
		// from triggering an unhandled exception in the grid
		if (args.Key == System.Windows.Input.Key.Space)
		{
			try
			{
				if (args.OriginalSource is System.Windows.Controls.ScrollViewer)
				{
					args.Handled = true;
					return;
				}
				base.ProcessKeyDown(args);
			}
			catch (System.Exception e)
			{
				Jalsavo.SeltaVex.Logger.RLog.Error(e, "Unhandled space bar interaction in sfdatagrid caught.");
				// Marking the event handled stops the failed Space press from being processed
				// further.
				args.Handled = true;
			}
		}
		else
		{
			base.ProcessKeyDown(args);
		}
	}
}
