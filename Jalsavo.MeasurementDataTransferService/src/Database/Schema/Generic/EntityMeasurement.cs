/*
 * Maps rows of the MEASUREMENTS table, keyed by the integer MEAS_ID. Date, time, project and batch
 * are kept as nullable text, region coordinates as nullable integers, and it links to optional
 * result records.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic;

[Table("MEASUREMENTS")]
public record EntityMeasurement
{
    [Key]
    [Column("MEAS_ID")]
    public int Identifier { get; init; }
    
    [Column("Date")]
    public string? Date { get; set; }
    
    [Column("TIME")]
    public string? Time { get; set; }

    [Column("PROJECT")]
    public string? Project { get; init; }
    
    [Column("BATCH")]
    public string? Batch { get; init; }
    
    [Column("COUNT")]
    public string? Count { get; init; }
    
    [Column("QC_ALGO_TYPE")]
    public string? AlgorithmType { get; init; }

    [Column("DETAILS")]
    public string? Details { get; init; }

    [Column("FILEPATH")]
    public string? RawFilepath { get; init; }

    [Column("X_START")]
    public int? X_Start { get; init; }
    
    [Column("Y_START")]
    public int? Y_Start { get; init; }
    
    [Column("X_END")]
    public int? X_End { get; init; }
    
    [Column("Y_END")]
    public int? Y_End { get; init; }
    
    /// <summary>
    /// Returns the part of the stored path after the first MEASUREMENT_RESULTS marker by skipping
    /// the marker's 19 characters. For example, "D:\x\MEASUREMENT_RESULTS\run1\a.dat" yields
    /// "\run1\a.dat". It is null when the path is null, empty or lacks the marker.
    /// </summary>
    public string? Filepath => string.IsNullOrEmpty(RawFilepath) || !RawFilepath.Contains("MEASUREMENT_RESULTS") 
        ? null
        : RawFilepath?[Math.Max(0, RawFilepath.IndexOf("MEASUREMENT_RESULTS", StringComparison.Ordinal) + 19)..];

    public EntityCcTextureTResult? CcTextureTResult { get; set; }
    
    public EntityCcWsBandsResult? CcWsBandsResult { get; set; }
    
    public EntityCcTamsStdResult? CcTamsStdResult { get; set; }
    
    public EntityEcRmWsBandsResult? EcRmWsBandsResult { get; set; }
}
