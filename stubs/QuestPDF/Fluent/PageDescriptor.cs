// Stand-in for QuestPDF.Fluent.PageDescriptor of the QuestPDF library: size, margin, colour, default text style,
// content and footer of a page set.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// A page set: its content flows over as many pages of this size as it needs, each with the footer at the bottom.
/// </summary>
public sealed class PageDescriptor
{
    #region Properties

    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float MarginPoints { get; private set; }
    internal Color Background { get; private set; } = Colors.White;
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Container ContentSlot { get; } = new();
    internal Container FooterSlot { get; } = new();

    #endregion

    #region Constructors

    internal PageDescriptor()
    {
    }

    #endregion

    #region Methods

    /// <summary>Sets the page size.</summary>
    public void Size(PageSize pageSize) => PageSize = pageSize;

    /// <summary>Sets the margin on all four sides.</summary>
    public void Margin(float value, Unit unit = Unit.Point) => MarginPoints = value.ToPoints(unit);

    /// <summary>Sets the page's background colour.</summary>
    public void PageColor(Color color) => Background = color;

    /// <summary>Sets the text style every text on these pages starts from.</summary>
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle.Default);

    /// <summary>The slot for the content.</summary>
    public IContainer Content() => ContentSlot;

    /// <summary>The slot for the footer, repeated at the bottom of every page.</summary>
    public IContainer Footer() => FooterSlot;

    #endregion
}
