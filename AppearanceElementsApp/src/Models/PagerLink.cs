/*
 * Immutable name and index pair for one pager entry.
 */
namespace AppearanceElementsApp.Models;

public class PagerLink
{
    public PagerLink(string name, int index)
    {
        Name = name;
        Index = index;
    }

    public string Name { get; }
    public int Index { get; }
}
