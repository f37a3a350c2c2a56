/*
 * Extends the partial result class with generated observable properties, each raising
 * PropertyChanged when set, so WPF bindings follow image and measurement updates. Image fields are
 * excluded from both JSON and CSV. Measurement fields carry CsvHelper header names, column
 * positions and number formats, and JSON keys, so the same property serves the export, the JSON
 * mapping and the UI. Properties in the Results region without a JsonProperty, such as
 * InstrumentSn, MapSize and DateCreated, keep their property names under Newtonsoft's default
 * naming.
 */
using AppearanceElementsApp.Business.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// Each field here produces a property with a capitalised name, such as SparkleAlbedoImage.
        /// The property-targeted attributes land on that generated property, so JsonIgnore and
        /// Ignore keep the image out of JSON and out of CSV rows.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _sparkleAlbedoImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _scratchHorizontalOverlay;


        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _cellOverlay;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _wavinessImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _spotImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _bloomImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _bloomOverlayRImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _bloomOverlayGImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _bloomOverlayBImage;

        /// <summary>
        /// Typed as BitmapSource rather than ImageSource, so only bitmap images with pixel
        /// dimensions can be assigned here.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private BitmapSource _drillImage;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private ImageSource _drillOverlayImage;

        /// <summary>
        /// Replacing the list raises change notification, but adding to or removing from the same
        /// List instance does not.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private List<ImageSource> _ledSparkleImages;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private List<ImageSource> _ledSparkleOverlays;

        [ObservableProperty]
        [property: JsonIgnore]
        [property: Ignore]
        private List<ImageSource> _ledShadeImages;


        #region Results

        /// <summary>
        /// Index(10) and the Date column's Index(20) fix the positions of these two CSV columns.
        /// </summary>
        [ObservableProperty]
        [property: Name("SN")]
        [property: Index(10)]
        private string _instrumentSn;

        [ObservableProperty]
        [property: Name("ASTM Class")]
        [property: JsonProperty("cross_cut_class_astm")]
        private string? _crossCutClassAstm;

        [ObservableProperty]
        [property: Name("ISO Class")]
        [property: JsonProperty("cross_cut_class_iso")]
        private string? _crossCutClassIso;

        [ObservableProperty]
        [property: Name("MapSize")]
        private string _mapSize;


        [ObservableProperty]
        [property: Name("Date")]
        [property: Index(20)]
        private DateTime _dateCreated;

        /// <summary>
        /// Nullable, so a result can carry no sensitivity value.
        /// </summary>
        [ObservableProperty]
        [property: Name("Sensitivity")]
        [property: JsonProperty("scratch_sensitivity")]
        private ScratchSensitivityLevels? _scratchSensitivity;

        /// <summary>
        /// Format "0" writes the value as a whole number, for example 42 as "42".
        /// </summary>
        [ObservableProperty]
        [property: Name("Cn")]
        [property: Format("0")]
        [property: JsonProperty("cell_number")]
        private int? _cellNumber;

        [ObservableProperty]
        [property: Name("Spot Mask Radius [px]")]
        [property: Format("0")]
        [property: JsonProperty("spot_radius")]
        private int? _spotRadius;

        /// <summary>
        /// Setting SparkleDensity also raises PropertyChanged for SparkleDensity10 and
        /// SparkleDensity45, so bindings on those two names refresh. The list is left out of CSV by
        /// Ignore but still maps to the JSON key sparkle_density.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleDensity10))]
        [NotifyPropertyChangedFor(nameof(SparkleDensity45))]
        [property: Ignore]
        [property: JsonProperty("sparkle_density")]
        private List<int>? _sparkleDensity;

        /// <summary>
        /// Format "0.00" writes two decimals in CSV, for example 3.14159 as "3.14". The same format
        /// applies to the gloss, sharpness and haze values below.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("scratch_selection")]
        [property: Name("SS [μm]")]
        [property: Format("0.00")]
        private double? _scratchSelection;


        [ObservableProperty]
        [property: JsonProperty("gloss")]
        [property: Name("60 [GU]")]
        [property: Format("0.00")]
        private double? _glossValue;

        [ObservableProperty]
        [property: JsonProperty("visual_gloss")]
        [property: Name("60V [P-GU]")]
        [property: Format("0.00")]
        private double? _visualGlossValue;

        [ObservableProperty]
        [property: JsonProperty("sharpness")]
        [property: Name("S [%]")]
        [property: Format("0.00")]
        private double? _sharpnessValue;

        [ObservableProperty]
        [property: JsonProperty("loghaze")]
        [property: Name("LogH [logHU]")]
        [property: Format("0.00")]
        private double? _logHazeValue;


        [ObservableProperty]
        [property: JsonProperty("loghaze_c")]
        [property: Name("LogH C [logHU]")]
        [property: Format("0.00")]
        private double? _logHazeCValue;

        #endregion
    }
}
