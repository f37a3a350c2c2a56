/*
 * Observable drill measurement model filled from JSON through the Newtonsoft property names, with
 * computed read-only views over the layer depth list that are tagged with the list name and a
 * zero-based index.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using AppearanceElementsApp.Business.Attributes;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class DrillData : ObservableObject
    {
        [ObservableProperty]
        [property: JsonProperty("depth_layers")]
        private List<double>? _layerDepths;
        /// <summary>
        /// Null only when the list is null; an empty list sums to 0, and [1.5, 2.0] gives 3.5.
        /// </summary>
        public double? TotalDepth => LayerDepths?.Sum();

        /// <summary>
        /// For a list of three depths, Layer4Depth and Layer5Depth return 0 rather than null,
        /// because ElementAtOrDefault yields default(double) past the end.
        /// </summary>
        [DbParentLink("LayerDepths", 0)]
        public double? Layer1Depth => LayerDepths?.ElementAtOrDefault(0);

        [DbParentLink("LayerDepths", 1)]
        public double? Layer2Depth => LayerDepths?.ElementAtOrDefault(1);

        [DbParentLink("LayerDepths", 2)]
        public double? Layer3Depth => LayerDepths?.ElementAtOrDefault(2);

        [DbParentLink("LayerDepths", 3)]
        public double? Layer4Depth => LayerDepths?.ElementAtOrDefault(3);

        [DbParentLink("LayerDepths", 4)]
        public double? Layer5Depth => LayerDepths?.ElementAtOrDefault(4);

        [ObservableProperty]
        [property: JsonProperty("drill_angle")]
        private double? _drillAngle;

        [ObservableProperty]
        [property: JsonProperty("layer_angles")]
        private List<double>? _layerAngles;

        /// <summary>
        /// Holds one Circle object whose members are themselves lists.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("circles")]
        private Circle? _circles;
    }

    public partial class Circle : ObservableObject
    {
        /// <summary>
        /// The x, y and radius values come from three separate JSON arrays, and nothing here checks
        /// that their lengths agree.
        /// </summary>
        [ObservableProperty]
        [property: JsonProperty("xcord")]
        private List<double> _centerX;

        [ObservableProperty]
        [property: JsonProperty("ycord")]
        private List<double> _centerY;

        [ObservableProperty]
        [property: JsonProperty("radius")]
        private List<double> _radius;
    }
}
