// Stand-in for Syncfusion.Data's NodeEntry, RecordEntry and Group: the entries a grid's view shows,
// either a record (one data item) or a group header (items sharing a key).
namespace Syncfusion.Data;

/// <summary>
/// One entry of a view: a record or a group.
/// </summary>
public abstract class NodeEntry
{
    /// <summary>Gets whether this entry is a group.</summary>
    public bool IsGroups => this is Group;

    /// <summary>Gets whether this entry is a record.</summary>
    public bool IsRecords => this is RecordEntry;
}

/// <summary>
/// A record: one data item of the source collection.
/// </summary>
public class RecordEntry : NodeEntry
{
    public RecordEntry(object? data)
    {
        Data = data;
    }

    /// <summary>Gets the data item.</summary>
    public object? Data { get; }
}

/// <summary>
/// A group of records sharing one key.
/// </summary>
public class Group : NodeEntry
{
    #region Fields

    private readonly List<NodeEntry> _displayElements = new();

    #endregion

    public Group(object? key)
    {
        Key = key;
    }

    #region Properties

    /// <summary>Gets the key shared by the group's records.</summary>
    public object? Key { get; }

    /// <summary>Gets all the group's subgroups and records in display order, subgroups expanded.</summary>
    public IReadOnlyList<NodeEntry> DisplayElements => _displayElements;

    #endregion

    internal void Add(NodeEntry entry) => _displayElements.Add(entry);
}
