/*
 * Holds one column filter: column name, comparison operation and comparison value.
 */
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.Business.Behaviors
{
    public class FilterCriterion
    {
        public string ColumnName { get; set; }

        public ExpressionStringOperations FilterType { get; set; }

        public object FilterValue { get; set; }
    }
}
