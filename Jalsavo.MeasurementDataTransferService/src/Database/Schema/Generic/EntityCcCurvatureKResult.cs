/*
 * Maps one row of the CC_CURVATURE_K_Results table to a record through Entity Framework Core data
 * annotations. Each row is keyed by ID and linked to a measurement through MEAS_ID. Every result
 * value is a nullable REAL, so a value absent from the row reads back as null rather than zero.
 */
using Jalsavo.MeasurementDataTransferService.Database.Schema.Optimap;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic {
    [Table("CC_CURVATURE_K_Results")]
    public record EntityCcCurvatureKResult {
        /// <summary>
        /// Identifier is init-only, so it can be set only when the record is created; every other
        /// column can be changed later.
        /// </summary>
        [Key]
        [Column("ID")]
        public int Identifier { get; init; }

        [Column("MEAS_ID")]
        [ForeignKey("MEASUREMENTS(MEAS_ID)")]
        public int MeasurementId { get; set; }

        /// <summary>
        /// With no column name given, EF Core names the column after the property; this attribute
        /// only forces the REAL type.
        /// </summary>
        [Column(TypeName = "REAL")]
        public double? Overall { get; set; }

        [Column(TypeName = "REAL")]
        public double? A { get; set; }

        [Column(TypeName = "REAL")]
        public double? B { get; set; }

        [Column(TypeName = "REAL")]
        public double? C { get; set; }

        [Column(TypeName = "REAL")]
        public double? D { get; set; }

        [Column(TypeName = "REAL")]
        public double? E { get; set; }

        [Column("LW", TypeName = "REAL")]
        public double? Lw { get; set; }

        [Column("SW", TypeName = "REAL")]
        public double? Sw { get; set; }
    }
}
