// Stand-in for Syncfusion.UI.Xaml.Grid's column types (GridColumn and the text, numeric, date, combo box,
// template and check-box selector columns) and the Columns collection: data holders describing the columns
// a grid shows; the application's modules and factories build them.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Syncfusion.Windows.Shared;

namespace Syncfusion.UI.Xaml.Grid;

/// <summary>
/// A grid column: which property it shows and what the user may do with it.
/// </summary>
public abstract class GridColumn : DependencyObject
{
    private string? _headerText;

    /// <summary>Gets or sets the name (property path) of the records' property the column shows.</summary>
    public string MappingName { get; set; } = string.Empty;

    /// <summary>Gets or sets the header text; the mapping name when none is set.</summary>
    public string HeaderText
    {
        get => _headerText ?? MappingName;
        set => _headerText = value;
    }

    /// <summary>Gets or sets whether the column is hidden.</summary>
    public bool IsHidden { get; set; }

    public bool AllowDragging { get; set; }

    public bool AllowEditing { get; set; }

    public bool AllowResizing { get; set; }

    public bool AllowFiltering { get; set; }

    public bool AllowSorting { get; set; } = true;

    public bool AllowGrouping { get; set; } = true;

    /// <summary>Gets or sets the width; NaN sizes the column to its content.</summary>
    public double Width { get; set; } = double.NaN;

    /// <summary>Gets the width the column sizer worked out (or <see cref="Width"/> when set).</summary>
    public double ActualWidth { get; internal set; } = double.NaN;

    /// <summary>Gets or sets the style of the column's cells (target type <see cref="GridCell"/>).</summary>
    public Style? CellStyle { get; set; }

    /// <summary>Gets or sets the binding a cell shows instead of the mapped value.</summary>
    public BindingBase? DisplayBinding { get; set; }

    /// <summary>Gets or sets the alignment of the cells' text.</summary>
    public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;

    /// <summary>Gets or sets the template of the column header.</summary>
    public DataTemplate? HeaderTemplate { get; set; }

    /// <summary>Gets the kind of cell the column shows ("TextBox", "Numeric", …).</summary>
    public abstract string CellType { get; }
}

/// <summary>A column showing text.</summary>
public class GridTextColumn : GridColumn
{
    public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

    public TextTrimming TextTrimming { get; set; } = TextTrimming.None;

    public override string CellType => "TextBox";
}

/// <summary>A column showing numbers.</summary>
public class GridNumericColumn : GridColumn
{
    public GridNumericColumn()
    {
        TextAlignment = TextAlignment.Right;
    }

    /// <summary>Gets or sets the text shown for a null value.</summary>
    public string NullText { get; set; } = string.Empty;

    /// <summary>Gets or sets whether a cell may be left empty.</summary>
    public bool AllowNullValue { get; set; }

    /// <summary>Gets or sets the number of decimal digits shown.</summary>
    public int NumberDecimalDigits { get; set; } = 2;

    public override string CellType => "Numeric";
}

/// <summary>A column showing dates and times.</summary>
public class GridDateTimeColumn : GridColumn
{
    /// <summary>Gets or sets a .NET date/time format string that replaces <see cref="Pattern"/>.</summary>
    public string? CustomPattern { get; set; }

    public DateTimePattern Pattern { get; set; } = DateTimePattern.ShortDate;

    public override string CellType => "DateTime";
}

/// <summary>A column edited with a combo box.</summary>
public class GridComboBoxColumn : GridColumn
{
    public override string CellType => "ComboBox";
}

/// <summary>A column whose cells are drawn from a template.</summary>
public class GridTemplateColumn : GridColumn
{
    public DataTemplate? CellTemplate { get; set; }

    /// <summary>Gets or sets whether the cell template's content is the mapped value instead of the record.</summary>
    public bool SetCellBoundValue { get; set; }

    public override string CellType => "Template";
}

/// <summary>A column of check boxes that select rows (a template column drawing a check box).</summary>
public class GridCheckBoxSelectorColumn : GridTemplateColumn
{
    /// <summary>Gets or sets whether the header shows a select-all check box.</summary>
    public bool AllowCheckBoxOnHeader { get; set; }

    public override string CellType => "CheckBoxSelector";
}

/// <summary>
/// The columns of a grid.
/// </summary>
public class Columns : ObservableCollection<GridColumn>
{
    /// <summary>Gets the column with the given mapping name, or null.</summary>
    public GridColumn? this[string mappingName] => this.FirstOrDefault(column => column.MappingName == mappingName);
}

/// <summary>
/// A grid cell; the target type of <see cref="GridColumn.CellStyle"/>.
/// </summary>
public class GridCell : System.Windows.Controls.ContentControl
{
}
