// Stand-in for Syncfusion.Data's SummaryType: how a summary column aggregates its values.
namespace Syncfusion.Data;

/// <summary>
/// The kinds of aggregate a summary column computes.
/// </summary>
public enum SummaryType
{
    /// <summary>Min, Max, Average, Sum and Count over the column's values as doubles.</summary>
    DoubleAggregate
}
