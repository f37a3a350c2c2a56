/*
 * Describes one row of CC_TAMS_STD_Results with a key, an integer measurement reference, a
 * timestamp, an iteration label, details text and seven REAL metrics, every one nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("CC_TAMS_STD_Results")]
public record EntityCcTamsStdResult
{
    [Key]
    [Column("ID", TypeName = "INTEGER")]
    public int? Identifier { get; init; }

    [Column("MEAS_ID")]
    [ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public int? MeasurementId { get; set; }

    /// <summary>
    /// The Computed option marks Timestamp as a value the database produces on insert and update;
    /// the Jalberex record's Timestamp has no such marking.
    /// </summary>
    [Column("Timestamp", TypeName = "DATETIME")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// New instances default to "SCAN", as in the Jalberex record, unless an initializer supplies
    /// another value or null.
    /// </summary>
    [Column("ITERATION", TypeName = "TEXT")]
    public string? Iteration { get; set; } = "SCAN";

    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }

    [Column("Contrast", TypeName = "REAL")]
    public double? Contrast { get; set; }

    [Column("Sharpness", TypeName = "REAL")]
    public double? Sharpness  { get; set; }

    [Column("Sharpness_Q", TypeName = "REAL")]
    public double? SharpnessQ { get; set; }

    [Column("Waviness", TypeName = "REAL")]
    public double? Waviness { get; set; }

    [Column("Dimension", TypeName = "REAL")]
    public double? Dimension { get; set; }

    [Column("Quality", TypeName = "REAL")]
    public double? Quality { get; set; }

    [Column("Harmony", TypeName = "REAL")]
    public double? Harmony { get; set; }
}
