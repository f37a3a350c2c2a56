// Stand-in for the event arguments of Syncfusion.UI.Xaml.Grid.SfDataGrid's events and for
// GridRecordContextMenuInfo, the command parameter of a record's context menu.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid;

/// <summary>Raised before a cell enters edit mode; set <see cref="CancelEventArgs.Cancel"/> to keep it read-only.</summary>
public class CurrentCellBeginEditEventArgs(RowColumnIndex rowColumnIndex, GridColumn? column) : CancelEventArgs
{
    public RowColumnIndex RowColumnIndex { get; } = rowColumnIndex;

    public GridColumn? Column { get; } = column;
}

/// <summary>Raised after a cell leaves edit mode.</summary>
public class CurrentCellEndEditEventArgs(RowColumnIndex rowColumnIndex) : EventArgs
{
    public RowColumnIndex RowColumnIndex { get; } = rowColumnIndex;
}

/// <summary>Raised for each cell copied to the clipboard; set <see cref="CancelEventArgs.Cancel"/> to leave it out.</summary>
public class GridCopyPasteCellEventArgs(GridColumn column, object? rowData, object? clipBoardValue) : CancelEventArgs
{
    public GridColumn Column { get; } = column;

    public object? RowData { get; } = rowData;

    public object? ClipBoardValue { get; set; } = clipBoardValue;
}

/// <summary>Raised when the grid catches an exception of its own.</summary>
public class ExceptionThrownEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
}

/// <summary>Raised when code outside the grid (a handler, a record's property) throws during a grid operation;
/// set <see cref="Handled"/> to swallow it.</summary>
public class ExternalExceptionThrownEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;

    public bool Handled { get; set; }
}

/// <summary>Raised when dragged rows are dropped on the grid.</summary>
public class GridRowDropEventArgs(ObservableCollection<object> draggingRecords, object? targetRecord) : EventArgs
{
    /// <summary>Gets the records being dragged.</summary>
    public ObservableCollection<object> DraggingRecords { get; } = draggingRecords;

    /// <summary>Gets the record index the rows were dropped on.</summary>
    public object? TargetRecord { get; } = targetRecord;
}

/// <summary>Raised when the selected items change.</summary>
public class GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems) : EventArgs
{
    public IList<object> AddedItems { get; } = addedItems;

    public IList<object> RemovedItems { get; } = removedItems;
}

/// <summary>Raised before the sort columns change.</summary>
public class GridSortColumnsChangingEventArgs(NotifyCollectionChangedAction action, IList<SortColumnDescription> addedItems, IList<SortColumnDescription> removedItems) : CancelEventArgs
{
    public NotifyCollectionChangedAction Action { get; } = action;

    public IList<SortColumnDescription> AddedItems { get; } = addedItems;

    public IList<SortColumnDescription> RemovedItems { get; } = removedItems;
}

/// <summary>Raised before a column's filter changes.</summary>
public class GridFilterEventArgs(GridColumn column, List<FilterPredicate>? filterPredicates) : CancelEventArgs
{
    public GridColumn Column { get; } = column;

    public List<FilterPredicate>? FilterPredicates { get; } = filterPredicates;
}

/// <summary>
/// The parameter a record's context menu passes to its commands: the grid and the record.
/// </summary>
public class GridRecordContextMenuInfo
{
    public SfDataGrid? DataGrid { get; set; }

    public object? Record { get; set; }

    /// <summary>Gets or sets whether the menu is shown.</summary>
    public bool Visible { get; set; } = true;
}
