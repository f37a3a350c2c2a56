/*
 * Code-behind for a Syncfusion SfDataGrid results table and its row of batch tabs. When a grid
 * loads, DataGridLoaded swaps in GridSelectionControllerExt, sizes the column sizer and hooks the
 * drop, edit, scroll and batch-link events. The begin-edit and end-edit handlers share
 * _originalValue, so the view model's update command runs only when an edit really changed a cell.
 * Scrolling ends any edit in progress. BatchTabPanel_SizeChanged splits the ordered batches into
 * visible and overflow lists by their measured widths, and dropping rows on a tab applies that
 * batch to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using Xceed.Wpf.Toolkit.Core.Utilities;
using ContextMenu = System.Windows.Controls.ContextMenu;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using TsdcCompositeResult = AppearanceElementsApp.Models.Aesthetix.AesthetixCompositeResult;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;

/// <summary>
/// Interaction logic for ModuleAdaptingTableControl.xaml
/// </summary>
public partial class ModuleAdaptingTableControl : UserControl
{
    /// <summary>
    /// Value the edited cell held when editing began; GridCurrentCellEndEdit compares the final
    /// value against it.
    /// </summary>
    private object? _originalValue;
    /// <summary>
    /// Last scroll offsets acted on, so that moves of 0.1 or less on both axes do not end an edit.
    /// </summary>
    private double _lastVerticalOffset;
    private double _lastHorizontalOffset;

    public ModuleAdaptingTableControl()
    {
        InitializeComponent();
    }

    private void DataGridLoaded(object sender, RoutedEventArgs e)
    {
        // The direct cast means the handler must only be attached to an SfDataGrid, or it throws
        // InvalidCastException.
        var dataGrid = (SfDataGrid)sender;

        // This extension prevents interaction with the CheckBoxSelectorColumn which can otherwise cause unhandled space
        // bar interaction exceptions in some specific instances, under sorting the CheckBoxSelectorColumn, via ctrl-clicking
        // to decheck multiple boxes etc.
        dataGrid.SelectionController = new GridSelectionControllerExt(dataGrid);

        dataGrid.GridColumnSizer.FontSize = dataGrid.FontSize;
        // Icon widths follow the header row height: a 30-pixel header gives 20-pixel sort and
        // filter icons.
        dataGrid.GridColumnSizer.SortIconWidth = dataGrid.HeaderRowHeight - 10;
        dataGrid.GridColumnSizer.FilterIconWidth = dataGrid.HeaderRowHeight - 10;
        dataGrid.GridColumnSizer.FontFamily = dataGrid.FontFamily;
        dataGrid.FontWeight = dataGrid.FontWeight;

        // Removing before adding keeps a single subscription when Loaded fires again for the same
        // grid, so handlers do not run twice per event.
        dataGrid.RowDragDropController.Drop -= RowDragDropController_Drop;
        dataGrid.RowDragDropController.Drop += RowDragDropController_Drop;

        dataGrid.CurrentCellEndEdit -= GridCurrentCellEndEdit;
        dataGrid.CurrentCellEndEdit += GridCurrentCellEndEdit;


        dataGrid.CurrentCellBeginEdit -= SfDaGrdResultsList_OnCurrentCellBeginEdit;
        dataGrid.CurrentCellBeginEdit += SfDaGrdResultsList_OnCurrentCellBeginEdit;

        // Only the first ScrollViewer found under the grid is hooked; if none exists, scrolling
        // never ends an edit.
        var scrollViewer =
            VisualTreeHelperEx.FindDescendantByType(dataGrid, typeof(ScrollViewer)) as ScrollViewer;

        if (scrollViewer != null)
        {
            scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        // The hook is made only if the view model is already the DataContext when the grid loads.
        // The event's delegate type decides which BatchLinks_CollectionChanged overload is used.
        if (DataContext is ModuleAdaptingTableControlViewModel vm)
        {
            vm.ResultsService.BatchLinksUpdated -= BatchLinks_CollectionChanged;
            vm.ResultsService.BatchLinksUpdated += BatchLinks_CollectionChanged;
        }
    }

    /// <summary>
    /// Both overloads re-run the tab layout synchronously on the UI thread; the layout code ignores
    /// its sender and size arguments, so the string and null are never read.
    /// </summary>
    private void BatchLinks_CollectionChanged(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() => BatchTabPanel_SizeChanged("Barchlinks col 1", null!));
    }

    private void BatchLinks_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() => BatchTabPanel_SizeChanged("Barchlinks col 2", null!));
    }

    private void GridCurrentCellEndEdit(object? sender, CurrentCellEndEditEventArgs args)
    {
        if (sender is not SfDataGrid gridRef) return;

        var rowIndex = args.RowColumnIndex.RowIndex;

        // Header or non-data row indexes give no record, and the method then returns without
        // saving.
        var currentRecord = gridRef.GetRecordAtRowIndex(rowIndex);

        var column = gridRef?.Columns[args.RowColumnIndex.ColumnIndex];

        if (currentRecord == null || column == null) return;

        var value = gridRef?.View.GetPropertyAccessProvider()
            .GetValue(currentRecord, column.MappingName);

        // Equals tolerates nulls and compares boxed values by content: a cell that started and
        // ended as 5 is not saved, while 5 changed to 6 runs UpdateDbMeasurementMetaCommand with
        // the whole record.
        if (!Equals(value, _originalValue))
        {
            (DataContext as ModuleAdaptingTableControlViewModel)?.UpdateDbMeasurementMetaCommand.Execute(currentRecord);
        }
    }

    private void SfDaGrdResultsList_OnCurrentCellBeginEdit(object? sender, CurrentCellBeginEditEventArgs e)
    {
        var rowIndex = e.RowColumnIndex.RowIndex;

        var gridRef = sender as SfDataGrid;

        // Records still saving or in an error state cannot be edited; cancelling here also leaves
        // _originalValue unset for this attempt.
        if (gridRef?.GetRecordAtRowIndex(rowIndex) is AesthetixCompositeResult { PersistenceStatus: DataPersistenceStatus.InProgress or DataPersistenceStatus.Error })
        {
            e.Cancel = true;
            return;
        }

        var currentRecord = gridRef?.GetRecordAtRowIndex(rowIndex);
        var column = gridRef?.Columns[e.RowColumnIndex.ColumnIndex];

        if (currentRecord == null || column == null) return;
        var value = gridRef?.View.GetPropertyAccessProvider()
            .GetValue(currentRecord, column.MappingName);

        // This value is read later by GridCurrentCellEndEdit to detect a change.
        _originalValue = value;
    }

    private void ScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // The Source check skips ScrollChanged events that bubble up from nested scroll viewers,
        // such as ones inside cells.
        if (sender is not ScrollViewer scrollViewer || e.Source is not ScrollViewer) return;
        // Example: a vertical move from 10.0 to 10.05 is ignored, while a move to 12.0 records the
        // new offsets and ends the edit.
        if (Math.Abs(e.VerticalOffset - _lastVerticalOffset) > 0.1 ||
            Math.Abs(e.HorizontalOffset - _lastHorizontalOffset) > 0.1)
        {
            _lastVerticalOffset = e.VerticalOffset;
            _lastHorizontalOffset = e.HorizontalOffset;

            DependencyObject parent = scrollViewer;

            // Walk up the visual tree from the scroll viewer to the grid that owns it.
            while (parent != null && parent is not SfDataGrid)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent is SfDataGrid dataGrid)
                EndCurrentCellEdit(dataGrid);
        }
    }

    /// <summary>
    /// Does nothing unless a current cell is editing; any null along the chain returns quietly.
    /// </summary>
    private static void EndCurrentCellEdit(SfDataGrid? dataGrid)
    {
        if (dataGrid?.SelectionController?.CurrentCellManager?.CurrentCell?.IsEditing == true)
        {
            dataGrid.SelectionController.CurrentCellManager.EndEdit(true);
        }
    }

    /// <summary>
    /// Hands the drop arguments and the grid to the view model as an object array. Any exception is
    /// logged and not rethrown, including the cast failure when DataContext is not the view model.
    /// </summary>
    private void RowDragDropController_Drop(object? sender, GridRowDropEventArgs e)
    {
        try
        {
            if (sender is not SfDataGrid dataGrid)
                return;

            ((ModuleAdaptingTableControlViewModel)DataContext).RowDragDropCommand.Execute(new object[] { e, dataGrid });
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "RowDragDropController_Drop method threw exception");
        }
    }

    /// <summary>
    /// Copying skips the status, error, selection and colour columns, so the clipboard gets only
    /// the other columns' values.
    /// </summary>
    private void SfDaGrd_Results_List_CopyGridCellContent(object sender, GridCopyPasteCellEventArgs e)
    {
        var mappingName = e.Column.MappingName;
        if (mappingName == nameof(TsdcCompositeResult.PersistenceStatus)
            || mappingName == nameof(TsdcCompositeResult.HasError)
            || mappingName == nameof(TsdcCompositeResult.IsSelected)
            || mappingName == nameof(TsdcCompositeResult.SurfaceRgbMean)
            || mappingName == nameof(TsdcCompositeResult.SparkleRgb45)
            || mappingName == nameof(TsdcCompositeResult.SparkleRgb10))
            e.Cancel = true;
    }

    /// <summary>
    /// Logs the grid exception and, unless the app is shutting down, sends the log file in the
    /// background without awaiting it.
    /// </summary>
    private void SfDataGridExceptionThrown(object? sender, ExceptionThrownEventArgs e)
    {
        RLog.Error(e.Exception, "DataGrid exception.");
        if (!AppService.Instance.ShuttingDown)
            AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
    }

    private void SfDataGridExternalExceptionThrown(object? sender, ExternalExceptionThrownEventArgs e)
    {
        RLog.Error(e.Exception, "DataGrid external exception.");
        e.Handled = true; // Default behavior of advancing to next grid row can interrupt other grid operations ongoing, and multiple times caused grid freezes
        if (!AppService.Instance.ShuttingDown)
            AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
    }

    /// <summary>
    /// Lets the view model react once the column selection menu closes.
    /// </summary>
    private void ColumnSelectionContextMenuClosed(object sender, RoutedEventArgs e)
    {
        (DataContext as ModuleAdaptingTableControlViewModel)?.ColumnContextMenuClosedCommand.Execute(null);
    }

    private void BatchTabDrop(object sender, System.Windows.DragEventArgs e)
    {
        try
        {
            // The drag data must carry both "SourceDataGrid" and "Records", and the source must be
            // a grid; any other drag is ignored.
            if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records")
                || e.Data.GetData("SourceDataGrid") is not SfDataGrid)
                return;

            var viewModel = DataContext as ModuleAdaptingTableControlViewModel;

            if (null == viewModel)
                return;

            // The target batch is the TableBatchLink bound to the tab the rows were dropped on.
            var batchName = ((e.Source as FrameworkElement)?.DataContext as TableBatchLink)?.Name;

            if (null == batchName)
                return;

            var recordsToMigrate = new List<TamsCompositeResult>();

            // Only an ObservableCollection<object> is read, and items that are not
            // TamsCompositeResult are dropped. If nothing matches, ApplyBatch still runs with an
            // empty list.
            if (e.Data.GetData("Records") is System.Collections.ObjectModel.ObservableCollection<object> records)
            {
                foreach (var r in records)
                {
                    if (r is TamsCompositeResult ir)
                    {
                        recordsToMigrate.Add(ir);
                    }
                }
            }

            // Fire and forget; provide our own error handling
            AsyncHelper.RunAndForget(viewModel.ApplyBatch(batchName, recordsToMigrate));
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to apply batch through drag and drop.");
        }
    }

    /// <summary>
    /// A left click opens the button's context menu directly below it; marking the event handled
    /// stops normal click processing.
    /// </summary>
    private void OverflowButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var button = sender as Button;
        if (button?.ContextMenu != null)
        {
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Puts the default batch first (name compared ignoring case), then the rest by most recent
    /// access. Every batch is first placed in the visible list and UpdateLayout is called, so that
    /// tab containers exist and can be measured.
    /// </summary>
    private void BatchTabPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is not ModuleAdaptingTableControlViewModel viewModel)
            return;

        var itemsControl = BatchTabPanel;
        var availableWidth = itemsControl.ActualWidth;
        double totalWidth = 0;

        var visibleList = new List<TableBatchLink>();
        var overflowList = new List<TableBatchLink>();

        var orderedBatches = viewModel.ResultsService.BatchLinks
                .OrderBy(b => string.Equals(b.Name, viewModel.ResultsService.DefaultBatchName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenByDescending(b => b.LastAccessedTime)
                .ToList();

        viewModel.VisibleBatches = orderedBatches.ToObservableCollection();
        viewModel.OverflowBatches = [];
        itemsControl.UpdateLayout();

        // Greedy fill in order. With 300 available and widths 120, 100 and 90, the first two use
        // 220, and 310 would overflow, so the third and all later batches go to overflow even if a
        // later one is narrower.
        for (int i = 0; i < orderedBatches.Count; i++)
        {
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
            if (container == null) continue;

            // Measuring with infinite width makes DesiredSize the tab's natural width.
            container.Measure(
                new Size(double.PositiveInfinity, itemsControl.ActualHeight));
            double itemWidth = container.DesiredSize.Width;

            if (totalWidth + itemWidth <= availableWidth)
            {
                totalWidth += itemWidth;
                visibleList.Add(orderedBatches[i]);
            }
            else
            {
                overflowList.AddRange(orderedBatches.Skip(i));
                break;
            }
        }

        // The final lists replace the temporary all-visible layout.
        viewModel.VisibleBatches = visibleList.ToObservableCollection();
        viewModel.OverflowBatches = overflowList.ToObservableCollection();
    }
}
