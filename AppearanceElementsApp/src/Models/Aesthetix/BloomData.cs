using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix
{
    /// <summary>
    /// Holds calculated metrics on the level of "bloom" of the sample pattern.
    /// </summary>
    public partial class BloomData : ObservableObject
    {
        #region BLOOM AREA PROPERTIES

        /// <summary>
        /// Gets or sets the bloom area for red channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_r_area"),
        CsvHelper.Configuration.Attributes.Name("Bloom R Area [mm²]"),
        CsvHelper.Configuration.Attributes.Format("0")]
        private int? _bloomRArea = null;

        /// <summary>
        /// Gets or sets the bloom area for green channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_g_area"),
        CsvHelper.Configuration.Attributes.Name("Bloom G Area [mm²]"),
        CsvHelper.Configuration.Attributes.Format("0")]
        private int? _bloomGArea = null;

        /// <summary>
        /// Gets or sets the bloom area for blue channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_b_area"),
        CsvHelper.Configuration.Attributes.Name("Bloom B Area [mm²]"),
        CsvHelper.Configuration.Attributes.Format("0")]
        private int? _bloomBArea = null;

        #endregion /BLOOM AREA PROPERTIES

        #region BLOOM PROPERTIES

        /// <summary>
        /// Gets or sets the bloom for red channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_r"),
        CsvHelper.Configuration.Attributes.Name("Bloom R"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _bloomR = null;

        /// <summary>
        /// Gets or sets the bloom for green channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_g"),
        CsvHelper.Configuration.Attributes.Name("Bloom G"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _bloomG = null;

        /// <summary>
        /// Gets or sets the bloom for blue channel
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_b"),
        CsvHelper.Configuration.Attributes.Name("Bloom B"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _bloomB = null;
        #endregion /BLOOM PROPERTIES

        #region BLOOM RATIO PROPERTIES

        /// <summary>
        /// Gets the bloom red-to-green ratio
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_rg_ratio"),
        CsvHelper.Configuration.Attributes.Name("Bloom RG Ratio"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _bloomRGRatio = null;

        /// <summary>
        /// Gets the bloom red-to-blue ratio
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("bloom_rb_ratio"),
        CsvHelper.Configuration.Attributes.Name("Bloom RB Ratio"),
        CsvHelper.Configuration.Attributes.Format("0.00")]
        private double? _bloomRBRatio = null;
        #endregion /BLOOM RATIO PROPERTIES
    }
}
