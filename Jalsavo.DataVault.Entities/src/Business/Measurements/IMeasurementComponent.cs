/*
 * Describes a measurement as a tree: each component carries its type, timestamps, data, metadata,
 * source and signatures, and nests child components.
 */
using Jalsavo.DataVault.Entities.Base;
using System;
using System.Collections.Generic;

namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    /// <summary>
    /// The self-referencing constraint ties Components and Metadata to the implementing type, so
    /// children share their parent's concrete type.
    /// </summary>
    public interface IMeasurementComponent<TComponent> : IIdentifiable where TComponent : IMeasurementComponent<TComponent>
    {
        MeasurementTypes Type { get; set; }
        string Name { get; set; }
        DateTimeOffset? Timestamp { get; set; }
        DateTimeOffset? SourceTimestamp { get; set; }
        IMeasurementData Data { get; set; }
        IMetadata<TComponent> Metadata { get; set; }
        IMeasurementSource Source { get; set; }
        List<TComponent> Components { get; set; }
        string SourceSignature { get; set; }
        string Signature { get; set; }
    }
}
