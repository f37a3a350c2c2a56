/*
 * Collects, depth-first, the matching components below a measurement tree's root, descending
 * through grouping nodes and gathering nodes of the requested type.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace PdfExport.Helpers;

public static class MeasurementComponentExtension
{
    public static IEnumerable<MeasurementComponent> GetAllWithType(this MeasurementComponent measurementComponent, MeasurementTypes type)
    {
        // A root without children yields an empty sequence, and the root itself is never tested
        // against the type.
        if (measurementComponent.Components == null)
        {
            return [];
        }

        var measurementComponents = new List<MeasurementComponent>();

        foreach (var component in measurementComponent.Components)
        {
            GoThrough(component);
        }

        return measurementComponents;

        void GoThrough(MeasurementComponent component)
        {
            // Measurement and Composite nodes with children are only descended into, never
            // collected; such a node without children falls through to the type test.
            if (component.Type is MeasurementTypes.Measurement or MeasurementTypes.Composite && component.Components != null)
            {
                foreach (var subComponent in component.Components)
                {
                    GoThrough(subComponent);
                }
            }
            else if (component.Type == type)
            {
                measurementComponents.Add(component);
            }
        }
    }
}
