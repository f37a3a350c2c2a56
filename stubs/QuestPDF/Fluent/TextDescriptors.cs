// Stand-in for the text descriptors of the QuestPDF library (QuestPDF.Fluent): spans, page numbers and elements in a
// text, and the style of a text or span.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Adds the runs of a text.</summary>
public sealed class TextDescriptor
{
    internal TextElement Text { get; } = new();

    internal TextDescriptor()
    {
    }

    /// <summary>Adds text.</summary>
    public TextSpanDescriptor Span(string? text) => Add(new SpanRun(text ?? string.Empty));

    /// <summary>Adds the number of the page the text is on.</summary>
    public TextSpanDescriptor CurrentPageNumber() => Add(new PageNumberRun(false));

    /// <summary>Adds the number of pages of the document.</summary>
    public TextSpanDescriptor TotalPages() => Add(new PageNumberRun(true));

    /// <summary>Adds an element within the line and returns its slot.</summary>
    public IContainer Element(TextInjectedElementAlignment alignment)
    {
        var run = new ElementRun();
        Text.Runs.Add(run);
        return run.Container;
    }

    private TextSpanDescriptor Add(TextRun run)
    {
        Text.Runs.Add(run);
        return new TextSpanDescriptor(style => run.Style = style(run.Style));
    }
}

/// <summary>Styles a text or one of its spans.</summary>
public sealed class TextSpanDescriptor
{
    private readonly Action<Func<TextStyle, TextStyle>> _restyle;

    internal TextSpanDescriptor(Action<Func<TextStyle, TextStyle>> restyle) => _restyle = restyle;

    /// <summary>Sets the font size.</summary>
    public TextSpanDescriptor FontSize(float size) => Restyle(style => style with { Size = size });

    /// <summary>Makes the text bold.</summary>
    public TextSpanDescriptor Bold() => Restyle(style => style with { IsBold = true });

    /// <summary>Sets the text colour.</summary>
    public TextSpanDescriptor FontColor(Color color) => Restyle(style => style with { Color = color });

    private TextSpanDescriptor Restyle(Func<TextStyle, TextStyle> change)
    {
        _restyle(change);
        return this;
    }
}

/// <summary>Options of an image.</summary>
public sealed class ImageDescriptor
{
    internal ImageElement Element { get; }

    internal ImageDescriptor(ImageElement element) => Element = element;

    /// <summary>Asks for the quality the image is stored at.</summary>
    public ImageDescriptor WithCompressionQuality(ImageCompressionQuality quality)
    {
        Element.CompressionQuality = quality;
        return this;
    }
}

/// <summary>Options of a line.</summary>
public sealed class LineDescriptor
{
    internal LineElement Element { get; }

    internal LineDescriptor(LineElement element) => Element = element;

    /// <summary>Sets the line's colour.</summary>
    public LineDescriptor LineColor(Color color)
    {
        Element.Color = color;
        return this;
    }
}
