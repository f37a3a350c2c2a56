// Stand-in for Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex: a cell's row and column index in the grid
// (row 0 is the header row).
namespace Syncfusion.UI.Xaml.ScrollAxis;

/// <summary>
/// The row and column index of a grid cell.
/// </summary>
public readonly record struct RowColumnIndex(int RowIndex, int ColumnIndex)
{
    /// <summary>No cell.</summary>
    public static RowColumnIndex Empty { get; } = new(-1, -1);

    /// <summary>Gets whether this is <see cref="Empty"/>.</summary>
    public bool IsEmpty => RowIndex < 0 || ColumnIndex < 0;
}
