// Stand-in for Syncfusion.Data.Extensions' ToObservableCollection extension.
using System.Collections.ObjectModel;

namespace Syncfusion.Data.Extensions;

/// <summary>
/// Collection helpers.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>Copies the items into a new observable collection.</summary>
    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
}
