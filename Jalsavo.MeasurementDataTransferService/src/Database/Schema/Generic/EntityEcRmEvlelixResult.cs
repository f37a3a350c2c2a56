namespace Jalsavo.MeasurementDataTransferService.Database.Schema.Generic
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    /// <summary>
    /// Maps to table EC_RM_EVLELIX_Results and shares the ID, MEAS_ID, Timestamp, ITERATION and
    /// DETAILS columns with the rough result table.
    /// </summary>
    [Table("EC_RM_EVLELIX_Results")]
    public record EntityEcRmEvlelixResult
    {
        /// <summary>
        /// This is the only constructor, so every instance made with new starts with Iteration set.
        /// An object initializer runs after it and can replace the value. A with-expression copies
        /// the source instead and keeps the source's Iteration.
        /// </summary>
        public EntityEcRmEvlelixResult()
        {
            // SCAN is text rather than a count such as 1 or 5, so readers of ITERATION must accept
            // non-numeric values.
            this.Iteration = "SCAN";
        }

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
        /// The roughness average of the primary profile.
        /// </summary>
        [Column("Ora", TypeName = "REAL")]
        public double? Ora { get; set; }

        /// <summary>
        /// The root-mean-square average of the primary roughness profile
        /// </summary>
        [Column("Orq", TypeName = "REAL")]
        public double? Orq { get; set; }

        /// <summary>
        /// Waviness.
        /// </summary>
        [Column("waviness", TypeName = "REAL")]
        public double? Waviness { get; set; }

        /// <summary>
        /// If it is D scan, then -1. If it is E-scan, 1.
        /// </summary>
        [Column("quality", TypeName = "REAL")]
        public double? Quality { get; set; }

        /// <summary>
        /// RMS of all the Height of Profile Roughness Elements values.
        /// </summary>
        [Column("sa_5", TypeName = "REAL")]
        public double? Sa5 { get; set; }

        /// <summary>
        /// The RMS 10 value.
        /// </summary>
        [Column("sa_10", TypeName = "REAL")]
        public double? Sa10 { get; set; }

        /// <summary>
        /// The serial number of the sensor.
        /// </summary>
        [Column("DETAILS", TypeName = "TEXT")]
        public string? Details { get; set; }
    }

}
