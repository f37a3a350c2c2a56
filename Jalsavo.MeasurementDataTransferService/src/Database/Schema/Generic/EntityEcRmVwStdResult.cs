/*
 * Maps one row of the EC_RM_VW_STD_Results table to a record through data-annotation attributes,
 * where each property names its column and store type; every column, key included, is nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("EC_RM_VW_STD_Results")]
public record EntityEcRmVwStdResult {
	/// <summary>
	/// The key uses init, so it can be set only while the record is being created, while the other
	/// columns stay settable afterwards.
	/// </summary>
	[Key]
	[Column("ID", TypeName = "INTEGER")]
	public int? Identifier { get; init; }

	[Column("MEAS_ID", TypeName = "TEXT")]
	[ForeignKey("MEASUREMENTS(MEAS_ID)")]
	public string? MeasurementId { get; set; }

	[Column("Timestamp", TypeName = "DATETIME")]
	public DateTime? Timestamp { get; set; }

	[Column("ITERATION", TypeName = "TEXT")]
	public string? Iteration { get; set; }

	[Column("Wa_OP8", TypeName = "REAL")]
	public double? WaOp8 { get; set; }

	[Column("Wsa_1_5", TypeName = "REAL")]
	public double? Wsa15 { get; set; }

	[Column("DETAILS", TypeName = "TEXT")]
	public string? Details { get; set; }
}
