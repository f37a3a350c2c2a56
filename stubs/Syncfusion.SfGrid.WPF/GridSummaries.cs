// Stand-in for Syncfusion.UI.Xaml.Grid's summary rows and columns, group and sort column descriptions:
// data holders the application's view models fill and bind the grid to.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.Data;

namespace Syncfusion.UI.Xaml.Grid;

/// <summary>A summary shown for a column.</summary>
public interface ISummaryColumn
{
    string Name { get; set; }

    string MappingName { get; set; }

    string Format { get; set; }

    SummaryType SummaryType { get; set; }
}

/// <summary>
/// A summary of one column: an aggregate of its values, shown with a format such as "{Min}".
/// </summary>
public class GridSummaryColumn : ISummaryColumn
{
    public string Name { get; set; } = string.Empty;

    public string MappingName { get; set; } = string.Empty;

    public string Format { get; set; } = string.Empty;

    public SummaryType SummaryType { get; set; }
}

/// <summary>
/// A summary row: a title and the summaries of some columns.
/// </summary>
public class GridSummaryRow
{
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the title text (may contain summary placeholders).</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Gets or sets how many columns the title spans.</summary>
    public int TitleColumnCount { get; set; }

    /// <summary>Gets or sets whether the summaries are shown in the title row instead of per column.</summary>
    public bool ShowSummaryInRow { get; set; } = true;

    public ObservableCollection<ISummaryColumn> SummaryColumns { get; set; } = new();
}

/// <summary>A column the grid groups its records by.</summary>
public class GroupColumnDescription
{
    public string ColumnName { get; set; } = string.Empty;
}

/// <summary>The columns the grid groups by, outermost first.</summary>
public class GroupColumnDescriptions : ObservableCollection<GroupColumnDescription>
{
}

/// <summary>A column the grid sorts by, and the direction.</summary>
public class SortColumnDescription
{
    public string ColumnName { get; set; } = string.Empty;

    public ListSortDirection SortDirection { get; set; }
}
