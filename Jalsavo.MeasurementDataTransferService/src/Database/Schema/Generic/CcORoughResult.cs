/*
 * Describes one row of the CC_O_ROUGH_Results table as a record whose properties map, through
 * data-annotation attributes, to named columns. Every property is nullable, so a row can be built
 * or read with any column empty. Apart from the key and measurement reference, the columns form
 * two parallel groups, B1 and B2, each holding a filter type as TEXT, a low and a high limit, and
 * four REAL results.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("CC_O_ROUGH_Results")]
public record EntityCcORoughResult
{
    /// <summary>
    /// Identifier is init-only, so it can be set at creation but not reassigned afterwards; unlike
    /// the other two records, its column gives no TypeName.
    /// </summary>
    [Key]
    [Column("ID")]
    public int? Identifier { get; init; }

    [Column("MEAS_ID")]
    [ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public int? MeasurementId { get; set; }

    [Column("B1_Filter_Type", TypeName = "TEXT")]
    public string? B1FilterType { get; set; }

    [Column("B2_Filter_Type", TypeName = "TEXT")]
    public string? B2FilterType { get; set; }

    [Column("B1_Low_Limit", TypeName = "REAL")]
    public double? B1LowLimit { get; set; }

    [Column("B1_High_Limit", TypeName = "REAL")]
    public double? B1HighLimit { get; set; }

    [Column("B2_Low_Limit", TypeName = "REAL")]
    public double? B2LowLimit { get; set; }

    [Column("B2_High_Limit", TypeName = "REAL")]
    public double? B2HighLimit { get; set; }

    [Column("B1_Sa", TypeName = "REAL")]
    public double? B1Sa { get; set; }

    [Column("B1_Rax", TypeName = "REAL")]
    public double? B1Rax { get; set; }

    [Column("B1_Ray", TypeName = "REAL")]
    public double? B1Ray { get; set; }

    [Column("B1_Rsm", TypeName = "REAL")]
    public double? B1Rsm { get; set; }

    [Column("B2_Sa", TypeName = "REAL")]
    public double? B2Sa { get; set; }

    [Column("B2_Rax", TypeName = "REAL")]
    public double? B2Rax { get; set; }
    
    [Column("B2_Ray", TypeName = "REAL")]
    public double? B2Ray { get; set; }

    [Column("B2_Rsm", TypeName = "REAL")]
    public double? B2Rsm { get; set; }
}
