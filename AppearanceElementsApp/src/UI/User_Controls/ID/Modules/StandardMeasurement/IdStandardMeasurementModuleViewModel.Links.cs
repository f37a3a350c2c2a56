using AppearanceElementsApp.Models;
using Jalsavo.Sdk.Devices.Id.Models;
using System;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    // The batch and pager link filters and the overlay geometry record of the left-out copy of this file
    // (IdStandardMeasurementModuleViewModel.cs beside this one), which the built pieces use.
    public partial class IdStandardMeasurementModuleViewModel
    {
        // ── Vault-aware tabs ──────────────────────────────────────────────────────

        private bool MatchesBatchName(TableBatchLink batchLink)
            => string.Equals(batchLink.Name, BatchNameInput, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for every pager link except the last page. With a MeasurementPageCount of 5, only
        /// index 4 is excluded. With a count of 0 the compared index is -1, so every link passes.
        /// </summary>
        private bool IsNotLastPageLink(PagerLink pagerLink) =>
            !(pagerLink.Index == _resultsService.MeasurementPageCount - 1);

        /// <summary>
        /// Excludes only the link with index 0, whatever the page count.
        /// </summary>
        private static bool IsNotFirstPageLink(PagerLink pagerLink) =>
            pagerLink.Index != 0;

        // ── Overlay geometry snapshot ─────────────────────────────────────────────

        private sealed record OverlayGeometry(
            RoiLocation[] RoiLocations,
            int[][] TransmissionRoiLocations,
            double[] MeasurementAreaSizeData,
            int RoiWidth,
            int RoiHeight,
            int TransmissionRoiSize,
            double PixelsPerMm);
    }
}
