// Stand-in for Syncfusion.Data's CollectionViewAdv: the view a grid shows over its source collection,
// as a list of records and, when grouped, a top-level group of nested groups and records; sorted records
// keep that order in the list and within their groups.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace Syncfusion.Data;

/// <summary>
/// A view over a source collection: its records, optionally grouped.
/// </summary>
public class CollectionViewAdv : IEnumerable, INotifyCollectionChanged
{
    #region Fields

    private readonly IPropertyAccessProvider _propertyAccessProvider = new ReflectionPropertyAccessProvider();
    private List<RecordEntry> _records = new();

    #endregion

    #region Constructors

    public CollectionViewAdv(IEnumerable? source)
    {
        SourceCollection = source ?? Array.Empty<object>();
        if (SourceCollection is INotifyCollectionChanged observable)
        {
            observable.CollectionChanged += (_, _) => Refresh();
        }

        GroupDescriptions.CollectionChanged += (_, _) => Refresh();
        ((INotifyCollectionChanged)SortDescriptions).CollectionChanged += (_, _) => Refresh();
        Refresh();
    }

    #endregion

    #region Events

    /// <summary>Raised (as a reset) whenever the view is rebuilt.</summary>
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    #endregion

    #region Properties

    /// <summary>Gets the collection the view is built on.</summary>
    public IEnumerable SourceCollection { get; }

    /// <summary>Gets the descriptions the records are grouped by, outermost first.</summary>
    public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new();

    /// <summary>Gets the descriptions the records are sorted by, first key first.</summary>
    public SortDescriptionCollection SortDescriptions { get; } = new();

    /// <summary>Gets the records in source order, or in the order of <see cref="SortDescriptions"/>.</summary>
    public IReadOnlyList<RecordEntry> Records => _records;

    /// <summary>Gets the top-level group when the view is grouped; otherwise null.</summary>
    public Group? TopLevelGroup { get; private set; }

    #endregion

    #region Methods

    /// <summary>Returns the provider that reads records' properties by mapping name.</summary>
    public IPropertyAccessProvider GetPropertyAccessProvider() => _propertyAccessProvider;

    /// <summary>Rebuilds the records and groups from the source.</summary>
    public virtual void Refresh()
    {
        List<RecordEntry> records = GetSourceItems().Cast<object?>().Select(item => new RecordEntry(item)).ToList();
        _records = Sort(records).ToList();
        TopLevelGroup = null;
        if (GroupDescriptions.Count > 0)
        {
            TopLevelGroup = new Group(null);
            AddGroups([TopLevelGroup], records, 0);
        }

        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>Returns the items the view shows; the whole source by default.</summary>
    protected virtual IEnumerable GetSourceItems() => SourceCollection;

    public IEnumerator GetEnumerator() => _records.Select(record => record.Data).GetEnumerator();

    /// <summary>Orders <paramref name="records"/> by the values at the sort descriptions' property names.</summary>
    private IEnumerable<RecordEntry> Sort(IEnumerable<RecordEntry> records)
    {
        IOrderedEnumerable<RecordEntry>? ordered = null;
        foreach (SortDescription description in SortDescriptions)
        {
            Func<RecordEntry, object?> key = record => _propertyAccessProvider.GetValue(record.Data, description.PropertyName);
            bool ascending = description.Direction == ListSortDirection.Ascending;
            ordered = ordered is null
                ? ascending ? records.OrderBy(key, Comparer<object?>.Default) : records.OrderByDescending(key, Comparer<object?>.Default)
                : ascending ? ordered.ThenBy(key, Comparer<object?>.Default) : ordered.ThenByDescending(key, Comparer<object?>.Default);
        }

        return ordered ?? records;
    }

    /// <summary>Adds the groups of <paramref name="records"/> at <paramref name="level"/> (and, below the last level,
    /// the records in sorted order) to every group in <paramref name="ancestors"/>, so each group lists all its entries in display order.</summary>
    private void AddGroups(List<Group> ancestors, IEnumerable<RecordEntry> records, int level)
    {
        if (level == GroupDescriptions.Count)
        {
            foreach (RecordEntry record in Sort(records))
            {
                ancestors.ForEach(ancestor => ancestor.Add(record));
            }

            return;
        }

        GroupDescription description = GroupDescriptions[level];
        foreach (IGrouping<object?, RecordEntry> grouping in records.GroupBy(record => description.GroupNameFromItem(record.Data, level, CultureInfo.CurrentCulture)))
        {
            Group group = new(grouping.Key);
            ancestors.ForEach(ancestor => ancestor.Add(group));
            AddGroups([.. ancestors, group], grouping, level + 1);
        }
    }

    #endregion
}
