// Stand-in for Syncfusion.UI.Xaml.Grid's GridIndexResolver, GridColumnSizer, GridRowDragDropController and
// GridCutCopyPaste: row/record/column index mapping, column auto-sizing, the row drop event and copying
// the selected records to the clipboard.
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Syncfusion.Data;

namespace Syncfusion.UI.Xaml.Grid;

/// <summary>
/// Maps between the grid's row indexes (row 0 is the header) and the view's record indexes, and between
/// column indexes (after one indent column per group level) and indexes in <see cref="SfDataGrid.Columns"/>.
/// </summary>
public static class GridIndexResolver
{
    private const int HeaderRowCount = 1;

    public static int ResolveToRowIndex(this SfDataGrid dataGrid, int recordIndex) => recordIndex < 0 ? -1 : recordIndex + HeaderRowCount;

    public static int ResolveToRecordIndex(this SfDataGrid dataGrid, int rowIndex) => rowIndex < HeaderRowCount ? -1 : rowIndex - HeaderRowCount;

    public static int ResolveToGridVisibleColumnIndex(this SfDataGrid dataGrid, int columnIndex) =>
        columnIndex - (dataGrid.GroupColumnDescriptions?.Count ?? 0);
}

/// <summary>
/// Works out the width of columns without a set width from their header and cell texts.
/// </summary>
public class GridColumnSizer
{
    #region Fields

    private readonly SfDataGrid _dataGrid;
    private readonly Dictionary<GridColumn, double> _autoWidths = new();

    #endregion

    internal GridColumnSizer(SfDataGrid dataGrid)
    {
        _dataGrid = dataGrid;
    }

    #region Properties

    public FontFamily FontFamily { get; set; } = SystemFonts.MessageFontFamily;

    public double FontSize { get; set; } = SystemFonts.MessageFontSize;

    /// <summary>Gets or sets the room a sortable column's header keeps for the sort icon.</summary>
    public double SortIconWidth { get; set; } = 20;

    /// <summary>Gets or sets the room a filterable column's header keeps for the filter icon.</summary>
    public double FilterIconWidth { get; set; } = 20;

    #endregion

    #region Methods

    /// <summary>Sets every column's <see cref="GridColumn.ActualWidth"/>, measuring auto-sized columns once.</summary>
    public void Refresh()
    {
        foreach (GridColumn column in _dataGrid.Columns)
        {
            column.ActualWidth = column.IsHidden ? 0
                : !double.IsNaN(column.Width) ? column.Width
                : _autoWidths.TryGetValue(column, out double width) ? width
                : _autoWidths[column] = Measure(column);
        }
    }

    /// <summary>Forgets the measured widths, so the next <see cref="Refresh"/> measures again.</summary>
    public void ResetAutoCalculationforAllColumns() => _autoWidths.Clear();

    private double Measure(GridColumn column)
    {
        const double cellPadding = 8;
        double width = TextWidth(column.HeaderText) + (column.AllowSorting ? SortIconWidth : 0) + (column.AllowFiltering ? FilterIconWidth : 0);
        if (_dataGrid.View is { } view)
        {
            IPropertyAccessProvider accessor = view.GetPropertyAccessProvider();
            foreach (RecordEntry record in view.Records)
            {
                width = Math.Max(width, TextWidth(accessor.GetValue(record.Data, column.MappingName)?.ToString() ?? string.Empty));
            }
        }

        return width + cellPadding;
    }

    private double TextWidth(string text) => new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface(FontFamily.Source), FontSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;

    #endregion
}

/// <summary>
/// Reports rows dropped on a row of the grid.
/// </summary>
public class GridRowDragDropController
{
    public event EventHandler<GridRowDropEventArgs>? Drop;

    internal void RaiseDrop(SfDataGrid dataGrid, GridRowDropEventArgs args) => Drop?.Invoke(dataGrid, args);
}

/// <summary>
/// Copies the selected records' visible cells to the clipboard as tab-separated text.
/// </summary>
public class GridCutCopyPaste
{
    private readonly SfDataGrid _dataGrid;

    internal GridCutCopyPaste(SfDataGrid dataGrid)
    {
        _dataGrid = dataGrid;
    }

    /// <summary>Copies one line per selected record; handlers of CopyGridCellContent may change or leave out cells.</summary>
    public void Copy()
    {
        try
        {
            if (_dataGrid.View is null || _dataGrid.SelectedItems.Count == 0)
            {
                return;
            }

            IPropertyAccessProvider accessor = _dataGrid.View.GetPropertyAccessProvider();
            List<GridColumn> columns = _dataGrid.Columns.Where(column => !column.IsHidden).ToList();
            StringBuilder text = new();
            foreach (object record in _dataGrid.SelectedItems)
            {
                List<string> cells = new();
                foreach (GridColumn column in columns)
                {
                    GridCopyPasteCellEventArgs args = new(column, record, accessor.GetValue(record, column.MappingName));
                    _dataGrid.RaiseCopyGridCellContent(args);
                    if (!args.Cancel)
                    {
                        cells.Add(Convert.ToString(args.ClipBoardValue, CultureInfo.CurrentCulture) ?? string.Empty);
                    }
                }

                text.AppendLine(string.Join('\t', cells));
            }

            Clipboard.SetText(text.ToString());
        }
        catch (Exception exception)
        {
            _dataGrid.RaiseExceptionThrown(exception);
        }
    }
}
