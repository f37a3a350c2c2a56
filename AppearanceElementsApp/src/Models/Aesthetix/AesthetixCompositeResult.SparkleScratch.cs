/*
 * Holds the sparkle and scratch measurements of a composite result as observable fields.
 * Newtonsoft fills them from JSON by the keys in JsonProperty, and CsvHelper writes part of them
 * to CSV. The toolkit's source generator turns each underscored field into a public property that
 * raises PropertyChanged when it is set. Only the two nullable scalars reach CSV, because every
 * list and the point carry Ignore and so pass through JSON alone. Assigning a list also raises
 * notifications for each property named in its NotifyPropertyChangedFor attributes, so bound views
 * refresh those values together.
 */
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// Nullable, so a result without this key stays null rather than 0. Format writes two
        /// decimals, so 3.456 becomes 3.46 under the CSV header RSpec, while JSON reads the
        /// lowercase key rspec.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("rspec")]
        [property: Name("RSpec")]
        [property: Format("0.00")]
        private double? _rSpec;

        /// <summary>
        /// Here the JSON key and the CSV header share one spelling, so renaming either must keep
        /// both sides in step.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("RIQ")]
        [property: Name("RIQ")]
        [property: Format("0.00")]
        private double? _riq;

        /// <summary>
        /// Has no dependent properties, so assigning it notifies only for itself.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("scratch_length")]
        [property: Ignore]
        private List<double> _scratchLength;

        [ObservableProperty]
        [property: JsonProperty("scratch_vis")]
        [property: Ignore]
        private List<double> _scratchVisibility;

        /// <summary>
        /// Assigning a new list notifies for the list and the three colour properties. Adding to or
        /// editing the existing list in place does not, because only the generated setter raises
        /// the events.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanRed))]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanGreen))]
        [NotifyPropertyChangedFor(nameof(SurfaceRgbMeanBlue))]
        [property: JsonProperty("surface_colour")]
        [property: Ignore]
        private List<double> _surfaceRgbMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Red))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Green))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb45Blue))]
        [property: JsonProperty("sparkle_rgb_45")]
        [property: Ignore]
        private List<double> _sparkleRgb45;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleVisibility10))]
        [NotifyPropertyChangedFor(nameof(SparkleVisibility45))]
        [property: JsonProperty("sparkle_visibility_mean")]
        [property: Ignore]
        private List<double> _sparkleVisibilityMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleArea10))]
        [NotifyPropertyChangedFor(nameof(SparkleArea45))]
        [property: JsonProperty("sparkle_area_mean")]
        [property: Ignore]
        private List<double> _sparkleAreaMean;

        /// <summary>
        /// The JSON key is scratch_mean, although the field name says length. If this string is
        /// changed and no longer matches the JSON key, Newtonsoft's default handling skips that key
        /// and the list stays null.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLength))]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLengthV))]
        [NotifyPropertyChangedFor(nameof(ScratchMeanLengthH))]
        [property: JsonProperty("scratch_mean")]
        [property: Ignore]
        private List<double> _scratchLengthMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchCountVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchCountH))]
        [NotifyPropertyChangedFor(nameof(ScratchCountV))]
        [property: JsonProperty("scratch_count")]
        [property: Ignore]
        private List<double> _scratchCount;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchAreaVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchAreaH))]
        [NotifyPropertyChangedFor(nameof(ScratchAreaV))]
        [property: JsonProperty("scratch_area")]
        [property: Ignore]
        private List<double> _scratchArea;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityVAndH))]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityH))]
        [NotifyPropertyChangedFor(nameof(ScratchVisibilityV))]
        [property: JsonProperty("scratch_vis_mean")]
        [property: Ignore]
        private List<double> _scratchVisibilityMean;

        /// <summary>
        /// Listed in JSON under sparkle_monochrome, with no dependent properties to refresh.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("sparkle_monochrome")]
        [property: Ignore]
        private List<double> _sparkleMonochrome;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleBrightness10))]
        [NotifyPropertyChangedFor(nameof(SparkleBrightness45))]
        [property: JsonProperty("sparkle_brightness_mean")]
        [property: Ignore]
        private List<double> _sparkleBrightnessMean;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Red))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Green))]
        [NotifyPropertyChangedFor(nameof(SparkleRgb10Blue))]
        [property: JsonProperty("sparkle_rgb_10")]
        [property: Ignore]
        private List<double> _sparkleRgb10;

        /// <summary>
        /// Maps a JSON array of arrays, one inner list per element. Like the other nested lists, it
        /// notifies only for itself.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("sparkle_area_array")]
        [property: Ignore]
        private List<List<double>> _sparkleAreaArray;

        [ObservableProperty]
        [property: JsonProperty("sparkle_brightness_array")]
        [property: Ignore]
        private List<List<double>> _sparkleBrightnessArray;

        [ObservableProperty]
        [property: JsonProperty("sparkle_hue_array")]
        [property: Ignore]
        private List<List<double>> _sparkleHueArray;

        [ObservableProperty]
        [property: JsonProperty("sparkle_visibility_array")]
        [property: Ignore]
        private List<List<double>> _sparkleVisibilityArray;

        /// <summary>
        /// The named converter builds the System.Windows.Point from the COM value instead of
        /// Newtonsoft's default handling. Point is a struct, so when the key is absent it stays at
        /// (0,0) rather than null.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("COM")]
        [property: JsonConverter(typeof(Business.Converters.JsonConverters.ConstructPointFromJsonConverter))]
        [property: Ignore]
        private Point _comPixelCoord;
    }
}
