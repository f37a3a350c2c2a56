// Stand-in for Syncfusion.UI.Xaml.Grid.GridSelectionController and its current cell manager: selects the
// grid's records and moves and edits the current cell in answer to pointer and keyboard input.
using System.Windows.Input;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid;

/// <summary>
/// Handles the grid's selection; derive from it to change how input selects.
/// </summary>
public class GridSelectionController
{
    public GridSelectionController(SfDataGrid dataGrid)
    {
        DataGrid = dataGrid;
        CurrentCellManager = new GridCurrentCellManager(dataGrid);
    }

    #region Properties

    /// <summary>Gets the grid this controller selects in.</summary>
    public SfDataGrid DataGrid { get; }

    public GridCurrentCellManager CurrentCellManager { get; }

    #endregion

    #region Methods

    /// <summary>Handles a key pressed on the grid.</summary>
    public void HandleKeyDown(KeyEventArgs args) => ProcessKeyDown(args);

    /// <summary>Handles a press on a drawn cell of the grid.</summary>
    internal void HandlePointerPressed(MouseButtonEventArgs args, RowColumnIndex rowColumnIndex) => ProcessPointerPressed(args, rowColumnIndex);

    /// <summary>Selects the record of the pressed cell and makes the cell current; with Ctrl, or in the selection
    /// check box column, toggles the record; with Shift, selects the records from the current row to this one.</summary>
    protected virtual void ProcessPointerPressed(MouseButtonEventArgs args, RowColumnIndex rowColumnIndex)
    {
        object? record = DataGrid.GetRecordAtRowIndex(rowColumnIndex.RowIndex);
        if (record is null)
        {
            return;
        }

        RowColumnIndex current = CurrentCellManager.CurrentRowColumnIndex;
        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && !current.IsEmpty)
        {
            DataGrid.SelectedItems.Clear();
            for (int rowIndex = Math.Min(current.RowIndex, rowColumnIndex.RowIndex); rowIndex <= Math.Max(current.RowIndex, rowColumnIndex.RowIndex); rowIndex++)
            {
                if (DataGrid.GetRecordAtRowIndex(rowIndex) is { } rangeRecord)
                {
                    DataGrid.SelectedItems.Add(rangeRecord);
                }
            }

            return;
        }

        bool toggles = (Keyboard.Modifiers & ModifierKeys.Control) != 0
            || DataGrid.Columns.ElementAtOrDefault(DataGrid.ResolveToGridVisibleColumnIndex(rowColumnIndex.ColumnIndex)) is GridCheckBoxSelectorColumn;
        if (!toggles)
        {
            DataGrid.SelectedItems.Clear();
        }

        if (!DataGrid.SelectedItems.Remove(record))
        {
            DataGrid.SelectedItems.Add(record);
        }

        CurrentCellManager.MoveTo(rowColumnIndex);
        DataGrid.CurrentItem = record;
    }

    /// <summary>Up/Down move the current row and select it, Space toggles the current record, F2 edits the
    /// current cell, Enter/Escape end the edit and Ctrl+C copies the selected records.</summary>
    protected virtual void ProcessKeyDown(KeyEventArgs args)
    {
        RowColumnIndex current = CurrentCellManager.CurrentRowColumnIndex;
        switch (args.Key)
        {
            case Key.Up or Key.Down:
                int rowIndex = current.IsEmpty ? DataGrid.ResolveToRowIndex(0) : current.RowIndex + (args.Key == Key.Up ? -1 : 1);
                object? record = DataGrid.GetRecordAtRowIndex(rowIndex);
                if (record is not null)
                {
                    DataGrid.SelectedItems.Clear();
                    DataGrid.SelectedItems.Add(record);
                    CurrentCellManager.MoveTo(new RowColumnIndex(rowIndex, Math.Max(current.ColumnIndex, 0)));
                    DataGrid.CurrentItem = record;
                }

                args.Handled = true;
                break;
            case Key.Space when DataGrid.GetRecordAtRowIndex(current.RowIndex) is { } currentRecord:
                if (!DataGrid.SelectedItems.Remove(currentRecord))
                {
                    DataGrid.SelectedItems.Add(currentRecord);
                }

                args.Handled = true;
                break;
            case Key.F2:
                args.Handled = CurrentCellManager.BeginEdit();
                break;
            case Key.Enter or Key.Escape:
                args.Handled = CurrentCellManager.EndEdit(args.Key == Key.Enter);
                break;
            case Key.C when (Keyboard.Modifiers & ModifierKeys.Control) != 0:
                DataGrid.GridCopyPaste.Copy();
                args.Handled = true;
                break;
        }
    }

    #endregion
}

/// <summary>
/// The current cell of a grid and its edit state.
/// </summary>
public class GridCurrentCell(RowColumnIndex rowColumnIndex)
{
    public RowColumnIndex RowColumnIndex { get; } = rowColumnIndex;

    /// <summary>Gets whether the cell is being edited.</summary>
    public bool IsEditing { get; internal set; }
}

/// <summary>
/// Moves the grid's current cell and starts and ends its editing.
/// </summary>
public class GridCurrentCellManager
{
    private readonly SfDataGrid _dataGrid;

    internal GridCurrentCellManager(SfDataGrid dataGrid)
    {
        _dataGrid = dataGrid;
    }

    #region Properties

    public RowColumnIndex CurrentRowColumnIndex => CurrentCell?.RowColumnIndex ?? RowColumnIndex.Empty;

    /// <summary>Gets the current cell, or null when there is none.</summary>
    public GridCurrentCell? CurrentCell { get; private set; }

    #endregion

    #region Methods

    /// <summary>Puts the current cell in edit mode if its column allows editing and no handler cancels.</summary>
    public bool BeginEdit()
    {
        if (CurrentCell is null || CurrentCell.IsEditing)
        {
            return false;
        }

        GridColumn? column = _dataGrid.Columns.ElementAtOrDefault(_dataGrid.ResolveToGridVisibleColumnIndex(CurrentCell.RowColumnIndex.ColumnIndex));
        if (column is null || !column.AllowEditing)
        {
            return false;
        }

        CurrentCellBeginEditEventArgs args = new(CurrentCell.RowColumnIndex, column);
        _dataGrid.RaiseCurrentCellBeginEdit(args);
        CurrentCell.IsEditing = !args.Cancel;
        if (CurrentCell.IsEditing)
        {
            _dataGrid.ShowEditor(CurrentCell.RowColumnIndex);
        }

        return CurrentCell.IsEditing;
    }

    /// <summary>Ends editing the current cell; the record keeps what the editor wrote into it when
    /// <paramref name="canCommit"/> is true. Returns whether a cell was being edited.</summary>
    public bool EndEdit(bool canCommit = true)
    {
        if (CurrentCell is not { IsEditing: true })
        {
            return false;
        }

        CurrentCell.IsEditing = false;
        _dataGrid.CloseEditor(CurrentCell.RowColumnIndex, canCommit);
        if (canCommit)
        {
            try
            {
                _dataGrid.RaiseCurrentCellEndEdit(new CurrentCellEndEditEventArgs(CurrentCell.RowColumnIndex));
            }
            catch (Exception exception) when (_dataGrid.RaiseExternalExceptionThrown(exception))
            {
            }
        }

        return true;
    }

    /// <summary>Makes the cell at <paramref name="rowColumnIndex"/> current, ending any edit first.</summary>
    internal void MoveTo(RowColumnIndex rowColumnIndex)
    {
        EndEdit();
        CurrentCell = rowColumnIndex.IsEmpty ? null : new GridCurrentCell(rowColumnIndex);
    }

    #endregion
}
