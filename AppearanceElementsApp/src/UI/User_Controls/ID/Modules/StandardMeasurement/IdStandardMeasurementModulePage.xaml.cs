using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.Resources.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    /// <summary>
    /// Interaction logic for IdStandardMeasurementModulePage.xaml
    /// </summary>
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "This page legitimately coordinates the entire ID module UI: batch tabs, data grid drag-drop, export, screenshot, ResultsService and the Ometrix launcher. Splitting it into partial classes or extracting a service would obscure rather than clarify intent.")]
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "Many small event handlers (drag/drop, key bindings, zoom reset, batch tab management) push cyclomatic complexity above the threshold but each block is local and easy to follow. Refactoring them now would just shuffle code.")]
    public partial class IdStandardMeasurementModulePage
    {
        /// <summary>
        /// Drag format shared by the grid's drag source and the drop targets. The payload is a
        /// List&lt;IdCompositeResult&gt;, and drop handlers accept only that exact type.
        /// </summary>
        private const string IdRowsDragFormat = "IdCompositeResults";

        private System.Windows.Point _rowDragStart;
        private bool _rowDragCandidate;
        private object? _pressedRowItem;
        private bool _selectionCollapsePending;

        private DispatcherTimer? _batchTabsUpdateTimer;
        private IdStandardMeasurementModuleViewModel? _subscribedVm;

        public IdStandardMeasurementModulePage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not IdStandardMeasurementModuleViewModel vm) return;
            // Loaded can fire again for the same page; this keeps one subscription per view model
            // so handlers aren't attached twice.
            if (ReferenceEquals(_subscribedVm, vm)) return; // already subscribed for this VM instance

            // Detaches from a previous view model first, so after a DataContext change the old
            // ResultsService no longer calls into this page.
            UnsubscribeBatchEvents();
            vm.ResultsService.BatchLinksUpdated += BatchLinks_Updated;
            vm.ResultsService.BatchLinks.CollectionChanged += BatchLinks_CollectionChanged;
            _subscribedVm = vm;

            ScheduleRecalculateBatchTabs();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeBatchEvents();
        }

        private void UnsubscribeBatchEvents()
        {
            if (_subscribedVm == null) return;
            _subscribedVm.ResultsService.BatchLinksUpdated -= BatchLinks_Updated;
            _subscribedVm.ResultsService.BatchLinks.CollectionChanged -= BatchLinks_CollectionChanged;
            _subscribedVm = null;
        }

        /// <summary>
        /// Changes to the batch list, batch updates and panel resizes arriving close together
        /// collapse into one recalculation 100 ms after the last. Stop then Start restarts the
        /// interval, and the -= before += keeps exactly one Tick handler however often this runs.
        /// </summary>
        private void ScheduleRecalculateBatchTabs()
        {
            _batchTabsUpdateTimer ??= new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),
                IsEnabled = false
            };

            // Restart the debounce timer
            _batchTabsUpdateTimer.Tick -= BatchTabsUpdateTimer_Tick;
            _batchTabsUpdateTimer.Tick += BatchTabsUpdateTimer_Tick;
            _batchTabsUpdateTimer.Stop();
            _batchTabsUpdateTimer.Start();
        }

        private void BatchTabsUpdateTimer_Tick(object? sender, EventArgs e)
        {
            // Stopped first so the timer stays one-shot. A recalculation can resize the panel, and
            // that reschedules through SizeChanged.
            _batchTabsUpdateTimer?.Stop();
            RecalculateBatchTabs();
        }

        private void BatchLinks_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleRecalculateBatchTabs();
        }

        private void BatchLinks_Updated(object? sender, EventArgs e)
        {
            ScheduleRecalculateBatchTabs();
        }

        private void BatchTabPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScheduleRecalculateBatchTabs();
        }

        private void RecalculateBatchTabs()
        {
            if (DataContext is not IdStandardMeasurementModuleViewModel viewModel) return;
            if (BatchTabPanel is not { } panel) return;

            var availableWidth = panel.ActualWidth;
            // Zero width occurs before the panel is laid out; both lists are then cleared.
            if (availableWidth <= 0 || viewModel.ResultsService?.BatchLinks is not { } batchLinks || batchLinks.Count == 0)
            {
                viewModel.VisibleBatches = new ObservableCollection<TableBatchLink>();
                viewModel.OverflowBatches = new ObservableCollection<TableBatchLink>();
                return;
            }

            // The default batch comes first (name matched ignoring case), then the most recently
            // accessed.
            var sortedBatches = batchLinks
                .OrderBy(b => string.Equals(b.Name, viewModel.ResultsService.DefaultBatchName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenByDescending(b => b.LastAccessedTime)
                .ToList();

            // Check whether the sorted data changed to avoid UI-thrashing loops
            if (!sortedBatches.SequenceEqual(viewModel.VisibleBatches))
            {
                // Every batch is put into VisibleBatches first so the panel generates a container
                // for each. The measuring loop below needs those containers.
                viewModel.VisibleBatches = new ObservableCollection<TableBatchLink>(sortedBatches);
            }

            // Let WPF measure items linearly to calculate their width
            // without trying to create one at a time.
            panel.UpdateLayout();

            double currentWidth = 0;
            var visibleList = new List<TableBatchLink>(sortedBatches.Count);
            var overflowList = new List<TableBatchLink>();

            for (int i = 0; i < sortedBatches.Count; i++)
            {
                // Items without a generated container are skipped and end up in neither list.
                if (panel.ItemContainerGenerator.ContainerFromIndex(i) is not FrameworkElement container) continue;
                
                // Infinite width yields each tab's natural width; height stays bounded by the
                // panel.
                container.Measure(new Size(double.PositiveInfinity, panel.ActualHeight));
                double w = container.DesiredSize.Width;

                // Greedy fill in sorted order. E.g. width 300 and tabs 120, 100, 90: the first two
                // fit (220), the third would make 310, so it and every later tab overflow even if
                // a later one is narrower.
                if ((currentWidth + w) <= availableWidth)
                {
                    currentWidth += w;
                    visibleList.Add(sortedBatches[i]);
                }
                else
                {
                    // Once over the limit, everything is overflow
                    overflowList.AddRange(sortedBatches.Skip(i));
                    break;
                }
            }

            // Replacing the collection re-renders the panel and can resize it, which would
            // schedule another pass. Assigning only on a real difference stops that loop.
            if (!visibleList.SequenceEqual(viewModel.VisibleBatches))
            {
                viewModel.VisibleBatches = new ObservableCollection<TableBatchLink>(visibleList);
            }

            if (!overflowList.SequenceEqual(viewModel.OverflowBatches))
            {
                viewModel.OverflowBatches = new ObservableCollection<TableBatchLink>(overflowList);
            }
        }

        private void OverflowButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the overflow menu below the button on press and marks the press handled so it
            // does not also reach the button.
            if (sender is Button btn && btn.ContextMenu != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = PlacementMode.Bottom;
                btn.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void BatchTabDrop(object? sender, DragEventArgs e)
        {
            try
            {
                if (DataContext is not IdStandardMeasurementModuleViewModel vm) return;

                var batchName = ((sender as FrameworkElement)?.DataContext as TableBatchLink)?.Name;
                if (batchName == null) return;

                // Empty drag payloads are ignored.
                if (e.Data.GetData(IdRowsDragFormat) is not List<IdCompositeResult> rows || rows.Count <= 0) return;

                // The batch change is started and not awaited, so the drop returns at once.
                AsyncHelper.RunAndForget(vm.ApplyBatch(batchName, rows));
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Failed to apply batch through drag and drop.");
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void BtnResetPreviewImageClick(object sender, RoutedEventArgs e)
        {
            var parentGrid = ((Button)sender).FindParentOfType<Grid>();

            var zoomControls = parentGrid.FindVisualChildren<ZoomBorderControl>().ToList();
            if (zoomControls.Count > 0)
                zoomControls[0].Reset();
        }

        private void ExportDrop(object? sender, DragEventArgs e)
        {
            try
            {
                _ = ((Button)sender!).DataContext;
            }
            catch (Exception exception)
            {
                Ioc.Resolve<IDialogService>().ShowMessageBox(
                    "LOC_Error",
                    "LOC_Error_Unable_To_Export",
                    [exception.Message],
                    MessageIcons.Error);
            }
        }

        private void OpenOmetrixClick(object sender, RoutedEventArgs e)
        {
            _ = ((Button)sender).DataContext;
        }

        private void Btn_Screenshot_Click(object sender, RoutedEventArgs e)
        {
            Ioc.Resolve<IScreenshotService>().TakeScreenshot();
        }

        private void IdDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measured relative to the window, the same way as in PreviewMouseMove.
            _rowDragStart = e.GetPosition(null);
            _pressedRowItem = null;
            _selectionCollapsePending = false;

            // Any primary-button press clears the drag candidate first. We only re-arm it
            // for a press that lands in a row that was ALREADY selected when the mouse
            // arrived — i.e. the user grabbed the selection. A press in an unselected row
            // has no drag intent (it just changes the selection, optionally with
            // Ctrl/Shift), so it must NOT start a drag. Checking selection state rather
            // than modifier keys also handles re-clicking a row that is the sole member
            // of a multi-select set (no modifiers, but it is already selected).
            _rowDragCandidate = false;

            // Find the DataGridRow that was actually clicked
            if (e.OriginalSource is not Visual originalSource) return;
            var row = originalSource.FindParentOfType<DataGridRow>();
            // Rows in edit mode never start a drag, so presses inside an editor behave normally.
            if (row is not { IsSelected: true, IsEditing: false }) return;

            _rowDragCandidate = true;

            // WPF only collapses a multi-selection on click if we mark the event handled; doing so
            // here would freeze the whole multi-selection until the mouse-up decides whether this
            // click was really a drag — so do it ourselves: hold the set and re-apply the collapse
            // only if the mouse is released in the same row without moving. Left to WPF, a drag
            // abandoned on mouse-up would refocus the whole grid (every row highlighted).
            // Ctrl/Shift+clicks add or extend the selection and keep behaving as normal.
            if (originalSource.FindParentOfType<CheckBox>() != null) return;
            // Only a plain click in a multi-selection defers the collapse. Checkbox presses
            // returned above and still reach the checkbox.
            if (sender is DataGrid { SelectedItems.Count: > 1 }
                && Keyboard.Modifiers == ModifierKeys.None)
            {
                _pressedRowItem = row.Item;
                _selectionCollapsePending = true;
                e.Handled = true;
            }
        }

        private void IdDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the grid abandons a pending drag and a pending collapse, and the selection
            // stays as it is.
            _rowDragCandidate = false;
            _selectionCollapsePending = false;
        }

        private void IdDataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_rowDragCandidate
                || e.LeftButton != MouseButtonState.Pressed
                || sender is not DataGrid grid)
            {
                return;
            }

            var pos = e.GetPosition(null);
            // Movement below the system drag threshold on both axes is ignored, so a jittery click
            // is not taken as a drag.
            if (Math.Abs(pos.X - _rowDragStart.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(pos.Y - _rowDragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var selected = grid.SelectedItems.OfType<IdCompositeResult>().ToList();
            if (selected.Count == 0) return;

            // Both flags are cleared before DoDragDrop, which returns only when the drag ends, so
            // the following mouse-up does not collapse the selection.
            _rowDragCandidate = false;
            _selectionCollapsePending = false;

            var dragData = new DataObject(IdRowsDragFormat, selected);
            DragDrop.DoDragDrop(grid, dragData, DragDropEffects.Move);
        }

        private void IdDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_selectionCollapsePending
                && sender is DataGrid grid
                && _pressedRowItem is { } pressed)
            {
                // Reached only for a plain press and release inside a multi-selection with no
                // drag: the selection collapses to the pressed row.
                grid.SelectedItems.Clear();
                grid.SelectedItem = pressed;
            }

            _selectionCollapsePending = false;
            _rowDragCandidate = false;
        }

        private void Btn_Delete_Drop(object sender, DragEventArgs e)
        {
            if (DataContext is not IdStandardMeasurementModuleViewModel vm) return;

            if (e.Data.GetData(IdRowsDragFormat) is List<IdCompositeResult> rows && rows.Count > 0)
            {
                vm.DeleteRowsCommand.Execute(rows);
            }
        }

        private void IdDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (sender is not DataGrid grid
                || DataContext is not IdStandardMeasurementModuleViewModel vm)
            {
                return;
            }

            // SetDisplayIndex on each column during drag-drop has already produced the
            // user's chosen visual order. Walk the grid's columns in display order and
            // capture the binding path that drives each one.
            var orderedFields = grid.Columns
                .OrderBy(column => column.DisplayIndex)
                .Select(GetColumnBindingPath)
                .Where(path => path != null)
                .Cast<string>()
                .ToList();

            // Save Settings After Reorder.
            vm.ApplyColumnOrder(orderedFields);
        }

        private static string? GetColumnBindingPath(DataGridColumn column)
        {
            // Template or non-Binding columns yield null and are left out of the saved order.
            if (column is not DataGridBoundColumn { Binding: Binding binding }) return null;
            return binding.Path.Path;
        }

        #region Row Selection
        private void IdDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not DataGrid grid)
                return;

            if (DataContext is not IdStandardMeasurementModuleViewModel viewModel)
                return;

            var selectedRows = grid.SelectedItems.OfType<IdCompositeResult>().ToList();
            viewModel.SelectedTableRows = selectedRows;
        }
        #endregion

        private void IdDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit
                || e.Row.Item is not IdCompositeResult row
                || DataContext is not IdStandardMeasurementModuleViewModel viewModel)
            {
                return;
            }

            // Null for columns without a Binding; the pair is passed on as-is.
            var binding = GetColumnBindingPath(e.Column);

            // Defer to the end of the next dispatcher pass so DataGrid's cell-edit state
            // is settled before the ViewModel re-saves.
            Dispatcher.BeginInvoke(() =>
                viewModel.TableCellEditedCommand.Execute((row, binding)));
        }

        private void IdDataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGrid grid)
                return;

            // Preserve the standard WPF behaviour that a right click on an unselected
            // row promotes that row to the current selection before the context menu
            // fires.
            if (e.OriginalSource is not Visual originalSource)
                return;

            var row = originalSource.FindParentOfType<DataGridRow>();
            if (row == null || row.IsSelected)
                return;

            // Right-clicking an already selected row keeps the whole selection, so the context
            // menu acts on all selected rows.
            grid.SelectedItems.Clear();
            grid.SelectedItem = row.Item;
        }
    }
}
