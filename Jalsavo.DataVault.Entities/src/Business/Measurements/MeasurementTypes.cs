/*
 * Kinds of measurement a component or meta record can be, from single values to file collections.
 */
namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    public enum MeasurementTypes
    {
        Single,
        Composite,
        Continuous,
        Graph,
        File,
        FileReference,
        Array,
        FileData,
        Measurement,
        Colour,
        Component,
        DoubleLabeled,
        Image,
        FileCollection
    }
}
