// Stand-in for Syncfusion.Windows.Shared.DateTimePattern: the standard pattern a date column shows its
// values in.
namespace Syncfusion.Windows.Shared;

/// <summary>
/// The standard date/time display patterns.
/// </summary>
public enum DateTimePattern
{
    /// <summary>The culture's short date pattern ("d").</summary>
    ShortDate,

    /// <summary>The column's own CustomPattern format string.</summary>
    CustomPattern
}
