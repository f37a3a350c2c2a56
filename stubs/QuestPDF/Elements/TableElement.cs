// Part of the QuestPDF stand-in (layout of the QuestPDF library's Table): cells in rows and columns.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Cells in rows and columns. Constant columns have a fixed width; relative columns share the rest. A row is as
/// high as its highest cell; a page may break between rows.
/// </summary>
internal sealed class TableElement : Element
{
    #region Properties

    /// <summary>The columns: constant width in points, or relative size.</summary>
    public List<(bool Constant, float Size)> Columns { get; } = [];

    /// <summary>The cells in the order they were added.</summary>
    public List<TableCell> Cells { get; } = [];

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var widths = ColumnWidths(width);
        return new XSize(widths.Sum(), Rows(context, widths).Sum(row => row.Height));
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var widths = ColumnWidths(box.Width);
        var y = box.Y;
        foreach (var row in Rows(context, widths))
        {
            DrawRow(context, row, widths, box.X, y);
            y += row.Height;
        }
    }

    /// <inheritdoc/>
    public override IEnumerable<Block> Split(RenderContext context, double width)
    {
        var widths = ColumnWidths(width);
        return Rows(context, widths)
            .Select(row => new Block(row.Height, (drawContext, x, y) => DrawRow(drawContext, row, widths, x, y)))
            .ToList();
    }

    /// <summary>The width of each column.</summary>
    private double[] ColumnWidths(double width)
    {
        var constant = Columns.Where(column => column.Constant).Sum(column => (double)column.Size);
        var relative = Columns.Where(column => !column.Constant).Sum(column => (double)column.Size);
        var left = Math.Max(0, width - constant);
        return Columns.Select(column => column.Constant ? column.Size : relative > 0 ? left * column.Size / relative : 0).ToArray();
    }

    /// <summary>The rows in order, each with its cells (and their columns) and height.</summary>
    private List<(List<(TableCell Cell, int Column)> Cells, double Height)> Rows(RenderContext context, double[] widths)
    {
        var placed = new SortedDictionary<uint, List<(TableCell Cell, int Column)>>();
        var taken = new HashSet<(uint Row, uint Column)>();
        uint row = 1, column = 0;

        foreach (var cell in Cells)
        {
            if (cell.Row is null && cell.Column is null)
            {
                // After the previous cell, in the next free place.
                do
                {
                    column++;
                    if (column > Math.Max(1, widths.Length))
                    {
                        row++;
                        column = 1;
                    }
                } while (taken.Contains((row, column)));
            }
            else
            {
                row = cell.Row ?? row;
                column = cell.Column ?? 1;
            }

            taken.Add((row, column));
            if (!placed.TryGetValue(row, out var cells))
            {
                placed[row] = cells = [];
            }

            cells.Add((cell, (int)column - 1));
        }

        return placed.Values
            .Select(cells => (cells, cells.Select(entry => entry.Cell.Measure(context, CellWidth(widths, entry.Column), double.PositiveInfinity).Height).DefaultIfEmpty(0).Max()))
            .ToList();
    }

    private static double CellWidth(double[] widths, int column) => column >= 0 && column < widths.Length ? widths[column] : 0;

    private static void DrawRow(RenderContext context, (List<(TableCell Cell, int Column)> Cells, double Height) row, double[] widths, double x, double y)
    {
        foreach (var (cell, column) in row.Cells)
        {
            var cellX = x + widths.Take(Math.Max(0, column)).Sum();
            cell.Draw(context, new XRect(cellX, y, CellWidth(widths, column), row.Height));
        }
    }

    #endregion
}
