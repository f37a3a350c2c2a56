/*
 * Holds one composite result's haze, contrast, cell, texture, roughness, waviness and
 * surface-color measurements as nullable doubles. Each value is mapped to a JSON key for
 * Newtonsoft.Json and to a CSV column for CsvHelper. The CommunityToolkit source generator turns
 * each [ObservableProperty] field into a public property whose setter raises change notifications,
 * so bound views refresh when a value is assigned. The property: target copies the attributes onto
 * that generated property, which is where both serializers read them.
 */
using Newtonsoft.Json;


using CsvHelper.Configuration.Attributes;

using AppearanceElementsApp.Business.Converters.JsonConverters;
using AppearanceElementsApp.Business.Models;

using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// Each field follows the same pattern. The generator derives the public name by dropping
        /// the underscore and capitalizing, so _hazeCValue becomes HazeCValue, and code elsewhere
        /// must use that name. JsonProperty fixes the JSON key independently of the C# name, Name
        /// sets the CSV header text, and Format "0.00" writes two decimals, so 12.345 is written as
        /// 12.35 in the CSV column.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("haze_c")]
        [property: Name("Haze C [HU]")]
        [property: Format("0.00")]
        private double? _hazeCValue;

        [ObservableProperty]
        [property: JsonProperty("contrast_haze")]
        [property: Name("MC H [HU]")]
        [property: Format("0.00")]
        private double? _contrastHazeValue;

        [ObservableProperty]
        [property: JsonProperty("mc_doi")]
        [property: Name("DOI [%]")]
        [property: Format("0.00")]
        private double? _mcDoi;

        [ObservableProperty]
        [property: JsonProperty("visual_contrast")]
        [property: Name("VC [%]")]
        [property: Format("0.00")]
        private double? _visualContrastValue;

        [ObservableProperty]
        [property: JsonProperty("visual_haze_indoors")]
        [property: Name("VisH-In [VHU]")]
        [property: Format("0.00")]
        private double? _visualHazeIndoorsValue;

        [ObservableProperty]
        [property: JsonProperty("visual_haze_outside")]
        [property: Name("VisH-Out [VHU]")]
        [property: Format("0.00")]
        private double? _visualHazeOutsideValue;

        /// <summary>
        /// Being nullable lets a result with no value for this key stay null instead of reading as
        /// 0, which would be a valid percentage.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("cross_cut_percent")]
        [property: Name("Undamaged [%]")]
        [property: Format("0.00")]
        private double? _crossCutPercent;

        [ObservableProperty]
        [property: JsonProperty("sparkle_graininess")]
        [property: Name("Graininess")]
        [property: Format("0.00")]
        private double? _sparkleGraininess;

        /// <summary>
        /// The unit shown in brackets exists only in the CSV header text; the stored double carries
        /// no unit and is written to the CSV as read.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("cell_amplitude")]
        [property: Name("Ca [P-μm]")]
        [property: Format("0.00")]
        private double? _cellAmplitude;

        [ObservableProperty]
        [property: JsonProperty("cell_size")]
        [property: Name("Cs [mm²]")]
        [property: Format("0.00")]
        private double? _cellSize;

        [ObservableProperty]
        [property: JsonProperty("cell_max")]
        [property: Name("CsMax [mm²]")]
        [property: Format("0.00")]
        private double? _cellMax;

        [ObservableProperty]
        [property: JsonProperty("cell_min")]
        [property: Name("CsMin [mm²]")]
        [property: Format("0.00")]
        private double? _cellMin;

        [ObservableProperty]
        [property: JsonProperty("cell_std")]
        [property: Name("CsDev [mm²]")]
        [property: Format("0.00")]
        private double? _cellStd;

        [ObservableProperty]
        [property: JsonProperty("hill_size")]
        [property: Name("Hs [mm²]")]
        [property: Format("0.00")]
        private double? _hillSize;

        /// <summary>
        /// This is the only field here that is read and written through a custom converter instead
        /// of default double handling, so any change to how fill factor values appear in JSON
        /// belongs in PercentFromDoubleJsonConverter.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("fill_factor")]
        [property: Name("F [%]")]
        [property: Format("0.00")]
        [property: JsonConverter(typeof(PercentFromDoubleJsonConverter))]
        private double? _fillFactor;

        /// <summary>
        /// The C# name (TextureR) and the JSON key (interior_r) differ, so renaming the property
        /// leaves the JSON mapping intact, but changing the key breaks reading existing data.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("interior_r")]
        [property: Name("R")]
        [property: Format("0.00")]
        private double? _textureR;

        [ObservableProperty]
        [property: JsonProperty("interior_rc")]
        [property: Name("RC")]
        [property: Format("0.00")]
        private double? _textureRc;

        [ObservableProperty]
        [property: JsonProperty("interior_rv")]
        [property: Name("RV")]
        [property: Format("0.00")]
        private double? _textureRv;

        [ObservableProperty]
        [property: JsonProperty("interior_rh")]
        [property: Name("RH")]
        [property: Format("0.00")]
        private double? _textureRh;

        [ObservableProperty]
        [property: JsonProperty("roughness_std")]
        [property: Name("Sa Rough [P-µm]")]
        [property: Format("0.00")]
        private double? _roughnessStd;

        [ObservableProperty]
        [property: JsonProperty("watershed_morphology")]
        [property: Name("FSep [Px]")]
        [property: Format("0.00")]
        private double? _watershedMorphology;

        [ObservableProperty]
        [property: JsonProperty("watershed_selection_percent")]
        [property: Name("FSel [%]")]
        [property: Format("0.00")]
        private double? _watershedSelectionPercent;

        [ObservableProperty]
        [property: JsonProperty("waviness")]
        [property: Name("Waviness [WU]")]
        [property: Format("0.00")]
        private double? _waviness;

        [ObservableProperty]
        [property: JsonProperty("pci_waviness")]
        [property: Name("PCI")]
        [property: Format("0.00")]
        private double? _pciWaviness;

        [ObservableProperty]
        [property: JsonProperty("tension")]
        [property: Name("Tension")]
        [property: Format("0.00")]
        private double? _tension;

        /// <summary>
        /// Ignore keeps this value out of CSV export while it is still read from and written to
        /// JSON, so it has no Name or Format.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("surface_cie_l")]
        [property: Ignore]
        private double? _cieL;

        /// <summary>
        /// Like the field above, this is JSON-only and skipped in CSV output.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("surface_cie_Y")]
        [property: Ignore]
        private double? _cieY;

        /// <summary>
        /// Unlike the two ignored fields before it, this one has a Name and Format, so it is
        /// written as a CSV column.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("watershed_threshold")]
        [property: Name("FThld")]
        [property: Format("0.00")]
        private double? _watershedThreshold;
    }
}
