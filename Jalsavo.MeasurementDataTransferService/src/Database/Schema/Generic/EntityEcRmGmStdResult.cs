using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

/// <summary>
/// This table stores the evaluation results from a scan of the EC RM GM STD target.
/// This target uses a default iteration setting of SCAN.
/// </summary>
/// <param name="Identifier">A unique identifier for the evaluation result.</param>
/// <param name="MeasurementId">The identifier of the measurement that has been evaluated.</param>
/// <param name="Timestamp">The point in time at which the data has been recorded.</param>
/// <param name="Iteration">The iteration setting of the evaluation that has been used.</param>
/// <param name="Details">The details of the evaluation.</param>
[Table("EC_RM_GM_STD_Results")]
public record EntityEcRmGmStdResult
{
    /// <summary>
    /// Null by default and init-only, so the key cannot be changed once the record exists. Because
    /// this is a record, it also takes part in value equality: two results with the same data but
    /// different identifiers are not equal.
    /// </summary>
    [Key]
    [Column("ID", TypeName = "INTEGER")]
    public int? Identifier { get; init; } = null;
    [Column("MEAS_ID", TypeName = "TEXT"), ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public string? MeasurementId { get; set; }
    [Column("Timestamp", TypeName = "DATETIME")]
    public DateTime? Timestamp { get; set; }
    /// <summary>
    /// New results default to SCAN, the iteration setting of this target. The setter still accepts
    /// any text, including null.
    /// </summary>
    [Column("ITERATION", TypeName = "TEXT")]
    public string? Iteration { get; set; } = "SCAN";
    /// <summary>
    /// The result columns repeat the same four values (Sa, Rax, Ray, Rsm) for each of six groups.
    /// Column names must match the table exactly, and a null property leaves that entry empty.
    /// </summary>
    [Column("Sa_App", TypeName = "REAL")]
    public double? SaApp { get; set; }
    [Column("Rax_App", TypeName = "REAL")]
    public double? RaxApp { get; set; }
    [Column("Ray_App", TypeName = "REAL")]
    public double? RayApp { get; set; }
    [Column("Rsm_App", TypeName = "REAL")]
    public double? RsmApp { get; set; }
    [Column("Sa_Peel", TypeName = "REAL")]
    public double? SaPeel { get; set; }
    [Column("Rax_Peel", TypeName = "REAL")]
    public double? RaxPeel { get; set; }
    [Column("Ray_Peel", TypeName = "REAL")]
    public double? RayPeel { get; set; }
    [Column("Rsm_Peel", TypeName = "REAL")]
    public double? RsmPeel { get; set; }
    [Column("Sa_Band_B", TypeName = "REAL")]
    public double? SaBandB { get; set; }
    [Column("Rax_Band_B", TypeName = "REAL")]
    public double? RaxBandB { get; set; }
    [Column("Ray_Band_B", TypeName = "REAL")]
    public double? RayBandB { get; set; }
    [Column("Rsm_Band_B", TypeName = "REAL")]
    public double? RsmBandB { get; set; }
    [Column("Sa_Band_C", TypeName = "REAL")]
    public double? SaBandC { get; set; }
    [Column("Rax_Band_C", TypeName = "REAL")]
    public double? RaxBandC { get; set; }
    [Column("Ray_Band_C", TypeName = "REAL")]
    public double? RayBandC { get; set; }
    [Column("Rsm_Band_C", TypeName = "REAL")]
    public double? RsmBandC { get; set; }
    [Column("Sa_LW", TypeName = "REAL")]
    public double? SaLw { get; set; }
    [Column("Rax_LW", TypeName = "REAL")]
    public double? RaxLw { get; set; }
    [Column("Ray_LW", TypeName = "REAL")]
    public double? RayLw { get; set; }
    [Column("Rsm_LW", TypeName = "REAL")]
    public double? RsmLw { get; set; }
    [Column("Sa_SW", TypeName = "REAL")]
    public double? SaSw { get; set; }
    [Column("Rax_SW", TypeName = "REAL")]
    public double? RaxSw { get; set; }
    [Column("Ray_SW", TypeName = "REAL")]
    public double? RaySw { get; set; }
    [Column("Rsm_SW", TypeName = "REAL")]
    public double? RsmSw { get; set; }
    [Column("DETAILS", TypeName = "TEXT")]
    public string? Details { get; set; }
}
