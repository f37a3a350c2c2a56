/*
 * Holds a batch name together with the metric identifiers that go with it.
 */
using System.Text.Json;
using Entities.GeneralData.Enums;

namespace AppearanceElementsApp.Models
{
    public record AesthetixMeasurementTriggerPayload
    {
        public required string BatchName { get; set; }

        public required MetricIds[] MetricIds {get;set;}
    }
}
