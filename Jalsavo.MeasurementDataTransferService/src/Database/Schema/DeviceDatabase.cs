/*
 * Holds one device's loaded projects and measurements with the device type they were read as; both
 * lists start empty, so unset data reads as empty, never null.
 */
using Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;
using Jalsavo.MeasurementDataTransferService.PublicApi.Entities;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema;

public class DeviceDatabase
{
    public DeviceDatabase(DeviceType deviceType)
    {
        DeviceType = deviceType;
    }

    public DeviceType DeviceType { get; init; }

    public List<EntityProject> Projects { get; set; } = new List<EntityProject>();

    public List<EntityMeasurement> Measurements { get; set; } = new List<EntityMeasurement>();
}
