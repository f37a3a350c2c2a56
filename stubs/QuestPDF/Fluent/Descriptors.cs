// Stand-in for the layout descriptors of the QuestPDF library (QuestPDF.Fluent): the items of a column, row, table and
// layer stack.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Adds the items of a column, from top to bottom.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new();

    internal ColumnDescriptor()
    {
    }

    /// <summary>A new item below the previous ones.</summary>
    public IContainer Item()
    {
        var item = new Container();
        Element.Items.Add(item);
        return item;
    }
}

/// <summary>Adds the items of a row, from left to right.</summary>
public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new();

    internal RowDescriptor()
    {
    }

    /// <summary>An item as wide as its content.</summary>
    public IContainer AutoItem() => Add(null);

    /// <summary>An item sharing the width the auto items leave, in proportion to its size.</summary>
    public IContainer RelativeItem(float size = 1) => Add(size);

    private Container Add(float? relativeSize)
    {
        var item = new Container();
        Element.Items.Add((relativeSize, item));
        return item;
    }
}

/// <summary>Defines the columns of a table.</summary>
public sealed class TableColumnsDefinitionDescriptor
{
    internal TableElement Table { get; }

    internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

    /// <summary>A column of fixed width.</summary>
    public void ConstantColumn(float width, Unit unit = Unit.Point) => Table.Columns.Add((true, width.ToPoints(unit)));

    /// <summary>A column sharing the width the constant columns leave, in proportion to its size.</summary>
    public void RelativeColumn(float size = 1) => Table.Columns.Add((false, size));
}

/// <summary>Adds the columns and cells of a table.</summary>
public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new();

    internal TableDescriptor()
    {
    }

    /// <summary>Defines the columns.</summary>
    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Element));

    /// <summary>A new cell: at the row and column set on it, or else in the next free place.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Element.Cells.Add(cell);
        return cell;
    }
}

/// <summary>Adds layers drawn over one another.</summary>
public sealed class LayersDescriptor
{
    internal LayersElement Element { get; } = new();

    internal LayersDescriptor()
    {
    }

    /// <summary>A layer that does not affect the size.</summary>
    public IContainer Layer() => Add(false);

    /// <summary>The layer that gives the stack its size.</summary>
    public IContainer PrimaryLayer() => Add(true);

    private Container Add(bool primary)
    {
        var layer = new Container();
        // Any number of primary layers is accepted here, and the first one sizes the stack (none
        // gives zero size); QuestPDF requires exactly one.
        Element.Layers.Add((primary, layer));
        return layer;
    }
}
