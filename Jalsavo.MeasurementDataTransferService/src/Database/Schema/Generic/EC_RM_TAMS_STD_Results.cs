/*
 * Maps a row of EC_RM_TAMS_STD_Results to a record, tying each property to a column and SQL type
 * through attributes; every value except the key may be null.
 */
namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

[Table("EC_RM_TAMS_STD_Results")]
public record EntityEcRmTamsStdResult
{
    [Key]
    [Column("ID", TypeName = "INTEGER")]
    public required int? Identifier { get; init; }

    [Column("MEAS_ID", TypeName = "TEXT")]
    [ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public string? MeasurementId { get; set; }

    [Column("Timestamp", TypeName = "DATETIME")]
    public DateTime? Timestamp { get; set; }

    [Column("ITERATION", TypeName = "TEXT")]
    public string? Iteration { get; set; }

    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }

    /// <summary>
    /// Property and column names differ here: the ORa column is held in Contrast and ORq in
    /// Sharpness, so code using this record sees these values under those names.
    /// </summary>
    [Column("ORa", TypeName = "REAL")]
    public double? Contrast { get; set; }

    [Column("ORq", TypeName = "REAL")]
    public double? Sharpness { get; set; }

    [Column("Waviness", TypeName = "REAL")]
    public double? Waviness { get; set; }

    [Column("Quality", TypeName = "REAL")]
    public double? Quality { get; set; }
}
