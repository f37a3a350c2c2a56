/*
 * Code-behind for an SfDataGrid table that passes edits, row drops, batch drops and context-menu
 * closes to its ModuleAdaptingTableControlViewModel. The Loaded handler installs the selection
 * controller, sets column sizing and attaches the edit, drop and scroll handlers. The begin-edit
 * handler records the cell's value in _originalValue, and the end-edit handler compares against
 * it, so the two must run in that order for each edit. Scrolling ends any open edit, and grid
 * exceptions are logged and trigger a log upload unless the app is shutting down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;
using Syncfusion.UI.Xaml.Grid;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using AppearanceElementsApp.Business.Services.App;
using Xceed.Wpf.Toolkit.Core.Utilities;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;
// The Aesthetix modules give this table the Modules.Shared view model, whose rows are Aesthetix results
using CompositeResult = AppearanceElementsApp.Models.Aesthetix.AesthetixCompositeResult;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControl
{
    /// <summary>
    /// Cell value captured when an edit begins. The end-edit handler compares against it so the
    /// view model's update command runs only for real changes. It stays null until the first edit
    /// begins.
    /// </summary>
    private object? _originalValue;
    /// <summary>
    /// Last scroll offsets acted on, starting at 0. They let the scroll handler ignore events where
    /// the offset did not really move.
    /// </summary>
    private double _lastVerticalOffset, _lastHorizontalOffset;
    
    public ModuleAdaptingTableControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Configures selection, column sizing and the edit and scroll handlers once the grid is loaded.
    /// </summary>
    private void DataGridLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not SfDataGrid dataGrid) return;
        
        // Add our custom selection controller that handles selection and editing peculiarities based on our used case. 
        dataGrid.SelectionController = new GridSelectionControllerExt(dataGrid);
        
        // Add sizing for specific column types based on our demands. 
        dataGrid.GridColumnSizer.FontSize = dataGrid.FontSize;
        // Sort and filter icons are sized from the header height, e.g. a 30-unit header gives
        // 20-unit icons.
        dataGrid.GridColumnSizer.SortIconWidth = dataGrid.HeaderRowHeight - 10;
        dataGrid.GridColumnSizer.FilterIconWidth = dataGrid.HeaderRowHeight - 10;
        dataGrid.GridColumnSizer.FontFamily = dataGrid.FontFamily;
        dataGrid.FontWeight = dataGrid.FontWeight;

        // Removing each handler before adding it keeps a single subscription even if Loaded fires
        // again when the control is reloaded.
        dataGrid.RowDragDropController.Drop -= RowDragDropController_Drop;
        dataGrid.RowDragDropController.Drop += RowDragDropController_Drop;
        dataGrid.CurrentCellEndEdit -= GridCurrentCellEndEdit;
        dataGrid.CurrentCellEndEdit += GridCurrentCellEndEdit;
        dataGrid.CurrentCellBeginEdit -= SfDaGrdResultsList_OnCurrentCellBeginEdit;
        dataGrid.CurrentCellBeginEdit += SfDaGrdResultsList_OnCurrentCellBeginEdit;

        // This spits to every child control, so we need to keep track if it actually changed first.
        // The actual scroll change is only raised by the scrollviewer of the DataGrid so we attach to that one.
        var scrollViewer = VisualTreeHelperEx.FindDescendantByType(dataGrid, typeof(ScrollViewer)) as ScrollViewer;
        // If no ScrollViewer is found, scrolling will not end an open edit.
        if (scrollViewer != null)
        {
            scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }
    }

    private void GridCurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
    {
        SfDataGrid? dataGrid = sender as SfDataGrid;
    
        int rowIndex = args.RowColumnIndex.RowIndex;
        object? row = dataGrid != null ? dataGrid.GetRecordAtRowIndex(rowIndex) : null;
    
        GridColumn? column = dataGrid?.Columns[args.RowColumnIndex.ColumnIndex];

        if (row != null && column != null)
        {
            object? newValue = dataGrid?.View.GetPropertyAccessProvider().GetValue(row, column.MappingName);
            // Equals treats two nulls as equal, so clearing an already empty cell triggers no
            // update.
            bool valueUpdated = !Equals(newValue, _originalValue);
            
            if (valueUpdated) (DataContext as ModuleAdaptingTableControlViewModel)?.UpdateDbMeasurementMetaCommand.Execute(row);
        }
    }
    
    private void SfDaGrdResultsList_OnCurrentCellBeginEdit(object sender, CurrentCellBeginEditEventArgs e)
    {
        var rowIndex = e.RowColumnIndex.RowIndex;

        if (sender is SfDataGrid dataGrid)
        {
            var currentRow = dataGrid.GetRecordAtRowIndex(rowIndex);
            if (currentRow is CompositeResult compositeResult)
            {
                // Rows still being saved or whose save failed cannot be edited. Cancelling here
                // also leaves _originalValue unchanged.
                bool isNotEditable = compositeResult.PersistenceStatus is DataPersistenceStatus.InProgress or DataPersistenceStatus.Error;

                if (isNotEditable)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Records that are not CompositeResult skip the status check and reach this point
            // directly.
            var row = dataGrid.GetRecordAtRowIndex(rowIndex);
            var column = dataGrid.Columns[e.RowColumnIndex.ColumnIndex];

            if (row != null && column != null)
            {
                var propertyAccessProvider = dataGrid.View.GetPropertyAccessProvider();
        
                // Read through the same property access provider and MappingName as the end-edit
                // handler, so the comparison is like for like.
                _originalValue = propertyAccessProvider.GetValue(row, column.MappingName);
            }
        }
    }

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Checking e.Source filters out ScrollChanged events that only bubbled up from nested
        // children.
        if (sender is ScrollViewer scrollViewer && e.Source is ScrollViewer)
        {
            // Only react when the scroll offset actually changed
            if (Math.Abs(e.VerticalOffset - _lastVerticalOffset) > 0.1 || Math.Abs(e.HorizontalOffset - _lastHorizontalOffset) > 0.1)
            {
                // Moves under 0.1 are ignored. For example, going from 100 to 100.05 does nothing,
                // while going to 101 stores the new offset and ends the edit.
                _lastVerticalOffset = e.VerticalOffset;
                _lastHorizontalOffset = e.HorizontalOffset;
                
                // Walks up the visual tree to the nearest SfDataGrid ancestor. If there is none,
                // nothing happens.
                DependencyObject? parent = VisualTreeHelper.GetParent(scrollViewer);
                while (parent != null && parent is not SfDataGrid)
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                if (parent is SfDataGrid dataGrid)
                {
                    // Ending the edit here keeps a cell from staying in edit mode after it has
                    // scrolled.
                    EndCurrentCellEdit(dataGrid);
                }
            }
        }
    }
    
    private static void EndCurrentCellEdit(SfDataGrid? dataGrid)
    {
        // If any link in the chain is null, or the cell is not in edit mode, nothing happens.
        if (dataGrid != null && dataGrid.SelectionController?.CurrentCellManager?.CurrentCell?.IsEditing == true)
        {
            dataGrid.SelectionController.CurrentCellManager.EndEdit(true);
        }
    }

    private void RowDragDropController_Drop(object? sender, GridRowDropEventArgs e)
    {
        try
        {
            var dataGrid = sender as SfDataGrid;
            // The command receives a two-element array holding the drop args, then the grid. A
            // DataContext that is not the view model makes the cast throw, and the catch below
            // logs it.
            if (dataGrid == null) return;
            
            ((ModuleAdaptingTableControlViewModel)DataContext).RowDragDropCommand.Execute(new object[] { e, dataGrid });
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so a failed drop does not reach the grid.
            RLog.Error(ex, "RowDragDropController_Drop method threw exception");
        }
    }

    /// <summary>
    /// Disables the copying of specific fields
    /// </summary>
    private void SfDaGrd_Results_List_CopyGridCellContent(object sender, GridCopyPasteCellEventArgs e)
    {
        // Cells in these mapped columns are left out of copied content.
        if (e.Column.MappingName is "PersistenceStatus" or "IsSelected" or "SurfaceRgbMean" or "SparkleRgb45" or "SparkleRgb10") 
            e.Cancel = true;
    }
    
    private void SfDataGridExceptionThrown(object sender, ExceptionThrownEventArgs e)
    {
        // Unlike the external handler, this one does not set Handled.
        RLog.Error(e.Exception, "DataGrid exception.");

        // Send logs to backend when exception is thrown.
        if (!AppService.Instance.ShuttingDown)
        {
            // The log upload is fire-and-forget, so the UI thread does not wait for it.
            AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
        }
    }

    private void SfDataGridExternalExceptionThrown(object? sender, ExternalExceptionThrownEventArgs e)
    {
        RLog.Error(e.Exception, "DataGrid external exception.");
        // Setting Handled stops the grid from passing the external exception any further.
        e.Handled = true;

        // Send logs to backend when exception is thrown.
        if (!AppService.Instance.ShuttingDown)
        {
            AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
        }
    }

    /// <summary>
    /// The view model's command takes no parameter and receives null.
    /// </summary>
    private void ColumnSelectionContextMenuClosed(object sender, RoutedEventArgs e)
    {
        (DataContext as ModuleAdaptingTableControlViewModel)?.ColumnContextMenuClosedCommand.Execute(null);
    }

    private void BatchTabDrop(object sender, DragEventArgs e)
    {
        try
        {
            // Both data formats must be present, and the source must be an SfDataGrid. Otherwise
            // the drop is ignored.
            if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") || e.Data.GetData("SourceDataGrid") is not SfDataGrid)
            {
                // Required data did not exist.
                return;
            }

            if (DataContext is not ModuleAdaptingTableControlViewModel viewModel)
            {
                return;
            }
            
            // The target batch comes from the DataContext of the element the drop landed on. Only
            // a TableBatchLink supplies a name.
            string? batchName = (e.Source as FrameworkElement)?.DataContext is TableBatchLink b ? b.Name : null;
            if (batchName == null)
            {
                return;   
            }
            
            List<CompositeResult> compositeResults = new();
            // Only an ObservableCollection<object> is read, and items that are not CompositeResult
            // are skipped. Otherwise the list stays empty and ApplyBatch still runs with no
            // results.
            if (e.Data.GetData("Records") is ObservableCollection<object> records)
            {
                foreach (var item in records)
                {
                    if (item is CompositeResult cr)
                    {
                        compositeResults.Add(cr);
                    }
                }
            }
            
            // The try only covers the synchronous work up to this call. Failures inside the
            // running ApplyBatch task go to RunAndForget.
            AsyncHelper.RunAndForget(viewModel.ApplyBatch(batchName, compositeResults));
        }
        catch (Exception ex)
        {
            // Failures are logged and the drop ends without rethrowing.
            RLog.Error(ex,"Failed to apply batch through drag and drop.");
        }
    }
}
