/*
 * Holds a component's unit and accuracy as strings, plus an environment component of the same
 * component type.
 */
using System;

namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    public interface IMetadata<TComponent> where TComponent : IMeasurementComponent<TComponent>
    {
        string Unit { get; set; }
        string Accuracy { get; set; }
        IMeasurementComponent<TComponent> Environment { get; set; }
    }
}
