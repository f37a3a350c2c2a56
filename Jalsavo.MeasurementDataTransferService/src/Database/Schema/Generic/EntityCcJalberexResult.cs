/*
 * Describes one row of CC_JALBEREX_Results: a key, a measurement reference, an iteration label,
 * details text, a timestamp and one REAL value, all nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("CC_JALBEREX_Results")]
public record EntityCcJalberexResult
{
    [Key]
    [Column("ID", TypeName = "INTEGER")]
    public int? Identifier { get; init; }

    /// <summary>
    /// Here MEAS_ID is stored as TEXT in a string, while the other two records hold it as an int.
    /// </summary>
    [Column("MEAS_ID", TypeName = "TEXT")]
    [ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public string? MeasurementId { get; set; }

    /// <summary>
    /// A new instance starts with "SCAN", but an initializer may replace it or set it to null.
    /// </summary>
    [Column("ITERATION", TypeName = "TEXT")]
    public string? Iteration { get; set; } = "SCAN";

    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }

    [Column("Timestamp", TypeName = "DATETIME")]
    public DateTime? Timestamp { get; set; }

    [Column("COPR", TypeName = "REAL")]
    public double? Copr { get; set; }
}
