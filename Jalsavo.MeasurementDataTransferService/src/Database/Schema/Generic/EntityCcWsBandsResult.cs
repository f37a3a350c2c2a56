/*
 * Maps one row of the CC_WS_BANDS_Results table through data-annotation attributes: a row key, an
 * optional measurement reference, a timestamp, two text fields and seven optional REAL values. As
 * a record, two instances compare equal when all their property values match.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("CC_WS_BANDS_Results")]
public record EntityCcWsBandsResult
{
    [Key, Column("ID")]
    public int Identifier { get; init; }

    [Column("MEAS_ID"), ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public int? MeasurementId { get; set; }

    [Column("Timestamp", TypeName = "DATETIME")]
    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// Stored as TEXT and held as a string, so the iteration value is never parsed or checked as a
    /// number here.
    /// </summary>
    [Column("ITERATION", TypeName = "TEXT")]
    public string? Iteration { get; set; }

    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }

    [Column("Sa_A", TypeName = "REAL")]
    public double? SaA { get; set; }

    [Column("Sa_B", TypeName = "REAL")]
    public double? SaB { get; set; }

    [Column("Sa_C", TypeName = "REAL")]
    public double? SaC { get; set; }

    [Column("Sa_D", TypeName = "REAL")]
    public double? SaD { get; set; }

    [Column("Sa_E", TypeName = "REAL")]
    public double? SaE { get; set; }

    [Column("Sa_LW", TypeName = "REAL")]
    public double? SaLw { get; set; }

    [Column("Sa_SW", TypeName = "REAL")]
    public double? SaSw { get; set; }
}
