/*
 * Maps MY_CAR_RESULTS rows, each storing one named field and its value as text, tied by the
 * MEAS_ID column to a measurement.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("MY_CAR_RESULTS")]
public record EntityMyCarResults
{
    [Column("ID")]
    [Key]
    public int? Identifier { get; init; }
    
    [Column("MEAS_ID")]
    [ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public string? MeasurementIdentifier { get; init; }

    [Column("FIELD")]
    public string? Field { get; init; }
    
    [Column("VALUE")]
    public string? Value { get; init; }
}
