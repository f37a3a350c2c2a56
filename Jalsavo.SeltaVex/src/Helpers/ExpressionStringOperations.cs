namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// The comparisons that <see cref="ExpressionHelper"/> builds into a predicate.
/// </summary>
public enum ExpressionStringOperations
{
    LessThan,
    LessThanOrEqual,
    Equals,
    NotEquals,
    GreaterThan,
    GreaterThanOrEqual,
    StartsWith,
    NotStartsWith,
    EndsWith,
    NotEndsWith,
    Contains,
    NotContains,

    /// <summary>Other name of <see cref="Equals"/>.</summary>
    EqualTo = Equals,

    /// <summary>Other name of <see cref="NotEquals"/>.</summary>
    NotEqualTo = NotEquals
}
