/*
 * Two settable data holders bundle recalculation inputs under a device serial string: one pairs a
 * composite result with a scratch selection value, the other carries two watershed values and no
 * result.
 */
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.Models.Aesthetix
{
    public class AesthetixRecalculateScratchContainer
    {

        /// <summary>
        /// Stores arguments unchanged and unchecked, so null values stay null.
        /// </summary>
        public AesthetixRecalculateScratchContainer(AesthetixCompositeResult aesthetix_Result, string deviceSn, double? scratchSelection)
        {
            Aesthetix_Result = aesthetix_Result;
            ScratchSelection = scratchSelection;
            DeviceSn = deviceSn;
        }

        public AesthetixCompositeResult Aesthetix_Result { get; set; }
        public double? ScratchSelection { get; set; }
        public string DeviceSn { get; set; }
    }

    public class AesthetixRecalculateWatershedContainer
    {

        /// <summary>
        /// Either nullable watershed value may arrive null and is kept as is.
        /// </summary>
        public AesthetixRecalculateWatershedContainer(string deviceSn,  double? watershedMorphology, double? watershedSelectionPercent)
        {
            WatershedMorphology = watershedMorphology;
            WatershedSelectionPercent = watershedSelectionPercent;
            DeviceSn = deviceSn;
        }

        public double? WatershedMorphology { get; set; }
        public double? WatershedSelectionPercent { get; set; }
        public string DeviceSn { get; set; }
    }

}
