using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix
{
    /// <summary>
    /// Holds calculated metrics on the level of micro-peaks of the sample pattern.
    /// </summary>
    public partial class MicroPeaksData : ObservableObject
    {
        /// <summary>
        /// Gets the peak distance
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("pd"),
        CsvHelper.Configuration.Attributes.Name("Pd [µm]"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _peakDistance = null;

        /// <summary>
        /// Gets the average peak amplitute
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("ua"),
        CsvHelper.Configuration.Attributes.Name("Ua [µm]"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _averagePeakAmplitude = null;
    }
}
