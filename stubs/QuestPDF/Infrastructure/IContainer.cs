// Stand-in for the container interfaces of the QuestPDF library (QuestPDF.Infrastructure): a slot that takes one
// element, the document's page list, and a table cell.
namespace QuestPDF.Infrastructure;

/// <summary>A slot in the document that takes exactly one element; the fluent methods fill it.</summary>
public interface IContainer;

/// <summary>A table cell, placed by row and column.</summary>
public interface ITableCellContainer : IContainer;

/// <summary>The document being composed: its pages.</summary>
public interface IDocumentContainer
{
    /// <summary>Adds a page set (one or more physical pages, as its content needs) and lets the caller describe it.</summary>
    void Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
}
