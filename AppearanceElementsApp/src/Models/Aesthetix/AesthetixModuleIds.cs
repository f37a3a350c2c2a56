using System;

namespace AppearanceElementsApp.Models.Aesthetix
{
    /// <summary>
    /// Provides unique identifiers for various supported Aesthetix modules.
    /// </summary>
    internal struct AesthetixModuleIds
    {
        /// <summary>
        /// Gets the unique identifier for the Cross Cut Adhesion module.
        /// </summary>
        public static Guid CrossCutAdhesion => new Guid("ef5cb694-4423-4853-8950-21d0c25cfb33");

        /// <summary>
        /// Gets the unique identifier for the Effect Finish module.
        /// </summary>
        public static Guid EffectFinish => new Guid("ae5dd839-20de-4348-88dc-b7fe7248772c");

        /// <summary>
        /// Gets the unique identifier for the Linear Scratch module.
        /// </summary>
        public static Guid LinearScratch => new Guid("c0956c75-139d-4721-9034-a4baacd4f0ad");

        /// <summary>
        /// Gets the unique identifier for the Polishing Quality module.
        /// </summary>
        public static Guid PolishingQuality => new Guid("55e7a0e4-26fc-4637-aecb-7e78a0625d55");

        /// <summary>
        /// Gets the unique identifier for the Boring Thickness module.
        /// </summary>
        public static Guid BoringThickness => new Guid("e8f7eeeb-7439-4ce7-ac91-171fae1794f2");

        /// <summary>
        /// Gets the unique identifier for the Surface Brilliance module.
        /// </summary>
        public static Guid SurfaceBrilliance => new Guid("81bbcb5a-206f-4d94-ab52-7c2911275860");

        /// <summary>
        /// Gets the unique identifier for the Texture module.
        /// </summary>
        public static Guid Texture => new Guid("37ea67bd-9f2c-460b-bbc7-4fff34886c91");

        /// <summary>
        /// Gets the unique identifier for the Visual Demo module.
        /// </summary>
        public static Guid VisualDemo => new Guid("21f239b9-3b47-468b-84f4-9f7a6f37d79d");

        /// <summary>
        /// Gets the unique identifier for the Roughness module.
        /// </summary>
        public static Guid Roughness => new Guid("935b7d10-1706-11f1-a462-8b43ed872369");

        /// <summary>
        /// Gets the unique identifier for the Coatings Pull-Off module.
        /// </summary>
        public static Guid CoatingsPullOff => new Guid("ac7f4020-1706-11f1-97bb-1e51cce623ee");

        /// <summary>
        /// Gets the unique identifier for the Stone Chip module.
        /// </summary>
        public static Guid StoneChip => new Guid("bbffc8c0-1706-11f1-97aa-5ff46247cbe1");

        /// <summary>
        /// Gets the unique identifier for the Opacity (Shade) module.
        /// </summary>
        public static Guid OpacityShade => new Guid("c9958df0-1706-11f1-83ca-0de7a4e7dfd5");

        /// <summary>
        /// Gets the unique identifier for the Transmission module.
        /// </summary>
        public static Guid Transmission => new Guid("d57526b0-1706-11f1-aece-7c89db0b2cfd");

        /// <summary>
        /// Gets the unique identifier for the Paint Inspection Gauge module.
        /// </summary>
        public static Guid PaintInspectionGauge => new Guid("14dcd1a0-1707-11f1-aeb6-793f16a2e5b0");
    }
}
