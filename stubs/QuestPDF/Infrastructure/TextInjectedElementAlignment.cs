// Stand-in for QuestPDF.Infrastructure.TextInjectedElementAlignment of the QuestPDF library.
namespace QuestPDF.Infrastructure;

/// <summary>How an element placed inside a text line lines up with the text.</summary>
public enum TextInjectedElementAlignment
{
    /// <summary>The element stands on the text's line, above its baseline.</summary>
    AboveBaseline
}
