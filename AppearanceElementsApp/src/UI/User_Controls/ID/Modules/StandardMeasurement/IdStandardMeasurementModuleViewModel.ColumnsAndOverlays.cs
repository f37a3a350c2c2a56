/*
 * Builds the measurement table's column catalogue, restores and saves the user's view layout, and
 * draws image overlays for the live device or the selected result row. `InitialiseColumns` fills
 * `AvailableColumns` and then applies saved settings: column order first, then hidden columns,
 * overlay toggles and page size. Only after that does it subscribe to column changes and build
 * `VisibleColumns`. While `_suppressViewSettingsSave` is set, the restore does not write settings
 * back. Later visibility or order changes rebuild `VisibleColumns` and save the layout.
 * `DrawRoiOverlays` takes its geometry from `GetActiveOverlayGeometry`, scales image pixels to
 * canvas pixels and keys each overlay element by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Populates <see cref="AvailableColumns"/> with every column definition,
    /// loads persisted view settings, applies them, then rebuilds
    /// <see cref="VisibleColumns"/>.
    /// </summary>
    private void InitialiseColumns()
    {
        // The order of these `Add` calls is the default column order whenever no saved order
        // exists. Each `Binding` string is also the key stored in `HiddenColumns` and
        // `ColumnOrder`, so renaming a binding makes any saved position and visibility for that
        // column stop applying.
        AvailableColumns.Add(new IdDeviceColumn
        {
            Header = Loc("LOC_Id_Column_Checked", "Checked"),
            Binding = "IsChecked",
            ColumnType = IdDeviceColumnType.Checkbox,
            IsVisible = true,
            IsReadOnly = false
        });
        // Columns that set no `ColumnType`, `IsVisible` or `IsReadOnly` keep whatever defaults
        // `IdDeviceColumn` defines.
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Instrument_Sn", "Instrument SN"), Binding = "InstrumentSn", IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Batch", "Batch Name"), Binding = "Batch", IsVisible = true, IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Comment", "Comment"), Binding = "Comment", IsVisible = true, IsReadOnly = false });
        // These numeric columns are visible by default and use the default decimal places.
        AvailableColumns.Add(new IdDeviceColumn { Header = "H", Binding = "H", ColumnType = IdDeviceColumnType.Numeric, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S", Binding = "S", ColumnType = IdDeviceColumnType.Numeric, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W", Binding = "W", ColumnType = IdDeviceColumnType.Numeric, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C", Binding = "C", ColumnType = IdDeviceColumnType.Numeric, IsVisible = true });
        // `VT`, `DT` and `TT` set `DecimalPlaces` to 1, unlike the four numeric columns above
        // them.
        AvailableColumns.Add(new IdDeviceColumn { Header = "VT", Binding = "Vt", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = "DT", Binding = "Dt", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn { Header = "TT", Binding = "Tt", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1, IsVisible = true });
        AvailableColumns.Add(new IdDeviceColumn
        {
            Header = Loc("LOC_Id_Column_Date", "Date"),
            Binding = "Date",
            ColumnType = IdDeviceColumnType.Date,
            IsVisible = true
        });
        // From here on, columns do not set `IsVisible = true`, so on a first run without saved
        // settings they start at the class default. Once settings exist, visibility is decided
        // only by `HiddenColumns`.
        AvailableColumns.Add(new IdDeviceColumn { Header = "H H", Binding = "Hh", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H H1", Binding = "Hh1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H H2", Binding = "Hh2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H H3", Binding = "Hh3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H H4", Binding = "Hh4", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H V", Binding = "Hv", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H V1", Binding = "Hv1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H V2", Binding = "Hv2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "H V3", Binding = "Hv3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S H", Binding = "Sh", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S H1", Binding = "Sh1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S H2", Binding = "Sh2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S H3", Binding = "Sh3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S H4", Binding = "Sh4", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S V", Binding = "Sv", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S V1", Binding = "Sv1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S V2", Binding = "Sv2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "S V3", Binding = "Sv3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W H", Binding = "Wh", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W H1", Binding = "Wh1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W H2", Binding = "Wh2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W H3", Binding = "Wh3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W H4", Binding = "Wh4", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W V", Binding = "Wv", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W V1", Binding = "Wv1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W V2", Binding = "Wv2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "W V3", Binding = "Wv3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C H", Binding = "Ch", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C H1", Binding = "Ch1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C H2", Binding = "Ch2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C H3", Binding = "Ch3", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C H4", Binding = "Ch4", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C V", Binding = "Cv", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C V1", Binding = "Cv1", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C V2", Binding = "Cv2", ColumnType = IdDeviceColumnType.Numeric });
        AvailableColumns.Add(new IdDeviceColumn { Header = "C V3", Binding = "Cv3", ColumnType = IdDeviceColumnType.Numeric });
        // `T 1` to `T 3` are numeric with one decimal place, matching `VT`, `DT` and `TT`.
        AvailableColumns.Add(new IdDeviceColumn { Header = "T 1", Binding = "T1", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1 });
        AvailableColumns.Add(new IdDeviceColumn { Header = "T 2", Binding = "T2", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1 });
        AvailableColumns.Add(new IdDeviceColumn { Header = "T 3", Binding = "T3", ColumnType = IdDeviceColumnType.Numeric, DecimalPlaces = 1 });
        // `Distance` is editable, unlike the `Time`, `ASTM` and auto-setting columns after it,
        // which leave `IsReadOnly` at its default.
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Distance", "Distance"), Binding = "Distance", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Time", "Time"), Binding = "Time" });
        AvailableColumns.Add(new IdDeviceColumn { Header = "ASTM", Binding = "Astm" });
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Auto_Exposure", "Auto Exposure"), Binding = "AutoExposure" });
        AvailableColumns.Add(new IdDeviceColumn { Header = Loc("LOC_Id_Column_Auto_Alignment", "Auto Alignment"), Binding = "AutoAlignment" });
        // The ten user columns are editable, and their headers come from `UserColumnHeader` with
        // the column number 1 to 10.
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(1), Binding = "UserColumn1", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(2), Binding = "UserColumn2", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(3), Binding = "UserColumn3", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(4), Binding = "UserColumn4", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(5), Binding = "UserColumn5", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(6), Binding = "UserColumn6", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(7), Binding = "UserColumn7", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(8), Binding = "UserColumn8", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(9), Binding = "UserColumn9", IsReadOnly = false });
        AvailableColumns.Add(new IdDeviceColumn { Header = UserColumnHeader(10), Binding = "UserColumn10", IsReadOnly = false });

        // Load saved visibility settings
        var viewSettings = _viewSettingsService.Load();
        // A null result means nothing was saved, so the defaults set above stay in place.
        if (viewSettings != null)
        {
            // Reordering runs before visibility is applied. Columns missing from the saved order,
            // such as ones added to the catalogue later, are appended after the ordered ones.
            ReorderAvailableColumns(viewSettings.ColumnOrder);
            // A column is visible unless its binding is listed as hidden. A newly added column
            // that appears in no saved list therefore shows up even if its default was hidden.
            foreach (var col in AvailableColumns)
                col.IsVisible = !viewSettings.HiddenColumns.Contains(col.Binding);
            // While this flag is set, the `TablePageSize` setter and `OnOverlayGroupChanged` skip
            // saving, and the latter also skips its redraw. This keeps the restore from rewriting
            // settings after each single property.
            _suppressViewSettingsSave = true;
            ShowSharpnessRois = viewSettings.ShowSharpnessRois;
            ShowHazeRois = viewSettings.ShowHazeRois;
            ShowTransmissionRois = viewSettings.ShowTransmissionRois;
            ShowMeasurementArea = viewSettings.ShowMeasurementArea;
            ShowAlignmentLine = viewSettings.ShowAlignmentLine;
            // Assigning `TablePageSize` writes straight into the results service rather than into
            // a field of this class.
            TablePageSize = viewSettings.PageSize;
            // Clearing the flag here makes later user changes to these properties save again.
            _suppressViewSettingsSave = false;
        }

        // Wire up persistence for future visibility changes
        foreach (var col in AvailableColumns)
            col.PropertyChanged += OnColumnVisibilityChanged;

        // A single rebuild reflects the restored order and visibility together.
        RebuildVisibleColumns();
    }

    /// <summary>
    /// The page size lives on `_resultsService`, so this property only forwards reads and writes to
    /// it and adds change notification and saving.
    /// </summary>
    public int TablePageSize
    {
        get => _resultsService.MeasurementPageSize;
        set
        {
            // Setting the same value returns early, so no change notification is raised and
            // nothing is saved.
            if (_resultsService.MeasurementPageSize == value) return;
            _resultsService.MeasurementPageSize = value;
            OnPropertyChanged();
            // During the settings restore the flag is set, so only the value and the notification
            // apply.
            if (!_suppressViewSettingsSave) SaveViewSettings();
        }
    }

    /// <summary>
    /// Persists any ROI overlay toggle change, then redraws.
    /// </summary>
    private void OnOverlayGroupChanged()
    {
        // During the settings restore this returns before both saving and redrawing.
        if (_suppressViewSettingsSave) return;
        SaveViewSettings();
        RedrawOverlayElements();
    }

    // ==================== View Persistence ====================

    /// <summary>
    /// Called whenever an <see cref="IdDeviceColumn"/> raises
    /// <see cref="INotifyPropertyChanged.PropertyChanged"/>.
    /// Rebuilds <see cref="VisibleColumns"/> when <c>IsVisible</c> changes,
    /// then saves the current layout.
    /// </summary>
    private void OnColumnVisibilityChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes on a column, such as edits to `Header`, are ignored. Only
        // visibility affects `VisibleColumns` and the saved layout.
        if (e.PropertyName != nameof(IdDeviceColumn.IsVisible)) return;
        // The rebuild runs before the save, but the save reads `AvailableColumns` directly, so the
        // two steps do not depend on each other's result.
        RebuildVisibleColumns();
        SaveViewSettings();
    }

    /// <summary>
    /// Reorders <see cref="AvailableColumns"/> to match the visual order of
    /// <paramref name="orderedVisibleBindings"/>, persists, then schedules a
    /// rebuild of <see cref="VisibleColumns"/>.
    /// </summary>
    public void ApplyColumnOrder(System.Collections.Generic.List<string> orderedVisibleBindings)
    {
        // Callers pass only visible bindings. Hidden columns are therefore appended after them in
        // their existing relative order. For example, with `[A,B,C,D]`, `C` hidden and `[B,D,A]`
        // passed, the result is `[B,D,A,C]`.
        ReorderAvailableColumns(orderedVisibleBindings);

        // The save stores the full order of `AvailableColumns`, hidden columns included, so the
        // hidden columns keep their positions when they are shown again.
        SaveViewSettings();

        // Set a deferred rebuild to VisibleColumns so it goes through the UI thread and runs after the physical column moves in the view, ensuring no intermediate state.
        Application.Current.Dispatcher.BeginInvoke(new Action(RebuildVisibleColumns));
    }

    /// <summary>
    /// Reorders <see cref="AvailableColumns"/> so that columns whose bindings
    /// appear in <paramref name="orderedBindings"/> are placed first in that
    /// order, followed by any columns that were not listed.
    /// </summary>
    private void ReorderAvailableColumns(List<string> orderedBindings)
    {
        // An empty list, as in older or blank settings, leaves the current order untouched.
        if (orderedBindings.Count == 0) return;

        // Bindings with no matching column yield null and are dropped, so a saved order that names
        // removed columns still restores the rest.
        var result = orderedBindings
            .Select(binding => AvailableColumns.FirstOrDefault(c => c.Binding == binding))
            .Where(column => column != null)
            .ToList();
        // Columns not named in the list keep their current relative order after the named ones.
        result.AddRange(AvailableColumns.Where(c => !orderedBindings.Contains(c.Binding)));

        // The same column instances are re-added, so `PropertyChanged` handlers already attached
        // to them stay in place across a reorder.
        AvailableColumns.Clear();
        foreach (var col in result)
            AvailableColumns.Add(col);
    }

    /// <summary>Persists the current <see cref="AvailableColumns"/> state and overlay toggles.</summary>
    private void SaveViewSettings()
    {
        // Visibility and order are both stored by `Binding`, which is the key that
        // `InitialiseColumns` and `ReorderAvailableColumns` match against.
        _viewSettingsService.Save(new IdViewSettings
        {
            HiddenColumns = AvailableColumns.Where(c => !c.IsVisible).Select(c => c.Binding).ToList(),
            ColumnOrder = AvailableColumns.Select(c => c.Binding).ToList(),
            ShowSharpnessRois = ShowSharpnessRois,
            ShowHazeRois = ShowHazeRois,
            ShowTransmissionRois = ShowTransmissionRois,
            ShowMeasurementArea = ShowMeasurementArea,
            ShowAlignmentLine = ShowAlignmentLine,
            PageSize = TablePageSize,
        });
    }

    /// <summary>Recreates <see cref="VisibleColumns"/> from the current <see cref="AvailableColumns"/> state.</summary>
    private void RebuildVisibleColumns()
    {
        // A new collection is assigned rather than the existing one being edited, so
        // `VisibleColumns` is replaced in one step with the filtered columns in `AvailableColumns`
        // order.
        VisibleColumns = new ObservableCollection<IdDeviceColumn>(
            AvailableColumns.Where(c => c.IsVisible));
    }

    /// <summary>
    /// Returns the overlay geometry for whichever source is currently active:
    /// the live device when live view is on, or the selected result row otherwise.
    /// Returns <see langword="null"/> when neither is available.
    /// </summary>
    private OverlayGeometry? GetActiveOverlayGeometry()
    {
        // The SDK device may be null, for example when no device is available. Both branches below
        // handle that case.
        var device = _idDevice.SdkDevice;
        // In live view only the device supplies geometry, and the selected row is not consulted.
        if (IsLiveViewOn)
            return device == null ? null : new OverlayGeometry(
                device.RoiLocations,
                device.TransmissionRoiLocations,
                device.MeasurementAreaSizeData,
                device.RoiWidth,
                device.RoiHeight,
                device.TransmissionRoiSize,
                device.PixelsPerMm);

        // Outside live view, overlays follow the selected result row, and nothing is drawn when no
        // row is selected.
        var row = SelectedTableRow;
        if (row == null) return null;
        // A null `RoiLocations` on the row stays null, which later makes the sharpness ROI and
        // haze steps draw nothing from it.
        var roiLocations = row.RoiLocations?.Select(Jalsavo.Sdk.Devices.Id.Models.RoiLocation.FromRow).ToArray();
        // The ROI width always comes from the device, or the literal 532 without one. The ROI
        // height, transmission size and pixels per mm prefer the row's value, then the device's,
        // then 0. For example, a row without `RoiHeight` and no device gives height 0.
        return new OverlayGeometry(
            roiLocations,
            row.TransmissionRoiLocations,
            row.MeasurementAreaSizeData,
            device?.RoiWidth ?? 532,
            row.RoiHeight ?? device?.RoiHeight ?? 0,
            row.TransmissionRoiSize ?? device?.TransmissionRoiSize ?? 0,
            row.PixelsPerMm ?? device?.PixelsPerMm ?? 0);
    }

    /// <summary>
    /// Draws or updates the sharpness, transmission and haze ROI rectangles,
    /// the measurement-area rectangle and the alignment line on top of the
    /// captured image.
    /// </summary>
    private void DrawRoiOverlays(BitmapSource bitmap)
    {
        // Scale factors convert image pixels to canvas pixels.
        // canvasWidthPixels / imageWidthPixels
        var scaleX = DrawingCanvasWidth / bitmap.PixelWidth;
        // These are computed before the validity check below. For example, an 800-pixel canvas
        // over a 1600-pixel image gives `scaleX` = 0.5.
        var scaleY = DrawingCanvasHeight / bitmap.PixelHeight;
        // A zoom of zero or below is treated as 1, so the zoom passed to the drawing calls stays
        // positive.
        var zoom = DrawingCanvasZoom <= 0 ? 1 : DrawingCanvasZoom;

        // Null geometry means there is no live device in live view, or no selected row outside it.
        var geometry = GetActiveOverlayGeometry();
        // With no canvas size or no geometry, all ROI overlays are removed instead of being left
        // over from an earlier frame.
        if (DrawingCanvasWidth <= 0 || DrawingCanvasHeight <= 0 || geometry is null)
        {
            RemoveRoiOverlays();
            return;
        }

        // Track which dynamic overlay keys are active this frame
        var activeNames = new HashSet<string>(StringComparer.Ordinal);

        // ---- Sharpness ROI rectangles --------------------------------
        var rois = ShowSharpnessRois ? geometry.RoiLocations : null;
        // `rois` is null when the toggle is off or the geometry has no ROI locations.
        if (rois != null)
        {
            for (var roiIndex = 0; roiIndex < rois.Length; roiIndex++)
            {
                // An ROI that `TryGetRoiRect` cannot resolve is skipped and its key is not marked
                // active.
                if (!TryGetRoiRect(rois[roiIndex], geometry,
                    out var x, out var y, out var w, out var h))
                    continue;

                // Keys are built from the ROI index, so the same ROI maps to the same element name
                // on every redraw.
                var key = $"{_roiRectPrefix}{roiIndex}";
                activeNames.Add(key);
                OverlayFactory.DrawOrUpdateRectangle(
                    key, Elements,
                    x * scaleX, y * scaleY, w * scaleX, h * scaleY,
                    _roiStroke, Brushes.Transparent, zoom, 2);
            }
        }

        // ---- Transmission ROI rectangles (all but the last) ----------
        var transmissionRois = ShowTransmissionRois ? geometry.TransmissionRoiLocations : null;
        if (transmissionRois != null)
        {
            // The last transmission entry is excluded by the `Length - 1` bound. An empty array
            // gives a bound of -1, so the loop does not run.
            for (var roiIndex = 0; roiIndex < (transmissionRois.Length - 1); roiIndex++)
            {
                if (!TryGetTransmissionRoiRect(transmissionRois[roiIndex], geometry,
                    out var x, out var y, out var w, out var h))
                    continue;

                var key = $"{_transmissionRoiRectPrefix}{roiIndex}";
                activeNames.Add(key);
                OverlayFactory.DrawOrUpdateRectangle(
                    key, Elements,
                    x * scaleX, y * scaleY, w * scaleX, h * scaleY,
                    _transmissionRoiStroke, Brushes.Transparent, zoom, 2);
            }
        }

        // ---- Measurement area rectangle ------------------------------
        if (ShowMeasurementArea && TryGetMeasurementAreaRect(geometry, out var maX, out var maY, out var maW, out var maH))
        {
            // The measurement area and the alignment line each read the rectangle separately, so
            // either one can be shown without the other.
            activeNames.Add(_measurementAreaRectName);
            OverlayFactory.DrawOrUpdateRectangle(
                _measurementAreaRectName, Elements,
                maX * scaleX, maY * scaleY, maW * scaleX, maH * scaleY,
                _measurementAreaStroke, Brushes.Transparent, zoom, 2);
        }

        // ---- Alignment line (horizontal, at Y centre of measurement area) ----
        if (ShowAlignmentLine && TryGetMeasurementAreaRect(geometry, out var alX, out var alY, out var alW, out var alH))
        {
            activeNames.Add(_alignmentLineName);
            // The line sits at the vertical centre of the area. For example, `alY` = 100, `alH` =
            // 50 and `scaleY` = 0.5 give a canvas Y of 62.5.
            var lineY = (alY + alH / 2) * scaleY;
            OverlayFactory.DrawOrUpdateLine(
                _alignmentLineName, Elements,
                alX * scaleX, lineY,
                (alX + alW) * scaleX, lineY,
                _alignmentLineStroke, zoom, 2);
        }

        // ---- Haze ROIs: upper and lower rectangles --------------------
        var hazeOverlays = ShowHazeRois
            ? Jalsavo.Sdk.Devices.Id.Business.MetricCalculations.GetHazeRoiOverlayBounds(
                geometry.RoiLocations, geometry.RoiWidth, geometry.RoiHeight, geometry.PixelsPerMm)
            : [];

        // `hazeOverlays` is the empty collection when haze ROIs are toggled off, so the loop is
        // skipped.
        for (var i = 0; i < hazeOverlays.Count; i++)
        {
            var (upper, lower) = hazeOverlays[i];

            // Each haze entry produces two elements, suffixed `_Upper` and `_Lower`, and both keys
            // are marked active so the pruning step below keeps them.
            var upperKey = $"{_hazeRoiRectPrefix}{i}_Upper";
            activeNames.Add(upperKey);
            OverlayFactory.DrawOrUpdateRectangle(
                upperKey, Elements,
                upper.X * scaleX, upper.Y * scaleY, upper.Width * scaleX, upper.Height * scaleY,
                _hazeRoiStroke, Brushes.Transparent, zoom, 2);

            // The lower rectangle uses the same stroke and thickness as the upper one and differs
            // only in its key and bounds.
            var lowerKey = $"{_hazeRoiRectPrefix}{i}_Lower";
            activeNames.Add(lowerKey);
            // The pruning that follows removes only shapes whose names start with the haze prefix
            // and were not marked active in this pass.
            OverlayFactory.DrawOrUpdateRectangle(
                lowerKey, Elements,
                lower.X * scaleX, lower.Y * scaleY, lower.Width * scaleX, lower.Height * scaleY,
                _hazeRoiStroke, Brushes.Transparent, zoom, 2);
        }

        // Remove stale haze ROI rect overlays that are not active in this frame.
        foreach (var stale in Elements
                     .OfType<System.Windows.Shapes.Shape>()
                     .Where(s => s.Name is not null &&
                                 s.Name.StartsWith(_hazeRoiRectPrefix) &&
                                 !activeNames.Contains(s.Name))
                     .ToList())
            Elements.Remove(stale);
    }

    /// <summary>
    /// Reads the measurement area rectangle (x, y, width, height) from
    /// <paramref name="geometry"/>. Returns <see langword="false"/> when the
    /// data is missing or the area is empty.
    /// </summary>
    private static bool TryGetMeasurementAreaRect(
        IdStandardMeasurementModuleViewModel.OverlayGeometry geometry, out double x, out double y, out double width, out double height)
    {
        // All out values are zeroed first, so callers see zeros whenever the method returns false.
        x = y = width = height = 0;
        var data = geometry.MeasurementAreaSizeData;
        // At least four values are required, and any values after the fourth are ignored.
        if (data == null || data.Length < 4)
            return false;

        // The array is read in the order x, y, width, height, in image pixels.
        x = data[0];
        y = data[1];
        width = data[2];
        height = data[3];

        // A zero or negative width or height returns false, but the values read from the array are
        // still left in `x`, `y`, `width` and `height`.
        return width > 0 && height > 0;
    }
}
