using System.Threading.Tasks;
using AppearanceElementsApp.Models.ID;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// What the ID page does when its state changes: the measurement settings and overlay toggles are saved, the
/// preview view runs the live view, and the picture shows the live camera or the selected row with its regions.
/// </summary>
public partial class IdStandardMeasurementModuleViewModel
{
    #region Constants

    /// <summary>The view that shows the camera picture (see <see cref="IdStandardMeasurementViewTemplateSelector"/>).</summary>
    private const int PreviewViewIndex = 0;

    #endregion

    #region Measurement settings

    /// <summary>
    /// Each measurement setting change is saved at once.
    /// </summary>
    partial void OnSaveImagesChanged(bool value) => SaveMeasurementSettings();

    partial void OnAlignPerMeasurementChanged(bool value) => SaveMeasurementSettings();

    partial void OnAutoExposePerMeasurementChanged(bool value) => SaveMeasurementSettings();

    partial void OnImagesPerSampleChanged(int value) => SaveMeasurementSettings();

    #endregion

    #region Overlay toggles

    /// <summary>
    /// All overlay toggles share one handler, so any change redraws the whole overlay group.
    /// </summary>
    partial void OnShowSharpnessRoisChanged(bool value) => OnOverlayGroupChanged();

    partial void OnShowHazeRoisChanged(bool value) => OnOverlayGroupChanged();

    partial void OnShowTransmissionRoisChanged(bool value) => OnOverlayGroupChanged();

    partial void OnShowMeasurementAreaChanged(bool value) => OnOverlayGroupChanged();

    partial void OnShowAlignmentLineChanged(bool value) => OnOverlayGroupChanged();

    partial void OnIsRoiOverlaysShownChanged(bool value)
    {
        // Hiding overlays removes the shapes instead of redrawing them.
        if (!value)
        {
            RemoveRoiOverlays();
            return;
        }

        RedrawOverlayElements();
    }

    #endregion

    #region Picture

    /// <summary>The preview view shows the live camera picture; leaving it stops the live view.</summary>
    partial void OnSelectedViewIndexChanged(int value) => IsLiveViewOn = value == PreviewViewIndex;

    /// <summary>
    /// Turning the live view off shows the selected row's stored picture instead.
    /// </summary>
    partial void OnIsLiveViewOnChanged(bool value)
    {
        if (value)
        {
            StartLiveView();
            RedrawOverlayElements();
            return;
        }

        StopLiveView();
        ShowSelectedRowPicture(SelectedTableRow);
    }

    partial void OnSelectedTableRowChanged(IdCompositeResult? value) => ShowSelectedRowPicture(value);

    /// <summary>The graphs follow the live view only; a new region choice clears the graphs of a still picture.</summary>
    partial void OnSelectedGraphRoiIndexChanged(int value)
    {
        if (!IsLiveViewOn)
        {
            ClearMetricGraphs();
        }
    }

    partial void OnDrawingCanvasWidthChanged(double value) => RedrawOverlayElements();

    partial void OnDrawingCanvasHeightChanged(double value) => RedrawOverlayElements();

    partial void OnDrawingCanvasZoomChanged(double value) => RedrawOverlayElements();

    /// <summary>
    /// Shows the camera picture of a row (loaded from the vault when the table holds the row without it) with its
    /// regions, unless the live view is on.
    /// </summary>
    private void ShowSelectedRowPicture(IdCompositeResult? row)
    {
        // The graphs are cleared even when nothing new is shown.
        ClearMetricGraphs();
        if (row is null || IsLiveViewOn)
        {
            return;
        }

        // Runs unawaited, so LoadRowPicture catches and logs its own failures.
        LoadRowPicture(row).RunAndForget();
    }

    private async Task LoadRowPicture(IdCompositeResult row)
    {
        try
        {
            // The load is awaited, so the selection or live view may have changed meanwhile. A
            // stale result is dropped.
            if (!await EnsureImageLoaded(row) || !ReferenceEquals(row, SelectedTableRow) || IsLiveViewOn)
            {
                return;
            }

            ImageDisplaySource = row.Image;
            RedrawOverlayElements();
        }
        catch (System.Exception ex)
        {
            RLog.Warning(ex, "Loading the picture of ID result {SourceId} failed.", row.SourceId);
        }
    }

    #endregion
}
