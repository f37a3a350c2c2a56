/*
 * Holds descriptive fields for a measurement, which it references by measurement and module
 * identifiers: name, project, batch, customer, comments, tags and free text, with optional
 * timestamps and index.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using System;

namespace Jalsavo.DataVault.Entities.Business.Meta
{
    public interface IMeasurementMeta : IIdentifiable
    {
        string MeasurementIdentifier { get; set; }
        string ModuleIdentifier { get; set; }
        /// <summary>
        /// Nullable, unlike a component's Type, so it may be left unset.
        /// </summary>
        MeasurementTypes? MeasurementType { get; set; }
        DateTimeOffset? Timestamp { get; set; }
        DateTimeOffset? SourceTimestamp { get; set; }
        int? Index { get; set; }
        string Name { get; set; }
        string Project { get; set; }
        string Batch { get; set; }
        string Customer { get; set; }
        string Comments { get; set; }
        string[] Tags { get; set; }
        string SearchableText { get; set; }
    }
}
