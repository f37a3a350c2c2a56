namespace AppearanceElementsApp.Models
{
    /// <summary>
    /// Metric ids
    /// </summary>
    public enum MetricIds
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Cell
        /// </summary>
        Cell = 1,

        /// <summary>
        /// Contrast Haze
        /// </summary>
        ContrastHaze = 2,

        /// <summary>
        /// Cross-Cut
        /// </summary>
        CrossCut = 3,

        /// <summary>
        /// Gloss
        /// </summary>
        Gloss = 4,

        /// <summary>
        /// Grit
        /// </summary>
        Grit = 5,

        /// <summary>
        /// Haze
        /// </summary>
        Haze = 6,

        /// <summary>
        /// Roughness
        /// </summary>
        Roughness = 7,

        /// <summary>
        /// Scratch - Linear
        /// </summary>
        ScratchLinear = 8,

        /// <summary>
        /// Scratch - Radial
        /// </summary>
        ScratchRadial = 9,

        /// <summary>
        /// Sharpness
        /// </summary>
        Sharpness = 10,

        /// <summary>
        /// Sparkle
        /// </summary>
        Sparkle = 11,

        /// <summary>
        /// Spot
        /// </summary>
        Spot = 12,

        /// <summary>
        /// Surface
        /// </summary>
        Surface = 13,

        /// <summary>
        /// Visual Contrast
        /// </summary>
        VisualContrast = 14,

        /// <summary>
        /// Visual Gloss
        /// </summary>
        VisualGloss = 15,

        /// <summary>
        /// Visual Haze
        /// </summary>
        VisualHaze = 16,

        /// <summary>
        /// Waviness
        /// </summary>
        Waviness = 17,

        /// <summary>
        /// Waviness - PCI
        /// </summary>
        PciWaviness = 18,

        /// <summary>
        /// Tension
        /// </summary>
        Tension = 19
    }
}
