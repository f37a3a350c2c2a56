// Stand-in for the container extensions of the QuestPDF library (QuestPDF.Fluent): each call puts an element into
// the slot and, for decorations, returns the slot inside it.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Fills slots with elements.</summary>
public static class ContainerExtensions
{
    #region Layout

    /// <summary>Lets the handler fill the slot.</summary>
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    /// <summary>Passes the slot through the handler (a reusable style) and returns the slot it gives back.</summary>
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    /// <summary>Items stacked from top to bottom.</summary>
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Put(container, descriptor.Element);
    }

    /// <summary>Items side by side.</summary>
    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        Put(container, descriptor.Element);
    }

    /// <summary>A table.</summary>
    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Put(container, descriptor.Element);
    }

    /// <summary>Layers drawn over one another.</summary>
    public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
    {
        var descriptor = new LayersDescriptor();
        handler(descriptor);
        Put(container, descriptor.Element);
    }

    /// <summary>Places a table cell in a row (1-based).</summary>
    public static ITableCellContainer Row(this ITableCellContainer cell, uint row)
    {
        ((TableCell)cell).Row = row;
        return cell;
    }

    /// <summary>Places a table cell in a column (1-based).</summary>
    public static ITableCellContainer Column(this ITableCellContainer cell, uint column)
    {
        ((TableCell)cell).Column = column;
        return cell;
    }

    #endregion

    #region Content

    /// <summary>A text.</summary>
    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        descriptor.Span(text);
        Put(container, descriptor.Text);
        return new TextSpanDescriptor(style => descriptor.Text.Style = style(descriptor.Text.Style));
    }

    /// <summary>A text made of spans, page numbers and elements.</summary>
    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Put(container, descriptor.Text);
    }

    /// <summary>A PNG or JPEG image.</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] imageData)
    {
        var image = new ImageElement(imageData);
        Put(container, image);
        return new ImageDescriptor(image);
    }

    /// <summary>A horizontal line.</summary>
    public static LineDescriptor LineHorizontal(this IContainer container, float thickness, Unit unit = Unit.Point)
    {
        var line = new LineElement(thickness.ToPoints(unit));
        Put(container, line);
        return new LineDescriptor(line);
    }

    /// <summary>Makes the content a link to a web address.</summary>
    public static IContainer Hyperlink(this IContainer container, string url) => Put(container, new HyperlinkElement(url));

    #endregion

    #region Padding

    /// <summary>Space on all sides.</summary>
    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, value, value, value, value, unit);

    /// <summary>Space above and below.</summary>
    public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, value, 0, value, 0, unit);

    /// <summary>Space left and right.</summary>
    public static IContainer PaddingHorizontal(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, value, 0, value, unit);

    /// <summary>Space above.</summary>
    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, value, 0, 0, 0, unit);

    /// <summary>Space below.</summary>
    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, 0, value, 0, unit);

    /// <summary>Space on the left.</summary>
    public static IContainer PaddingLeft(this IContainer container, float value, Unit unit = Unit.Point) =>
        Pad(container, 0, 0, 0, value, unit);

    #endregion

    #region Decoration

    /// <summary>A border on all sides.</summary>
    public static IContainer Border(this IContainer container, float value, Unit unit = Unit.Point) =>
        EditBorder(container, border => border.Top = border.Right = border.Bottom = border.Left = value.ToPoints(unit));

    /// <summary>A border along the bottom.</summary>
    public static IContainer BorderBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        EditBorder(container, border => border.Bottom = value.ToPoints(unit));

    /// <summary>The colour of the border just set (a new border, of no width, when there is none).</summary>
    public static IContainer BorderColor(this IContainer container, Color color) =>
        EditBorder(container, border => border.Color = color);

    /// <summary>A background colour.</summary>
    public static IContainer Background(this IContainer container, Color color) =>
        Put(container, new BackgroundElement { Color = color });

    #endregion

    #region Size and position

    /// <summary>Takes the whole width offered.</summary>
    public static IContainer ExtendHorizontal(this IContainer container) => Put(container, new ExtendElement());

    /// <summary>Draws the content at its own size.</summary>
    public static IContainer Shrink(this IContainer container) => Put(container, new ShrinkElement());

    /// <summary>Keeps the content on one page.</summary>
    public static IContainer ShowEntire(this IContainer container) => Put(container, new ShowEntireElement());

    /// <summary>Aligns the content to the left.</summary>
    public static IContainer AlignLeft(this IContainer container) => Align(container, HorizontalAlignment.Left, null);

    /// <summary>Centres the content horizontally.</summary>
    public static IContainer AlignCenter(this IContainer container) => Align(container, HorizontalAlignment.Center, null);

    /// <summary>Aligns the content to the right.</summary>
    public static IContainer AlignRight(this IContainer container) => Align(container, HorizontalAlignment.Right, null);

    /// <summary>Centres the content vertically.</summary>
    public static IContainer AlignMiddle(this IContainer container) => Align(container, null, VerticalAlignment.Middle);

    /// <summary>A fixed width.</summary>
    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new ConstraintElement { MinWidth = value.ToPoints(unit), MaxWidth = value.ToPoints(unit) });

    /// <summary>A fixed height.</summary>
    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new ConstraintElement { MinHeight = value.ToPoints(unit), MaxHeight = value.ToPoints(unit) });

    /// <summary>At least this width.</summary>
    public static IContainer MinWidth(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new ConstraintElement { MinWidth = value.ToPoints(unit) });

    /// <summary>At most this width.</summary>
    public static IContainer MaxWidth(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new ConstraintElement { MaxWidth = value.ToPoints(unit) });

    /// <summary>At most this height.</summary>
    public static IContainer MaxHeight(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new ConstraintElement { MaxHeight = value.ToPoints(unit) });

    #endregion

    #region Helpers

    /// <summary>Puts the element into the slot; returns the element (the slot inside it, for decorations).</summary>
    /// <exception cref="InvalidOperationException">The slot is already filled.</exception>
    private static TElement Put<TElement>(IContainer container, TElement element) where TElement : Element
    {
        var slot = (Container)container;
        if (slot.Child is not null)
        {
            throw new InvalidOperationException("A container holds one element only; use a column, row or table for more.");
        }

        slot.Child = element;
        return element;
    }

    private static IContainer Pad(IContainer container, float top, float right, float bottom, float left, Unit unit) =>
        Put(container, new PaddingElement
        {
            Top = top.ToPoints(unit),
            Right = right.ToPoints(unit),
            Bottom = bottom.ToPoints(unit),
            Left = left.ToPoints(unit)
        });

    /// <summary>Changes the border the slot is (when it is one and still empty), or puts a new one in.</summary>
    private static IContainer EditBorder(IContainer container, Action<BorderElement> edit)
    {
        var border = container is BorderElement { Child: null } existing ? existing : Put(container, new BorderElement());
        edit(border);
        return border;
    }

    /// <summary>Sets a direction on the alignment the slot is (when it is one and still empty), or puts a new one in.</summary>
    private static IContainer Align(IContainer container, HorizontalAlignment? horizontal, VerticalAlignment? vertical)
    {
        var alignment = container is AlignmentElement { Child: null } existing ? existing : Put(container, new AlignmentElement());
        alignment.Horizontal = horizontal ?? alignment.Horizontal;
        alignment.Vertical = vertical ?? alignment.Vertical;
        return alignment;
    }

    #endregion
}
