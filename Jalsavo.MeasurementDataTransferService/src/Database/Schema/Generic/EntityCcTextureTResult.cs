/*
 * Maps one row of the CC_TEXTURE_T_Results table through data-annotation attributes: a row key, an
 * optional measurement reference and eight optional REAL readings. As a record, two instances
 * compare equal when all their property values match.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("CC_TEXTURE_T_Results")]
public record EntityCcTextureTResult
{
    /// <summary>
    /// Init-only, so the key is fixed once the object is built, while every other column stays
    /// settable.
    /// </summary>
    [Key, Column("ID")]
    public int Identifier { get; init; }

    [Column("MEAS_ID"), ForeignKey("MEASUREMENTS(MEAS_ID)")]
    public int? MeasurementId { get; set; }

    [Column("Overall", TypeName = "REAL")]
    public double? Overall { get; set; }

    [Column("A", TypeName = "REAL")]
    public double? A { get; set; }

    [Column("B", TypeName = "REAL")]
    public double? B { get; set; }

    [Column("C", TypeName = "REAL")]
    public double? C { get; set; }

    [Column("D", TypeName = "REAL")]
    public double? D { get; set; }

    [Column("E", TypeName = "REAL")]
    public double? E { get; set; }

    [Column("LW", TypeName = "REAL")]
    public double? Lw { get; set; }

    [Column("SW", TypeName = "REAL")]
    public double? Sw { get; set; }
}
