/*
 * Rewrites a measurement component's source identifier in place. One fixed identifier is swapped
 * for another, and its data is turned from doubles into ints. Then any identifier found in the
 * lookup table is replaced by its mapped value.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace AppearanceElementsApp.Business.Converters;

public class MeasurementComponentMigration
{
    private readonly Dictionary<string, string> _movedIdentifiers = new Dictionary<string, string>();

    public void Migrate(MeasurementComponent component)
    {
        if (component.SourceIdentifier == null)
            return;

        // The renamed identifier still passes through the lookup below, so a mapping for it would
        // also apply.
        if (component.SourceIdentifier == "DblL0004")
        {
            component.SourceIdentifier = "IntL0001";
            ConvertFromDoubleListToIntList(component);
        }
        if (_movedIdentifiers.TryGetValue(component.SourceIdentifier, out var newGuid))
            component.SourceIdentifier = newGuid;
    }

    private void ConvertFromDoubleListToIntList(MeasurementComponent component)
    {
        if (component.Data is not SingleMeasurementData singleMeasurementData)
            return;

        var enumerableDouble = singleMeasurementData.Value as IEnumerable<double?>;
        // A plain double sequence is checked first, and the nullable form is the fallback.
        var simpleEnumerableDouble = singleMeasurementData.Value as IEnumerable<double>;
        var newList = new List<int>();

        if (simpleEnumerableDouble != null)
        {
            newList.AddRange(
                from d in simpleEnumerableDouble
                select Convert.ToInt32(d));
        }
        else
        {
            // Null entries are dropped, so {1.6, null, 2.4} becomes {2, 2}. If neither cast
            // matched, the list stays empty.
            newList.AddRange(
                from d in enumerableDouble ?? Array.Empty<double?>()
                where d.HasValue
                select Convert.ToInt32(d.Value));
        }

        // The value is replaced even when no cast matched, leaving an empty int list.
        component.Data.Value = newList;
    }
}
