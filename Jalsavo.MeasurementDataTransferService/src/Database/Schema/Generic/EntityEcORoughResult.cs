namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    /// <summary>
    /// Maps to table EC_RM_O_ROUGH_Results. Column names and types come from the Column attributes,
    /// so renaming a property leaves the stored column unchanged, while changing a Column name or
    /// TypeName changes the schema the row must match. Every property is nullable, so any value may
    /// be missing and readers must handle null for each one. Band 1 and band 2 columns come in
    /// matching pairs under the B1_ and B2_ prefixes: filter type, low and high limit, Sa, Rax, Ray
    /// and Rsm. Keep both sets in step when adding or altering one. Unlike the EVLELIX result,
    /// Iteration has no default here and starts null. Being a record, two instances are equal only
    /// when every property, Identifier included, is equal. So an instance built in code with a null
    /// Identifier never equals a row read back with an ID, even when all measured values match.
    /// </summary>
    [Table("EC_RM_O_ROUGH_Results")]
    public record EntityEcORoughResult
    {
        /// <summary>
        /// Primary key, stored in column ID. It is init-only, so it can be set only in an object
        /// initializer or a with-expression and never assigned afterwards, while every other
        /// property keeps an ordinary setter. A null value means no ID has been given, which is how
        /// an instance built in code starts until one is supplied.
        /// </summary>
        [Key]
        [Column("ID", TypeName = "INTEGER")]
        public int? Identifier { get; init; }

        /// <summary>
        /// Foriegn key from table "MEASUREMENTS", column "MEAS_ID".
        /// </summary>
        [Column("MEAS_ID", TypeName = "TEXT")]
        [ForeignKey("MEASUREMENTS(MEAS_ID)")]
        public string? MeasurementId { get; set; }

        /// <summary>
        /// Save a date/time into the database, avoiding the timezone portion as we do not want time shifting for different timezone locations.
        /// </summary>
        [Column("Timestamp", TypeName = "DATETIME")]
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// a text descriptor for which iteration this
        ///     data was gathered on. This will be populated
        ///     by the server, and will start from “1”, and count up to the number of times that this surface was measured.
        ///     If the head measures the surface once,
        ///     “Iteration” = “1”. If it measures it 5
        ///     times, “Iteration” = “5”.
        /// </summary>
        [Column("ITERATION", TypeName = "TEXT")]
        public string? Iteration { get; set; }

        /// <summary>
        /// Gaussian or Isaac 50/60 profile.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Primary filter.
        /// </para>
        /// <para>
        /// Taken from iDataProvider.SETTINGS_MAT
        /// </para>
        /// </remarks>
        [Column("B1_Filter_Type", TypeName = "TEXT")]
        public string? B1FilterType { get; set; }

        /// <summary>
        /// none or Isaac 50/60 profile
        /// </summary>
        /// <remarks>
        /// <para>
        /// Secondary filter.
        /// </para>
        /// <para>
        /// Taken from iDataProvider.SETTINGS_MAT
        /// </para>
        /// </remarks>
        [Column("B2_Filter_Type", TypeName = "TEXT")]
        public string? B2FilterType { get; set; }

        /// <summary>
        /// Low end cutoff in microns
        /// </summary>
        /// <remarks>
        /// <para>
        /// Taken from Band1 of the Filters.
        /// In iDataProvider.SETTINGS_MAT joint with iDataProvider.FILTERS_MAT
        /// </para>
        /// </remarks>
        [Column("B1_Low_Limit", TypeName = "REAL")]
        public double? B1LowLimit { get; set; }

        /// <summary>
        /// high end cutoff in microns
        /// </summary>
        /// <remarks>
        /// <para>
        /// Taken from Band1 of the Filters.
        /// In iDataProvider.SETTINGS_MAT joint with iDataProvider.FILTERS_MAT
        /// </para>
        /// </remarks>
        [Column("B1_High_Limit", TypeName = "REAL")]
        public double? B1HighLimit { get; set; }

        /// <summary>
        /// low end cutoff
        /// </summary>
        /// <remarks>
        /// <para>
        /// Taken from Band2 of the Filters.
        /// In iDataProvider.SETTINGS_MAT joint with iDataProvider.FILTERS_MAT
        /// </para>
        /// </remarks>
        [Column("B2_Low_Limit", TypeName = "REAL")]
        public double? B2LowLimit { get; set; }

        /// <summary>
        /// high end cutoff
        /// </summary>
        /// <remarks>
        /// <para>
        /// Taken from Band2 of the Filters.
        /// In iDataProvider.SETTINGS_MAT joint with iDataProvider.FILTERS_MAT
        /// </para>
        /// </remarks>
        [Column("B2_High_Limit", TypeName = "REAL")]
        public double? B2HighLimit { get; set; }

        /// <summary>
        /// The average of all added Height of Profile Roughness Elements values for all sampling lengths.
        /// </summary>
        /// <remarks>
        /// This this is the ISO value and the Qc value is from band 1.
        /// we dont mind band 2 as we are using Leicas Filtering for the values,
        /// and this will not change.
        /// </remarks>
        /// <units>micron</units>
        [Column("B1_Sa", TypeName = "REAL")]
        public double? B1Sa { get; set; }

        /// <summary>
        /// Roughness average Ra; average of absolute value of the mean line.
        /// </summary>
        /// <units>micron</units>
        [Column("B1_Rax", TypeName = "REAL")]
        public double? B1Rax { get; set; }

        /// <summary>
        /// Maximum height Rt; absolute of Rpi + absolute of Rvi: height of the single deepest trough.
        /// </summary>
        /// <units>micron</units>
        [Column("B1_Ray", TypeName = "REAL")]
        public double? B1Ray { get; set; }

        /// <summary>
        /// root mean square Rq; average amplitude of the surface roughness calculated as the root mean square.
        /// </summary>
        /// <units>micron</units>
        [Column("B1_Rsm", TypeName = "REAL")]
        public double? B1Rsm { get; set; }

        /// <summary>
        /// The average of all added Height of Profile Roughness Elements values for all sampling lengths.
        /// </summary>
        /// <remarks>
        /// This this is the ISO value and the Qc value is from band 1.
        /// we dont mind band 2 as we are using Leicas Filtering for the values,
        /// and this will not change.
        /// </remarks>
        /// <units>micron</units>
        [Column("B2_Sa", TypeName = "REAL")]
        public double? B2Sa { get; set; }

        /// <summary>
        /// Roughness average Ra; average of absolute value of the mean line.
        /// </summary>
        /// <units>micron</units>
        [Column("B2_Rax", TypeName = "REAL")]
        public double? B2Rax { get; set; }

        /// <summary>
        /// Maximum height Rt; absolute of Rpi + absolute of Rvi: height of the single deepest trough.
        /// </summary>
        /// <units>micron</units>
        [Column("B2_Ray", TypeName = "REAL")]
        public double? B2Ray { get; set; }

        /// <summary>
        /// root mean square Rq; average amplitude of the surface roughness calculated as the root mean square.
        /// </summary>
        /// <units>micron</units>
        [Column("B2_Rsm", TypeName = "REAL")]
        public double? B2Rsm { get; set; }

        /// <summary>
        /// The serial number of the sensor.
        /// </summary>
        [Column("DETAILS", TypeName = "TEXT")]
        public string? Details { get; set; }
    }
}
