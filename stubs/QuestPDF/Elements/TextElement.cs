// Part of the QuestPDF stand-in (layout of the QuestPDF library's Text): runs of styled text, page numbers and
// elements placed in the line, broken into lines at spaces.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>One piece of a text: a span, a page number or an element placed in the line.</summary>
internal abstract class TextRun
{
    /// <summary>The style of the run, over the text's style.</summary>
    public TextStyle Style { get; set; } = TextStyle.Default;
}

/// <summary>Plain text.</summary>
internal sealed class SpanRun(string text) : TextRun
{
    public string Text { get; } = text;
}

/// <summary>The current page's number, or the number of pages.</summary>
internal sealed class PageNumberRun(bool totalPages) : TextRun
{
    public bool TotalPages { get; } = totalPages;
}

/// <summary>An element placed in the line.</summary>
internal sealed class ElementRun : TextRun
{
    public Container Container { get; } = new();
}

/// <summary>
/// Text made of runs, broken into lines at spaces (and at line breaks in the text) to fit the width.
/// </summary>
internal sealed partial class TextElement : Element
{
    #region Fields

    private sealed record Piece(string? Text, XFont? Font, TextStyle? Style, Element? Inline, double Width, double Height);

    private sealed record Line(List<Piece> Pieces, double Width, double Height);

    #endregion

    #region Properties

    /// <summary>The runs in reading order.</summary>
    public List<TextRun> Runs { get; } = [];

    /// <summary>The style of the whole text, over the page's default style.</summary>
    public TextStyle Style { get; set; } = TextStyle.Default;

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override XSize Measure(RenderContext context, double width, double height)
    {
        var lines = Layout(context, width);
        return new XSize(lines.Select(line => line.Width).DefaultIfEmpty(0).Max(), lines.Sum(line => line.Height));
    }

    /// <inheritdoc/>
    public override void Draw(RenderContext context, XRect box)
    {
        var y = box.Y;
        foreach (var line in Layout(context, box.Width))
        {
            var x = box.X;
            foreach (var piece in line.Pieces)
            {
                if (piece.Inline is not null)
                {
                    piece.Inline.Draw(context, new XRect(x, y, piece.Width, piece.Height));
                }
                else if (!string.IsNullOrWhiteSpace(piece.Text))
                {
                    var color = piece.Style!.Color ?? Color.FromRGB(0, 0, 0);
                    context.Graphics.DrawString(piece.Text, piece.Font!, new XSolidBrush(RenderContext.ToXColor(color)),
                        new XPoint(x, y), XStringFormats.TopLeft);
                }

                x += piece.Width;
            }

            y += line.Height;
        }
    }

    /// <summary>Breaks the runs into lines no wider than the width (a word wider than a line is broken too).</summary>
    private List<Line> Layout(RenderContext context, double width)
    {
        var lines = new List<Line>();
        var current = new List<Piece>();
        var lastHeight = 0d;

        void EndLine()
        {
            while (current.Count > 0 && current[^1].Inline is null && string.IsNullOrWhiteSpace(current[^1].Text))
            {
                current.RemoveAt(current.Count - 1);
            }

            lines.Add(new Line(current, current.Sum(piece => piece.Width),
                current.Select(piece => piece.Height).DefaultIfEmpty(lastHeight).Max()));
            current = [];
        }

        void Add(Piece piece)
        {
            var isSpace = piece.Inline is null && string.IsNullOrWhiteSpace(piece.Text);
            if (current.Count > 0 && current.Sum(existing => existing.Width) + piece.Width > width)
            {
                EndLine();
            }

            if (!(isSpace && current.Count == 0))
            {
                current.Add(piece);
            }
        }

        foreach (var run in Runs)
        {
            var style = context.DefaultStyle.OverriddenBy(Style).OverriddenBy(run.Style);
            var font = RenderContext.Font(style);
            lastHeight = font.GetHeight();

            if (run is ElementRun elementRun)
            {
                var left = Math.Max(0, width - current.Sum(piece => piece.Width));
                var size = elementRun.Container.Measure(context, left, double.PositiveInfinity);
                Add(new Piece(null, null, null, elementRun.Container, size.Width, size.Height));
                continue;
            }

            var text = run switch
            {
                SpanRun span => span.Text,
                PageNumberRun { TotalPages: true } => context.TotalPages.ToString(),
                _ => context.PageNumber.ToString()
            };

            var paragraphs = text.Replace("\r\n", "\n").Split('\n');
            for (var index = 0; index < paragraphs.Length; index++)
            {
                if (index > 0)
                {
                    EndLine();
                }

                foreach (Match word in WordPattern().Matches(paragraphs[index]))
                {
                    foreach (var part in BreakWord(context, word.Value, font, width))
                    {
                        Add(new Piece(part, font, style, null, context.Graphics.MeasureString(part, font).Width, lastHeight));
                    }
                }
            }
        }

        if (current.Count > 0 || lines.Count == 0)
        {
            EndLine();
        }

        return lines;
    }

    /// <summary>The word as it is, or in pieces that each fit the width.</summary>
    private static IEnumerable<string> BreakWord(RenderContext context, string word, XFont font, double width)
    {
        if (string.IsNullOrWhiteSpace(word) || context.Graphics.MeasureString(word, font).Width <= width)
        {
            yield return word;
            yield break;
        }

        var start = 0;
        for (var end = 1; end <= word.Length; end++)
        {
            if (end - start > 1 && context.Graphics.MeasureString(word[start..end], font).Width > width)
            {
                yield return word[start..(end - 1)];
                start = end - 1;
            }
        }

        yield return word[start..];
    }

    [GeneratedRegex(@"\s+|\S+")]
    private static partial Regex WordPattern();

    #endregion
}
