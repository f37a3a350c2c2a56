/*
 * Passes edits and selections from the Syncfusion grid to the DbResultViewerControlViewModel in
 * DataContext. The edit handler is attached on Loaded. After a cell edit, the current row goes to
 * the view model's update command, and each selection change replaces its selected list.
 */
using Jalsavo.DataVault.Entities.Business.Meta;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.UI.User_Controls.DbResultViewer;

public partial class DbResultViewerControl : UserControl
{
    public DbResultViewerControl()
    {
        InitializeComponent();
    }

    private void DbResultViewerControlLoaded(object sender, RoutedEventArgs e)
    {
        // Edits are not forwarded until Loaded has run.
        this.SfDataGrid.CurrentCellEndEdit += GridCurrentCellEndEdit;
    }

    private void GridCurrentCellEndEdit(object? sender, CurrentCellEndEditEventArgs args)
    {
        var vm = (DbResultViewerControlViewModel)this.DataContext;
        // A null DataContext ends the handler here.
        if (vm == null)
        {
            return;
        }
        vm.UpdateMeasurementMetaCommand.Execute(this.SfDataGrid.CurrentItem);
    }

    private void SfDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
        if (this.DataContext is DbResultViewerControlViewModel vm)
        {
            // Items that are not MeasurementMeta are dropped, and a new list is assigned each
            // time.
            vm.SelectedMeasurementMetas = ((ObservableCollection<object>)this.SfDataGrid.SelectedItems).OfType<MeasurementMeta>().ToList();
        }
    }
}
