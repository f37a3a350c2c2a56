/*
 * Maps one row of the EC_RM_ORI_STD_Results table to a record through data-annotation attributes,
 * which give each property its column name and SQL type. Every column except the key is nullable,
 * so a row with empty measurement values can still be represented.
 */
namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

[Table("EC_RM_ORI_STD_Results")]
public record EntityEcRmOriStdResult
{
    /// <summary>
    /// Identifier is required yet nullable: object initializers must set it, though null is an
    /// allowed value, and init keeps it fixed after construction.
    /// </summary>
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

    [Column("Ora", TypeName = "REAL")]
    public double? Ora { get; set; }

    [Column("Orq", TypeName = "REAL")]
    public double? Orq { get; set; }

    [Column("waviness", TypeName = "REAL")]
    public double? Waviness { get; set; }

    [Column("hxy", TypeName = "REAL")]
    public double? Hxy { get; set; }

    [Column("orientation", TypeName = "REAL")]
    public double? Orientation { get; set; }

    [Column("quality", TypeName = "REAL")]
    public double? Quality { get; set; }

    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }
}
