using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix
{
    /// <summary>
    /// Selection of measurement algorithms to be executed by the machine.
    /// </summary>
    public class AesthetixMetricIdsJson
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Bloom is enabled.
        /// </summary>
        [JsonProperty("bloom")]
        public bool Bloom;

        /// <summary>
        /// Gets or sets a value indicating whether the Cell is enabled.
        /// </summary>
        [JsonProperty("cell")]
        public bool Cell;

        /// <summary>
        /// Gets or sets a value indicating whether the Contrast is enabled.
        /// </summary>
        [JsonProperty("contrast")]
        public bool Contrast;

        /// <summary>
        /// Gets or sets a value indicating whether the Cross-cut is enabled.
        /// </summary>
        [JsonProperty("cross_cut")]
        public bool CrossCut;

        /// <summary>
        /// Gets or sets a value indicating whether the Cross-cut (multi-LED) is enabled.
        /// </summary>
        [JsonProperty("cross_cut_multi_led")]
        public bool CrossCutMultiLed;

        /// <summary>
        /// Gets or sets a value indicating whether the Gloss is enabled.
        /// </summary>
        [JsonProperty("gloss")]
        public bool Gloss;

        /// <summary>
        /// Gets or sets a value indicating whether the Grit is enabled.
        /// </summary>
        [JsonProperty("grit")]
        public bool Grit;

        /// <summary>
        /// Gets or sets a value indicating whether the Haze is enabled.
        /// </summary>
        [JsonProperty("haze")]
        public bool Haze;

        /// <summary>
        /// Gets or sets a value indicating whether the Roughness is enabled.
        /// </summary>
        [JsonProperty("roughness")]
        public bool Roughness;

        /// <summary>
        /// Gets or sets a value indicating whether the Sharpness is enabled.
        /// </summary>
        [JsonProperty("sharpness")]
        public bool Sharpness;

        /// <summary>
        /// Gets or sets a value indicating whether the Sparkle is enabled.
        /// </summary>
        [JsonProperty("sparkle")]
        public bool Sparkle;

        /// <summary>
        /// Gets or sets a value indicating whether the Spot is enabled.
        /// </summary>
        [JsonProperty("spot")]
        public bool Spot;

        /// <summary>
        /// Gets or sets a value indicating whether the surface image is enabled.
        /// </summary>
        [JsonProperty("surface_image")]
        public bool SurfaceImage;

        /// <summary>
        /// Gets or sets a value indicating whether the visual contrast is enabled.
        /// </summary>
        [JsonProperty("visual_contrast")]
        public bool VisualContrast;

        /// <summary>
        /// Gets or sets a value indicating whether the visual gloss is enabled.
        /// </summary>
        [JsonProperty("visual_gloss")]
        public bool VisualGloss;

        /// <summary>
        /// Gets or sets a value indicating whether the visual haze is enabled.
        /// </summary>
        [JsonProperty("visual_haze")]
        public bool VisualHaze;

        /// <summary>
        /// Gets or sets a value indicating whether the Waviness is enabled.
        /// </summary>
        [JsonProperty("waviness")]
        public bool Waviness;

        /// <summary>
        /// Gets or sets a value indicating whether the PCI-Waviness is enabled.
        /// </summary>
        [JsonProperty("pci_waviness")]
        public bool PciWaviness;

        /// <summary>
        /// Gets or sets a value indicating whether the Tension is enabled.
        /// </summary>
        [JsonProperty("tension")]
        public bool Tension;

        /// <summary>
        /// Gets or sets a value indicating whether the Scratch (Linear) is enabled.
        /// </summary>
        [JsonProperty("scratch")]
        public bool ScratchLinear;

        /// <summary>
        /// Gets or sets a value indicating whether the Scratch (Radial) is enabled.
        /// </summary>
        [JsonProperty("scratch_radial")]
        public bool ScratchRadial;

        /// <summary>
        /// Gets or sets a value indicating whether the Drill is enabled.
        /// </summary>
        [JsonProperty("drill")]
        public bool Drill;

        /// <summary>
        /// Gets or sets a value indicating whether the micro peaks are enabled.
        /// </summary>
        [JsonProperty("micro_peaks")]
        public bool MicroPeaks;
    }
}
