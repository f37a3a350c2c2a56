/*
 * Attribute that carries a single fixed name for the marked element.
 */
namespace PdfExport.Attributes;

public class NamedAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
