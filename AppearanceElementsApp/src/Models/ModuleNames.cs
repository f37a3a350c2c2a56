namespace AppearanceElementsApp.Models
{
    /// <summary>
    /// Module names
    /// </summary>
    public enum ModuleNames
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Surface Brilliance
        /// </summary>
        SurfaceBrilliance = 1,

        /// <summary>
        /// Effect &amp; Finish
        /// </summary>
        EffectFinish = 2,

        /// <summary>
        /// Texture
        /// </summary>
        Texture = 3,

        /// <summary>
        /// Cross-Cut Adhesion
        /// </summary>
        CrossCutAdhesion = 4,

        /// <summary>
        /// Linear Scratch
        /// </summary>
        LinearScratch = 5,

        /// <summary>
        /// Polishing Quality
        /// </summary>
        PolishingQuality = 6,

        /// <summary>
        /// Visual Demo
        /// </summary>
        VisualDemo = 7
    }
}
