// Stand-in for Syncfusion.Data's FilterPredicate and FilterType: one filter condition on a grid column.
namespace Syncfusion.Data;

/// <summary>
/// The comparisons a column filter can make.
/// </summary>
public enum FilterType
{
    Equals,
    NotEquals,
    LessThan,
    LessThanOrEqual,
    GreaterThan,
    GreaterThanOrEqual,
    StartsWith,
    NotStartsWith,
    EndsWith,
    NotEndsWith,
    Contains,
    NotContains
}

/// <summary>
/// One filter condition: a comparison and the value compared with.
/// </summary>
public class FilterPredicate
{
    /// <summary>Gets or sets the comparison.</summary>
    public FilterType FilterType { get; set; }

    /// <summary>Gets or sets the value the column's values are compared with.</summary>
    public object? FilterValue { get; set; }
}
