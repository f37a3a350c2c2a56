/*
 * Draws a height map as a shaded 3D surface in a SharpGL viewport, and lets the user rotate, pan,
 * zoom, place profile pins and drag out regions of interest on it. Dependency properties bring the
 * data in: a new PlotData rescales and rebuilds the mesh, ImageData rebuilds the image overlay
 * colours, and Profile and CurrentRoi move the pins and boxes drawn over the mesh. Every change
 * goes through CallTheDraw, which first publishes the view to a store shared under ViewStateKey
 * and then renders on demand, because the render trigger is manual. RenderSnapshot reuses the same
 * draw handler at export size and reads the frame back into a bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Business.Services.Plot3D;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.UI.Resources.Shared.Visuals_3D.Objects;
using CommunityToolkit.Mvvm.ComponentModel;
using GlmNet;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using SharpGL;
using SharpGL.SceneGraph;
using SharpGL.Shaders;
using SharpGL.VertexBuffers;
using SharpGL.WPF;
using ManifestResourceLoader = AppearanceElementsApp.UI.Resources.Shared.ManifestResourceLoader;

namespace AppearanceElementsApp.UI.User_Controls
{
    /// <summary>
    /// Interaction logic for OpenGLSurfacePlotControl.xaml
    /// </summary>
    [INotifyPropertyChanged]
    public partial class OpenGl3DPlotControl
    {
        /// <summary>
        /// WPF runs OnPlotDataChanged only when a different value is assigned. Setting the same
        /// instance again therefore does not rebuild the mesh, which is why RenderSnapshot calls
        /// the handler directly in that case.
        /// </summary>
        public static readonly DependencyProperty PlotDataProperty =
            DependencyProperty.Register(
                nameof(PlotData),
                typeof(_3DPlotData),
                typeof(OpenGl3DPlotControl),
                new FrameworkPropertyMetadata(null, OnPlotDataChanged));

        public _3DPlotData PlotData
        {
            get => (_3DPlotData)GetValue(PlotDataProperty);
            set => SetValue(PlotDataProperty, value);
        }

        private static void OnPlotDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OpenGl3DPlotControl)d).OnPlotDataChanged();
        }

        /// <summary>
        /// Rebuilds everything that depends on the plot data. It resets the cached matrices, gives
        /// both X and Y the same modifier (15 divided by the longer physical extent), regenerates
        /// the vertex buffers on the current GL context, refreshes the overlay colours when that
        /// shader is chosen, and resamples a free profile from pins that are already placed. The
        /// matrices are recalculated on the next draw.
        /// </summary>
        private void OnPlotDataChanged()
        {
            // Reset the matrix transformations
            _projectionMatrix = mat4.identity();
            _viewMatrix = mat4.identity();
            _meshModelMatrix = mat4.identity();
            _testCubeModelMatrix = mat4.identity();
            _meshNormalMatrix = mat4.identity();

            // Redraw the control
            CallTheDraw();

            if (PlotData is not null)
            {
                // Set the mesh scaling factor modifier
                var meshSizeX = PlotData.Columns * PlotData.PixelSizeX;
                var meshSizeY = PlotData.Rows * PlotData.PixelSizeY;
                var maxMeshSize = Math.Max(meshSizeX, meshSizeY);

                SurfaceMap.XModifier = (float)(15.0 / maxMeshSize);
                SurfaceMap.YModifier = (float)(15.0 / maxMeshSize);

                // GenerateGeometry issues OpenGL calls, and these act on whichever context is
                // current, so the viewport's context is made current first when it exists. The
                // attribute indices passed here must match the locations bound in the
                // Create*Shader methods.
                MakeContextCurrent();

                SurfaceMap.GenerateGeometry(_openGlViewPort, PlotData, _positionAttribute, _colourAttribute, _normalAttribute);

                // The overlay colours are per-vertex data sized to Columns × Rows, so they have to
                // be rebuilt for a new grid. This happens only when a live render context exists.
                if (IsImageOverlaySelected && _openGlViewPort.IsInitialized &&
                    _openGlViewPort.OpenGL?.RenderContextProvider is not null)
                {
                    ReplaceImageOverlayShader();
                }

                // When both pins are placed, the profile is resampled from the new heights along
                // the same line. Assigning Profile runs OnProfileChanged, which for a free
                // orientation puts the pins back at the same start and end points.
                if (_pointAPresent && _pointBPresent)
                {
                    Profile = new _2DPlotData()
                    {
                        PlotData = GetProfile(PlotData, _pinA, _pinB),
                        IsFreeOrientation = true,
                        StartPoint = new Point(_pinA.x, _pinA.y),
                        EndPoint = new Point(_pinB.x, _pinB.y)
                    };
                }
            }

            // This second draw shows the regenerated mesh; the earlier call ran before the
            // geometry was rebuilt.
            CallTheDraw();
        }

        /// <summary>
        /// ImageData changes affect only the image overlay colours. Its handler needs a live
        /// context because it creates a shader program and uploads a buffer.
        /// </summary>
        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register(
                nameof(ImageData),
                typeof(BitmapSource),
                typeof(OpenGl3DPlotControl),
                new FrameworkPropertyMetadata(null, OnSurfaceDataChanged));

        public BitmapSource ImageData
        {
            get => (BitmapSource)GetValue(ImageDataProperty);
            set => SetValue(ImageDataProperty, value);
        }

        private static void OnSurfaceDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OpenGl3DPlotControl)d).OnSurfaceDataChanged();
        }

        /// <summary>
        /// Without an initialised context the change is ignored here. OpenGLCtrl_OpenGLInitialized
        /// later builds the overlay shader from the current ImageData, so the image still arrives
        /// once the context exists.
        /// </summary>
        private void OnSurfaceDataChanged()
        {
            if (!_openGlViewPort.IsInitialized || _openGlViewPort.OpenGL.RenderContextProvider is null)
            {
                return;
            }

            ReplaceImageOverlayShader();

            // If no shader is active yet, the freshly built overlay program becomes the current
            // one so the image is visible.
            if (_currentShader is null && _imageOverlayShader is not null)
            {
                Change_Shader(_imageOverlayShader);
            }

            CallTheDraw();
        }

        /// <summary>
        /// Profile describes a line through the data; the handler turns it into world-space pins
        /// for the fence drawn over the mesh.
        /// </summary>
        public static readonly DependencyProperty ProfileProperty =
            DependencyProperty.Register(
                nameof(Profile),
                typeof(_2DPlotData),
                typeof(OpenGl3DPlotControl),
                new FrameworkPropertyMetadata(null, OnProfileChanged));

        public _2DPlotData Profile
        {
            get => (_2DPlotData)GetValue(ProfileProperty);
            set => SetValue(ProfileProperty, value);
        }

        private static void OnProfileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OpenGl3DPlotControl)d).OnProfileChanged();
        }

        /// <summary>
        /// A profile needs at least two samples and loaded plot data. Horizontal and vertical
        /// profiles span the whole mesh through Profile.Center, and free ones use their stored
        /// start and end points unchanged. Any other case zeroes both pins, which the draw handler
        /// treats as no profile.
        /// </summary>
        private void OnProfileChanged()
        {
            if (Profile is { PlotData: { Count: >= 2 } } && Profile.IsFreeOrientation == false && PlotData is not null)
            {
                if (Profile.IsHorizontal)
                {
                    // The y coordinate is flipped: Center.Y is scaled by YModifier and subtracted
                    // from the mesh height. For example, Height 15, Center.Y 100 and YModifier
                    // 0.05 give y = 15 − 5 = 10.
                    _pinA = new vec3(0, (float)SurfaceMap.Height - (float)Profile.Center.Y * SurfaceMap.YModifier, 0);
                    _pinB = new vec3((float)SurfaceMap.Width, (float)SurfaceMap.Height - (float)Profile.Center.Y * SurfaceMap.YModifier, 0);
                }
                else
                {
                    // Vertical profiles run from y = 0 to the mesh height at x = Center.X ×
                    // XModifier, with no flip on the x axis.
                    _pinA = new vec3((float)Profile.Center.X * SurfaceMap.XModifier, 0, 0);
                    _pinB = new vec3((float)Profile.Center.X * SurfaceMap.XModifier, (float)SurfaceMap.Height, 0);
                }
            }
            else if (Profile != null && Profile.PlotData is { Count: >= 2 } && Profile.IsFreeOrientation && PlotData is not null)
            {
                // Free-orientation points are already world coordinates, because the profile tool
                // writes them from _pinA and _pinB.
                _pinA = new vec3((float)Profile.StartPoint.X, (float)Profile.StartPoint.Y, 0);
                _pinB = new vec3((float)Profile.EndPoint.X, (float)Profile.EndPoint.Y, 0);
            }
            else
            {
                _pinA = new vec3(0);
                _pinB = new vec3(0);
            }

            CallTheDraw();
        }

        /// <summary>
        /// AffectsArrange makes WPF arrange the control again when the Roi object itself is
        /// replaced. Changes inside the same Roi arrive through its PropertyChanged event instead,
        /// wired up in OnROIChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentRoiProperty =
            DependencyProperty.Register(
                nameof(CurrentRoi),
                typeof(Roi),
                typeof(OpenGl3DPlotControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsArrange,
                    OnROIChanged));

        public Roi CurrentRoi
        {
            get => (Roi)GetValue(CurrentRoiProperty);
            set => SetValue(CurrentRoiProperty, value);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old Roi to the new one, so a replaced
        /// ROI is no longer listened to. It then clamps and redraws once for the new value; for
        /// null the clamp does nothing.
        /// </summary>
        private static void OnROIChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OpenGl3DPlotControl openGl3DPlotControl)
            {
                if (e.OldValue is Roi oldRoi)
                {
                    oldRoi.PropertyChanged -= openGl3DPlotControl.OnROIDataChanged;
                }

                if (e.NewValue is Roi newRoi)
                {
                    newRoi.PropertyChanged += openGl3DPlotControl.OnROIDataChanged;
                }

                openGl3DPlotControl.OnROIDataChanged();
            }
        }

        /// <summary>
        /// This overload is used directly by OnROIChanged; the one below has the event-handler
        /// signature that Roi.PropertyChanged needs.
        /// </summary>
        private void OnROIDataChanged()
        {
            CheckRoiIsInBounds();
            CallTheDraw();
        }

        /// <summary>
        /// Runs on every property change of the bound Roi. The clamp writes back into the same Roi,
        /// so if those writes raise PropertyChanged this handler re-enters. The nested pass applies
        /// the same clamps, so the ROI ends up inside the data either way.
        /// </summary>
        private void OnROIDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            CheckRoiIsInBounds();
            CallTheDraw();
        }

        /// <summary>
        /// Clamps the ROI into the data grid, size first and then position, so the position can be
        /// pulled back by the final size. Example with 100 columns: X = 90 and Width = 30 keeps the
        /// width, because 30 ≤ 100. But 90 + 30 exceeds 100, so X becomes 70. Without PlotData only
        /// the checks for negative values run.
        /// </summary>
        private void CheckRoiIsInBounds()
        {
            if (CurrentRoi is null)
            {
                return;
            }

            // Make sure the width and height are not less than one
            if (CurrentRoi.Width < 0)
            {
                // A negative width is replaced by 1; a width of zero is left as it is.
                CurrentRoi.Width = 1;
            }

            if (PlotData is not null && CurrentRoi.Width > PlotData.Columns)
            {
                CurrentRoi.Width = PlotData.Columns;
            }

            // Make sure x position does not go off the edge of the mesh
            if (CurrentRoi.X < 0)
            {
                CurrentRoi.X = 0;
            }

            if (PlotData is not null && CurrentRoi.X + CurrentRoi.Width > PlotData.Columns)
            {
                // Width is at most Columns at this point, so the new X cannot be negative.
                CurrentRoi.X = (PlotData.Columns - CurrentRoi.Width);
            }

            // Make sure the width and height are not less than one
            if (CurrentRoi.Height < 0)
            {
                CurrentRoi.Height = 1;
            }

            if (PlotData is not null && CurrentRoi.Height > PlotData.Rows)
            {
                CurrentRoi.Height = PlotData.Rows;
            }

            // Make sure y position does not go off the edge of the mesh
            if (CurrentRoi.Y < 0)
            {
                CurrentRoi.Y = 0;
            }

            if (PlotData is not null && CurrentRoi.Y + CurrentRoi.Height > PlotData.Rows)
            {
                // The same clamp applies to rows. For example, 50 rows with Y = 45 and Height = 10
                // moves Y to 40.
                CurrentRoi.Y = (PlotData.Rows - CurrentRoi.Height);
            }
        }

        /// <summary>
        /// A plain flag for the XAML to bind the left panel to; no callback is registered for it.
        /// </summary>
        public static readonly DependencyProperty IsLeftPanelVisibleProperty =
            DependencyProperty.Register(
                nameof(IsLeftPanelVisible),
                typeof(bool),
                typeof(OpenGl3DPlotControl),
                new PropertyMetadata(false));

        public bool IsLeftPanelVisible
        {
            get => (bool)GetValue(IsLeftPanelVisibleProperty);
            set => SetValue(IsLeftPanelVisibleProperty, value);
        }

        public static readonly DependencyProperty IsRightPanelVisibleProperty =
            DependencyProperty.Register(
                nameof(IsRightPanelVisible),
                typeof(bool),
                typeof(OpenGl3DPlotControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Set by the show and hide buttons at the end of the class; no callback is registered for
        /// it.
        /// </summary>
        public bool IsRightPanelVisible
        {
            get => (bool)GetValue(IsRightPanelVisibleProperty);
            set => SetValue(IsRightPanelVisibleProperty, value);
        }

        #region Scale locking
        /// <summary>
        /// When true, the plot's vertical scale (and its value thresholds) is held fixed so it
        /// does not change when other data is loaded.
        /// </summary>
        public static readonly DependencyProperty ScaleLockProperty =
            DependencyProperty.Register(
                nameof(ScaleLock),
                typeof(bool),
                typeof(OpenGl3DPlotControl),
                new PropertyMetadata(false, OnScaleLockChanged));

        public bool ScaleLock
        {
            get => (bool)GetValue(ScaleLockProperty);
            set => SetValue(ScaleLockProperty, value);
        }

        private static void OnScaleLockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OpenGl3DPlotControl)d).OnScaleLockChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Turning the lock on freezes the thresholds currently on the surface map. From then on
        /// SurfaceMap_ZThresholdRangeChanged puts them back whenever the map recalculates its
        /// range, and the threshold setters drop writes. Either way the view is republished so
        /// sibling views receive the lock state.
        /// </summary>
        private void OnScaleLockChanged(bool value)
        {
            if (value)
            {
                _lockedLowerThreshold = SurfaceMap.ZLowerThreshold;
                _lockedUpperThreshold = SurfaceMap.ZUpperThreshold;
            }

            PublishViewState();
        }
        #endregion

        #region View state

        public static readonly DependencyProperty ShowSaveButtonProperty =
            DependencyProperty.Register(
                nameof(ShowSaveButton),
                typeof(bool),
                typeof(OpenGl3DPlotControl),
                new PropertyMetadata(false));

        public bool ShowSaveButton
        {
            get => (bool)GetValue(ShowSaveButtonProperty);
            set => SetValue(ShowSaveButtonProperty, value);
        }

        /// <summary>
        /// Default camera distance. Its −4000 matches the initial _zPosition, and Reset_View and
        /// snapshots without a captured view start from it.
        /// </summary>
        public static readonly DependencyProperty ZoomDefaultProperty =
            DependencyProperty.Register(
                nameof(ZoomDefault),
                typeof(float),
                typeof(OpenGl3DPlotControl),
                new FrameworkPropertyMetadata(-4000f, OnZoomDefaultChanged));

        public float ZoomDefault
        {
            get => (float)GetValue(ZoomDefaultProperty);
            set => SetValue(ZoomDefaultProperty, value);
        }

        private static void OnZoomDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OpenGl3DPlotControl)d).OnZoomDefaultChanged();
        }

        /// <summary>
        /// Changing the default moves the camera at once, not only on the next reset. The backing
        /// field is written directly, so no ZPosition change notification is raised.
        /// </summary>
        private void OnZoomDefaultChanged()
        {
            _zPosition = ZoomDefault;
            CallTheDraw();
        }

        /// <summary>
        /// The key under which this control's view (zoom, rotation, position, shading and
        /// colour scheme) is shared through the view state store; a null key shares nothing.
        /// </summary>
        public static readonly DependencyProperty ViewStateKeyProperty =
            DependencyProperty.Register(
                nameof(ViewStateKey),
                typeof(string),
                typeof(OpenGl3DPlotControl),
                new PropertyMetadata(null, OnViewStateKeyChanged));

        public string ViewStateKey
        {
            get => (string)GetValue(ViewStateKeyProperty);
            set => SetValue(ViewStateKeyProperty, value);
        }

        /// <summary>
        /// Applies any view already stored under the new key, so a view that joins a key adopts the
        /// camera its siblings published. A null key or a missing store entry changes nothing, and
        /// clearing the key does not reset the view.
        /// </summary>
        private static void OnViewStateKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (OpenGl3DPlotControl)d;

            if (e.NewValue is string key &&
                Plot3DViewStateStore.Get(key) is Plot3DViewState state)
            {
                control.ApplyViewState(state);
            }
        }

        /// <summary>
        /// The image used for the overlay: the snapshot's own image while a snapshot is
        /// rendered, otherwise ImageData.
        /// </summary>
        private BitmapSource? OverlayImage => _snapshotSize.HasValue ? _snapshotImage : ImageData;

        /// <summary>
        /// Reads the shader choice from the combo box rather than from _currentShader, so it holds
        /// even before the overlay program exists.
        /// </summary>
        private bool IsImageOverlaySelected => SelectedTag(PartShaderSelector) == "ImageOverlay";

        /// <summary>
        /// Returns null when nothing is selected or the selected item is not a ComboBoxItem with a
        /// string tag; callers fall back to defaults on null.
        /// </summary>
        private static string? SelectedTag(ComboBox comboBox) =>
            (comboBox.SelectedItem as ComboBoxItem)?.Tag as string;

        /// <summary>
        /// Selects the combo box item whose tag matches.
        /// </summary>
        private static void SelectByTag(ComboBox comboBox, string tag)
        {
            // Compares tags as strings and stops at the first match; a tag that matches no item
            // leaves the selection unchanged. Changing SelectedItem fires the combo box's
            // SelectionChanged handler, and that handler is what actually switches the shader or
            // colour scheme.
            foreach (var item in comboBox.Items)
            {
                if (item is ComboBoxItem comboBoxItem && comboBoxItem.Tag as string == tag)
                {
                    comboBox.SelectedItem = comboBoxItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Applies a view captured from a sibling 3D view of the same data.
        /// </summary>
        public void ApplyViewState(Plot3DViewState state)
        {
            // The flag stops PublishViewState from writing back while each property below changes.
            // Without it, every step that leads to CallTheDraw would overwrite the shared state
            // with a half-applied one.
            _applyingViewState = true;

            try
            {
                XPosition = state.XPosition;
                YPosition = state.YPosition;
                ZPosition = state.ZPosition;
                XRotation = state.XRotation;
                YRotation = state.YRotation;
                ZRotation = state.ZRotation;
                // Setting the slider runs OnZSliderPositionChanged, which derives a Z modifier.
                // The explicit ZModifier below then overrides it, so the order of these two steps
                // matters.
                ZSliderPosition = state.ZSliderPosition;

                if (state.ZModifier is { } zModifier)
                {
                    SurfaceMap.ZModifier = zModifier;
                }

                // OffsetToggle is a plain auto-property, so the change notification is raised by
                // hand for anything bound to it.
                if (OffsetToggle != state.OffsetToggle)
                {
                    OffsetToggle = state.OffsetToggle;
                    OnPropertyChanged(nameof(OffsetToggle));
                }

                SelectByTag(PartColourSchemeSelector, state.ColourScheme);
                SelectByTag(PartShaderSelector, state.Shader);

                // ScaleLock is set before the thresholds. If it flips to true, OnScaleLockChanged
                // captures the map's current thresholds, and the lines after it overwrite them
                // with the stored ones. The map's thresholds are written directly because the
                // UpperThreshold and LowerThreshold setters ignore writes while locked.
                if (state.ScaleLock)
                {
                    ScaleLock = true;
                    _lockedLowerThreshold = state.LowerThreshold;
                    _lockedUpperThreshold = state.UpperThreshold;
                    SurfaceMap.ZLowerThreshold = state.LowerThreshold;
                    SurfaceMap.ZUpperThreshold = state.UpperThreshold;
                }
                else
                {
                    ScaleLock = false;
                }

                // A zero or negative aspect, stored when no size was known, is ignored and the
                // previous value is kept.
                if (state.ViewportAspect > 0)
                {
                    _lastViewportAspect = state.ViewportAspect;
                }
            }
            finally
            {
                _applyingViewState = false;
            }

            // One draw, and one publish, happen after every field is in place.
            CallTheDraw();
        }

        /// <summary>
        /// Builds the snapshot of everything ApplyViewState restores. The aspect is refreshed only
        /// when the viewport has a size; otherwise the last known value (initially 4:3) is kept.
        /// Missing combo selections fall back to the Simple shader and the Rainbow scheme.
        /// Thresholds are stored only while locked and are zero otherwise, since ApplyViewState
        /// reads them only when ScaleLock is set.
        /// </summary>
        private Plot3DViewState CaptureViewState()
        {
            var width = _openGlViewPort.ActualWidth;
            var height = _openGlViewPort.ActualHeight;

            if (width > 0 && height > 0)
            {
                _lastViewportAspect = width / height;
            }

            return new Plot3DViewState
            {
                XPosition = XPosition,
                YPosition = YPosition,
                ZPosition = ZPosition,
                XRotation = XRotation,
                YRotation = YRotation,
                ZRotation = ZRotation,
                ZSliderPosition = ZSliderPosition,
                ZModifier = SurfaceMap.ZModifier,
                Shader = SelectedTag(PartShaderSelector) ?? "Simple",
                ColourScheme = SelectedTag(PartColourSchemeSelector) ?? "Rainbow",
                OffsetToggle = OffsetToggle,
                ScaleLock = ScaleLock,
                LowerThreshold = ScaleLock ? _lockedLowerThreshold : 0f,
                UpperThreshold = ScaleLock ? _lockedUpperThreshold : 0f,
                ViewportAspect = _lastViewportAspect
            };
        }

        /// <summary>
        /// Writes the current view to the shared store under ViewStateKey. It is skipped while a
        /// sibling's state is being applied, so views don't echo each other, and during snapshots,
        /// whose temporary view must not reach the interactive views. CallTheDraw calls it, so
        /// every redraw republishes.
        /// </summary>
        private void PublishViewState()
        {
            if (_applyingViewState || _snapshotSize.HasValue)
            {
                return;
            }

            if (ViewStateKey is string key)
            {
                Plot3DViewStateStore.Set(key, CaptureViewState());
            }
        }

        /// <summary>
        /// Renders the plot into a bitmap at the given size, without showing it - used to
        /// export a 3D view as an image. Requires the control's render context to be
        /// initialised (the control must be loaded in a window).
        /// </summary>
        public BitmapSource? RenderSnapshot(_3DPlotData plotData, BitmapSource? imageData,
            Plot3DViewState? viewState, int width, int height, bool printStyle = true)
        {
            // Returns null instead of rendering when there is no context or the data is unusable:
            // a non-positive size, an empty grid, or height data whose length is not Columns ×
            // Rows.
            if (!_openGlViewPort.IsInitialized || _openGlViewPort.OpenGL?.RenderContextProvider is null)
            {
                return null;
            }

            if (width <= 0 || height <= 0 || plotData.Columns <= 0 || plotData.Rows <= 0 ||
                plotData.HeightData == null || plotData.HeightData.Length != plotData.Columns * plotData.Rows)
            {
                return null;
            }

            // Enters snapshot mode. GetViewportSize now reports the export size and OverlayImage
            // uses the given image. _suppressDraw makes every CallTheDraw triggered by the setup
            // below return before rendering, so only one frame is drawn.
            _snapshotSize = (width, height);
            _snapshotImage = imageData;
            _snapshotPixels = null;
            _snapshotPrintStyle = printStyle;
            _suppressDraw = true;

            try
            {
                MakeContextCurrent();

                // Interactive markers are cleared so the export shows only the mesh and axes. The
                // draw handler also skips the ROI and profile overlays while a snapshot is active.
                _openGlViewPort.DrawFPS = false;
                _pinA = new vec3(0, 0, 0);
                _pinB = new vec3(0, 0, 0);
                _mouseLoc = new vec3(0, 0, 0);
                _selectLocA = new vec3(0, 0, 0);
                _selectLocB = new vec3(0, 0, 0);
                _pointAPresent = false;
                _pointBPresent = false;

                // Default framing when no view was captured.
                var state = viewState ?? new Plot3DViewState { ZPosition = ZoomDefault, ZModifier = 0.5f };
                // ApplyViewState selects the shader and colour scheme through the combo boxes, so
                // the export uses the captured shading.
                ApplyViewState(state);

                // A dependency property ignores an assignment of the same instance, so the rebuild
                // is invoked directly in that case. Otherwise the assignment runs
                // OnPlotDataChanged through the property callback.
                if (ReferenceEquals(PlotData, plotData))
                {
                    OnPlotDataChanged();
                }
                else
                {
                    PlotData = plotData;
                }

                // Drawing is re-enabled for this render only. The draw handler sees the snapshot
                // size, renders at that size and fills _snapshotPixels, and the return statement
                // relies on that.
                _suppressDraw = false;
                _openGlViewPort.DoRender();

                return _snapshotPixels is null ? null : FrameToBitmap(_snapshotPixels, width, height);
            }
            finally
            {
                // Snapshot state is cleared even when rendering throws, so later interactive draws
                // use the real viewport size and ImageData again.
                _suppressDraw = false;
                _snapshotSize = null;
                _snapshotImage = null;
                _snapshotPixels = null;
                _snapshotPrintStyle = true;
            }
        }

        /// <summary>
        /// Needed before any GL call made outside the draw event (geometry, shader creation,
        /// picking), because OpenGL commands go to the current context. Does nothing when the
        /// context is not ready.
        /// </summary>
        private void MakeContextCurrent()
        {
            if (_openGlViewPort.IsInitialized && _openGlViewPort.OpenGL?.RenderContextProvider is not null)
            {
                _openGlViewPort.OpenGL.MakeCurrent();
            }
        }

        /// <summary>
        /// Converts a bottom-up BGRA frame from glReadPixels to a top-down bitmap.
        /// </summary>
        private static BitmapSource FrameToBitmap(byte[] bottomUpBgra, int width, int height)
        {
            // Each row is width × 4 bytes. Output row y is copied from input row height − 1 − y;
            // for example, with height 3, output rows 0, 1 and 2 come from input rows 2, 1 and 0.
            var rowBytes = width * 4;
            var topDown = new byte[bottomUpBgra.Length];

            for (var y = 0; y < height; y++)
            {
                Buffer.BlockCopy(bottomUpBgra, (height - 1 - y) * rowBytes, topDown, y * rowBytes, rowBytes);
            }

            // Bgr32 has the same byte order as the BGRA read-back and ignores the fourth byte, so
            // the framebuffer alpha has no effect. Freezing makes the bitmap read-only and usable
            // from other threads.
            var bitmap = BitmapSource.Create(
                width, height, 96, 96, PixelFormats.Bgr32, null, topDown, rowBytes);
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// The snapshot dimensions while a snapshot is rendered, otherwise the viewport's size.
        /// </summary>
        private void GetViewportSize(out int width, out int height)
        {
            if (_snapshotSize is { } snapshotSize)
            {
                width = snapshotSize.Width;
                height = snapshotSize.Height;
                return;
            }

            // ActualWidth and ActualHeight are device-independent units, truncated to int here.
            width = (int)_openGlViewPort.ActualWidth;
            height = (int)_openGlViewPort.ActualHeight;
        }
        #endregion

        #region Properties  
        /// <summary>
        /// Vertex attribute locations shared by the GenerateGeometry calls, every shader's
        /// attribute map and the overlay colour buffer. Changing one of them requires changing all
        /// of them.
        /// </summary>
        private const uint _positionAttribute = 0;
        private const uint _colourAttribute = 1;
        private const uint _normalAttribute = 2;

        /// <summary>
        /// Path prefix joined with each shader's subfolder and file name, then passed to
        /// ManifestResourceLoader.
        /// </summary>
        private const string _baseShaderPath = @"UI\Resources\Shared\Visuals_3D\Shaders\";

        /// <summary>
        /// Clicks and click-drags on the viewport are consumed by the plot tools and
        /// pan/zoom gestures; only a right-click that stayed still (within this distance)
        /// may position and show the context menu.
        /// </summary>
        private const double ContextMenuDragTolerance = 4.0;

        /// <summary>
        /// The SharpGL control from the XAML; every GL call in this class goes through its OpenGL
        /// object.
        /// </summary>
        private readonly OpenGLControl _openGlViewPort;

        /// <summary>
        /// Last mouse position seen by the move tool, used to compute drag deltas.
        /// </summary>
        private float _xCursor;
        private float _yCursor;
        private float _xPosition;
        private float _yPosition;
        private float _xRotation;
        private float _zRotation;
        /// <summary>
        /// Profile end points in mesh space, before Z scaling. Both at the origin means no fence or
        /// pins are drawn.
        /// </summary>
        private vec3 _pinA;
        private vec3 _pinB;
        /// <summary>
        /// Hover point of the profile tool; at the origin it is hidden.
        /// </summary>
        private vec3 _mouseLoc;
        /// <summary>
        /// Corners of the rectangle being dragged with the select tool. Equal corners mean there is
        /// no selection to turn into an ROI.
        /// </summary>
        private vec3 _selectLocA;
        private vec3 _selectLocB;
        /// <summary>
        /// Chooses which pin the next profile click sets: false for A, true for B.
        /// </summary>
        private bool _flipFlopAb;
        private bool _pointAPresent;
        private bool _pointBPresent;

        /// <summary>
        /// ObservableProperty generates public ProfileToolSelected and SelectToolSelected
        /// properties with change notification. The tool buttons set them on the element named
        /// UcOpenGlSurfacePlotControl.
        /// </summary>
        [ObservableProperty] private bool _profileToolSelected;
        [ObservableProperty] private bool _selectToolSelected;
        /// <summary>
        /// Thresholds frozen by the scale lock, in the map's own units without ZOffset.
        /// </summary>
        private float _lockedUpperThreshold;
        private float _lockedLowerThreshold;

        // true while ApplyViewState pushes a sibling's captured state - suppresses the
        // re-publish for every individual change.
        private bool _applyingViewState;

        // Last width:height of the viewport, recorded with every capture so snapshots can be
        // framed to match how the view was displayed.
        private double _lastViewportAspect = 4.0 / 3.0;

        // Snapshot rendering: the viewport is resized to the export dimensions, drawing is
        // suppressed until the first render, and the framebuffer is read back.
        private (int Width, int Height)? _snapshotSize;
        private BitmapSource? _snapshotImage;
        private byte[]? _snapshotPixels;
        private bool _snapshotPrintStyle = true;
        /// <summary>
        /// Set during snapshot setup so intermediate CallTheDraw calls don't render.
        /// </summary>
        private bool _suppressDraw;
        #endregion

        #region Variables

        /// <summary>
        /// Programs created once the context exists. _currentShader points at one of them and is
        /// the program the draw handler uses.
        /// </summary>
        private ShaderProgram? _currentShader;
        private ShaderProgram? _noShadowsGradientShader;
        private ShaderProgram? _normalMapShader;
        private ShaderProgram? _simpleGradientShader;
        private ShaderProgram? _brdfGradientShader;
        private ShaderProgram? _imageOverlayShader;

        // Scratch colour buffer reused by every image-overlay rebuild.
        private VertexBuffer? _overlayColourBuffer;

        /// <summary>
        /// Matrices from the last draw. GetOglPos reuses the view and mesh model matrices for
        /// picking, so picks match what was last rendered.
        /// </summary>
        private mat4 _projectionMatrix = mat4.identity();
        private mat4 _viewMatrix = mat4.identity();
        private mat4 _meshModelMatrix = mat4.identity();
        private mat4 _axisModelMatrix = mat4.identity();
        private mat4 _testCubeModelMatrix = mat4.identity();
        private mat4 _meshNormalMatrix = mat4.identity();
        private mat4 _testCubeNormalMatrix = mat4.identity();
        #endregion

        #region Variables
        /// <summary>
        /// Holds the mesh geometry, scaling modifiers, Z range and thresholds that drawing, picking
        /// and profiling all read.
        /// </summary>
        public SurfaceMap SurfaceMap { get; } = new();
        private readonly TestCube _testCube = new();
        public bool ShowDebugInformation => false;
        /// <summary>
        /// When true, initialisation builds the test cube and drawing shows it instead of the
        /// surface.
        /// </summary>
        private bool ShowTestCube { get; set; }

        /// <summary>
        /// Each rotation and position property notifies only on a real change and does not redraw
        /// by itself, so callers follow with CallTheDraw. In the view matrix, XRotation turns about
        /// the Y axis and YRotation about the X axis.
        /// </summary>
        public float XRotation
        {
            get => _xRotation;
            set
            {
                if (value.Equals(_xRotation)) return;
                _xRotation = value;
                OnPropertyChanged();
            }
        }

        public float YRotation
        {
            get => _yRotation;
            set
            {
                if (value.Equals(_yRotation)) return;
                _yRotation = value;
                OnPropertyChanged();
            }
        }

        public float ZRotation
        {
            get => _zRotation;
            set
            {
                if (value.Equals(_zRotation)) return;
                _zRotation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pan offsets. YPosition is negated in the view matrix, so increasing it moves the scene
        /// down on screen, the same way a downward drag moves.
        /// </summary>
        public float XPosition
        {
            get => _xPosition;
            set
            {
                if (value.Equals(_xPosition)) return;
                _xPosition = value;
                OnPropertyChanged();
            }
        }

        public float YPosition
        {
            get => _yPosition;
            set
            {
                if (value.Equals(_yPosition)) return;
                _yPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Camera distance along Z. The mouse-wheel zoom keeps it between −8000 and −1.
        /// </summary>
        public float ZPosition
        {
            get => _zPosition;
            set
            {
                if (value.Equals(_zPosition)) return;
                _zPosition = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Exposed with the offset applied: the getter adds ZOffset and the setter subtracts it.
        /// With ZOffset 2, a stored 5 reads as 7, and writing 10 stores 8. Writes are dropped while
        /// ScaleLock is on.
        /// </summary>
        public float UpperThreshold
        {
            get => SurfaceMap.ZUpperThreshold + SurfaceMap.ZOffset;
            set
            {
                if (ScaleLock)
                {
                    return;
                }

                SurfaceMap.ZUpperThreshold = value - SurfaceMap.ZOffset;
            }
        }
        /// <summary>
        /// Same offset conversion and lock rule as UpperThreshold.
        /// </summary>
        public float LowerThreshold
        {
            get => SurfaceMap.ZLowerThreshold + SurfaceMap.ZOffset;
            set
            {
                if (ScaleLock)
                {
                    return;
                }

                SurfaceMap.ZLowerThreshold = value - SurfaceMap.ZOffset;
            }
        }

        /// <summary>
        /// The draw handler reads this to decide whether the mesh is lifted by |ZMinimum|. A change
        /// needs a redraw, which the toggle handlers request.
        /// </summary>
        public bool OffsetToggle { get; set; }
        #endregion

        /// <summary>
        /// The initial camera matches ZoomDefault and the tilt restored by Reset_View.
        /// </summary>
        private float _zPosition = -4000f;
        private float _yRotation = -45f;
        /// <summary>
        /// False only between a select-tool press and its release; while false, mouse moves update
        /// the second corner.
        /// </summary>
        private bool _selectionComplete = true;

        /// <summary>
        /// Whether the fence shows its distance label; the context menu items toggle it.
        /// </summary>
        private bool _showDistance = true;

        /// <summary>
        /// The move tool is active at start. A slider value of 30 maps to a Z modifier of about
        /// 0.43 through OnZSliderPositionChanged.
        /// </summary>
        [ObservableProperty] private bool _moveToolSelected = true;
        [ObservableProperty] private double _zSliderPosition = 30;

        /// <summary>
        /// With the manual render trigger the viewport draws only when DoRender is called, which
        /// happens in CallTheDraw and RenderSnapshot. ApplyTemplate applies the control template
        /// now rather than at first layout.
        /// </summary>
        public OpenGl3DPlotControl()
        {
            InitializeComponent();

            _openGlViewPort = OpenGlControl;
            _openGlViewPort.RenderTrigger = RenderTrigger.Manual;

            //  Perform template composition
            _openGlViewPort.ApplyTemplate();
        }

        /// <summary>
        /// Maps the 0–100 slider to a Z modifier of (16^(v/100) − 1) / 3. Traced: 30 gives about
        /// 0.43, 50 gives exactly 1 (heights unscaled) and 100 gives 15 / 3 = 5. It also runs when
        /// ApplyViewState sets the slider.
        /// </summary>
        partial void OnZSliderPositionChanged(double value)
        {
            // Exponential slider: 0 flattens the mesh, 100 stretches the heights five times.
            var growth = Math.Log(16);
            SurfaceMap.ZModifier = (float)(1.0 / 3.0 * (Math.Exp(growth * (value / 100)) - 1));
            CallTheDraw();
        }

        /// <summary>
        /// Handles the OpenGLInitialized event of the OpenGLCtrl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="OpenGLRoutedEventArgs" /> instance containing the event data.</param>
        private void OpenGLCtrl_OpenGLInitialized(object sender, OpenGLRoutedEventArgs args)
        {
            // Runs once the GL context exists, so the GPU resources are made here: the shader
            // programs, the surface map's buffers and, if PlotData was assigned earlier, its
            // geometry. The overlay colour buffer reference is reset so CreateImageOverlayShader
            // creates a new buffer in this context.
            var gl = _openGlViewPort.OpenGL;

            gl.Enable(OpenGL.GL_DEPTH_TEST);

            _noShadowsGradientShader = CreateNoShadowsGradientShader();
            _normalMapShader = CreateNormalMapShader();
            _simpleGradientShader = CreateSimpleGradientShader();
            _brdfGradientShader = CreateBrdfGradientShader();
            _overlayColourBuffer = null;
            _imageOverlayShader = CreateImageOverlayShader(ImageData, PlotData, SurfaceMap);
            // Simple gradient shading is the default until a shader is picked.
            _currentShader = _simpleGradientShader;

            gl.ClearColor(0.2f, 0.2f, 0.2f, 1.0f);

            SurfaceMap.Initialise(_openGlViewPort);
            // From here on, each time the map recalculates its Z range, the handler reapplies a
            // locked scale and refreshes the threshold bindings.
            SurfaceMap.ZThresholdRangeChanged += SurfaceMap_ZThresholdRangeChanged;

            if (ShowTestCube)
            {
                _testCube.Initialise(_openGlViewPort);
            }

            if (PlotData is not null)
            {
                SurfaceMap.GenerateGeometry(_openGlViewPort, PlotData, _positionAttribute, _colourAttribute, _normalAttribute);
            }

            if (ShowTestCube)
            {
                _testCube.GenerateGeometry(_openGlViewPort, _positionAttribute, _colourAttribute, _normalAttribute);
            }
        }

        /// <summary>
        /// Runs when SurfaceMap reports a new Z threshold range. With ScaleLock on, the frozen
        /// thresholds overwrite the new ones, so loading other data keeps the scale. In either case
        /// the threshold properties are announced again and the view is redrawn.
        /// </summary>
        private void SurfaceMap_ZThresholdRangeChanged(object? sender, EventArgs e)
        {
            if (ScaleLock)
            {
                SurfaceMap.ZLowerThreshold = _lockedLowerThreshold;
                SurfaceMap.ZUpperThreshold = _lockedUpperThreshold;
            }

            OnPropertyChanged(nameof(UpperThreshold));
            OnPropertyChanged(nameof(LowerThreshold));
            CallTheDraw();
        }

        /// <summary>
        /// Handles the OpenGLDraw event of the OpenGLCtrl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="OpenGLRoutedEventArgs" /> instance containing the event data.</param>
        private void OpenGLCtrl_OpenGLDraw(object? sender, OpenGLRoutedEventArgs args)
        {
            // Setting Handled stops further processing when there is no context yet.
            if (!_openGlViewPort.IsInitialized)
            {
                args.Handled = true;
                return;
            }

            var gl = _openGlViewPort.OpenGL;

            // When OffsetToggle is on and the data goes negative, the offset lifts the whole mesh
            // so its lowest point sits at zero; for example, ZMinimum −3 gives ZOffset 3. With
            // ZMinimum ≥ 0 or the toggle off the offset is 0. It is computed every frame, so the
            // toggle handlers only need to redraw.
            SurfaceMap.ZOffset = ((SurfaceMap.ZMinimum < 0) && (OffsetToggle)) ? Math.Abs(SurfaceMap.ZMinimum) : 0f;

            GetViewportSize(out var viewportWidth, out var viewportHeight);

            var snapshotActive = _snapshotSize.HasValue;

            // Resizing the render context to the reported size is how snapshots render at export
            // size. A zero dimension keeps the previous size.
            if (viewportWidth != 0 && viewportHeight != 0)
            {
                gl.RenderContextProvider.SetDimensions(viewportWidth, viewportHeight);
                gl.Viewport(0, 0, viewportWidth, viewportHeight);
            }

            // Print-style exports get a white backdrop; interactive views keep the dark one.
            var renderPrint = snapshotActive && _snapshotPrintStyle;
            var backgroundShade = renderPrint ? 1f : 0.2f;

            // Depth testing is on, so the colour, depth and stencil buffers are all cleared each
            // frame.
            gl.ClearColor(backgroundShade, backgroundShade, backgroundShade, 1);
            gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT);
            gl.Clear(OpenGL.GL_DEPTH_BUFFER_BIT);
            gl.Clear(OpenGL.GL_STENCIL_BUFFER_BIT);

            // Include a view of the mesh by rotating the viewport
            _projectionMatrix = viewportWidth != 0 && viewportHeight != 0
                ? glm.perspectiveFov(glm.radians(45f), viewportWidth, viewportHeight, 0.1f, 10000f)
                : glm.perspectiveFov(glm.radians(45f), 1, 1, 0.1f, 10000f);

            // The projection above uses a 45° field of view with near and far planes at 0.1 and
            // 10000, and falls back to a 1×1 aspect when the viewport has no size. The view is
            // translate(pan, zoom) × rotX(YRotation) × rotY(XRotation) × rotZ(ZRotation). Applied
            // right to left, the mesh first spins about its vertical Z axis, then tilts, then
            // moves in front of the camera.
            _viewMatrix = glm.translate(new mat4(1), new vec3(XPosition, -YPosition, ZPosition)) *
                          glm.rotate(new mat4(1), YRotation, new vec3(1f, 0f, 0f)) *
                          glm.rotate(new mat4(1), XRotation, new vec3(0f, 1f, 0f)) *
                          glm.rotate(new mat4(1), ZRotation, new vec3(0f, 0f, 1f));

            // Applied right to left: a vertex is lifted by ZOffset, its height is scaled by
            // ZModifier, and the mesh is then shifted so its centre sits at the origin. For
            // example, z = 2 with offset 3 and modifier 0.5 becomes (2 + 3) × 0.5 = 2.5.
            _meshModelMatrix = glm.translate(new mat4(1), new vec3(SurfaceMap.Width / -2f, SurfaceMap.Height / -2f, 0f)) *
                               glm.scale(new mat4(1), new vec3(1, 1, SurfaceMap.ZModifier)) *
                               glm.translate(new mat4(1), new vec3(0, 0, SurfaceMap.ZOffset));

            // The axes share the centring but not the Z scale or offset. Draw_XYZ_Axis and the
            // pins apply zMod and the offset themselves.
            _axisModelMatrix = glm.translate(new mat4(1), new vec3(SurfaceMap.Width / -2f, SurfaceMap.Height / -2f, 0f));

            _testCubeModelMatrix = glm.translate(new mat4(1), new vec3(_testCube.Width / -2f, _testCube.Height / -2f, 0f)) *
                                   glm.scale(new mat4(1), new vec3(1, 1, _testCube.ZMod));

            // A normal matrix built from the same view transform plus a scale on X and Y; only its
            // upper 3×3 part goes to the shader.
            _meshNormalMatrix = glm.translate(new mat4(1), new vec3(XPosition, -YPosition, ZPosition)) *
                                glm.rotate(new mat4(1), YRotation, new vec3(1f, 0f, 0f)) *
                                glm.rotate(new mat4(1), XRotation, new vec3(0f, 1f, 0f)) *
                                glm.rotate(new mat4(1), ZRotation, new vec3(0f, 0f, 1f)) *
                                glm.scale(new mat4(1), new vec3(SurfaceMap.ZModifier, SurfaceMap.ZModifier, 1));

            _testCubeNormalMatrix = glm.translate(new mat4(1), new vec3(XPosition, -YPosition, ZPosition)) *
                                    glm.rotate(new mat4(1), YRotation, new vec3(1f, 0f, 0f)) *
                                    glm.rotate(new mat4(1), XRotation, new vec3(0f, 1f, 0f)) *
                                    glm.rotate(new mat4(1), ZRotation, new vec3(0f, 0f, 1f)) *
                                    glm.scale(new mat4(1), new vec3(_testCube.ZMod, _testCube.ZMod, 1));

            // The fixed-function matrices are also loaded, because the immediate-mode overlays
            // (boxes, axes, fence and pins) use them. The shader draw receives the same matrices
            // as uniforms.
            gl.MatrixMode(OpenGL.GL_PROJECTION);
            gl.LoadMatrixf(_projectionMatrix.to_array());

            gl.MatrixMode(OpenGL.GL_MODELVIEW);
            gl.LoadMatrixf((_viewMatrix * _meshModelMatrix).to_array());

            // The surface is drawn only when geometry exists and the test cube is not being shown.
            if (SurfaceMap.Indices is not null && !ShowTestCube)
            {
                if (_currentShader is not null)
                {
                    // Gradient colours are sent every frame to whichever shader is current, so a
                    // new colour scheme or shader needs no separate upload step.
                    if (SurfaceMap.Brush?.GradientStops is not null)
                    {
                        ChangeGradientColor(_currentShader, SurfaceMap.Brush.GradientStops);
                    }

                    // Only front faces are filled for the surface.
                    Draw_An_Element(_currentShader,
                        SurfaceMap.VertexBufferArray,
                        _projectionMatrix,
                        _viewMatrix,
                        _meshModelMatrix, _meshNormalMatrix.to_mat3(),
                        OpenGL.GL_FRONT,
                        OpenGL.GL_FILL,
                        OpenGL.GL_TRIANGLES,
                        SurfaceMap.Indices);
                }

                // ROI/profile overlays are interactive-only - never drawn into snapshots.
                if (!snapshotActive)
                {
                    if (CurrentRoi is not null)
                    {
                        // The ROI is outlined unless it is named All and is neither cropped nor
                        // editable. Its X, Y, Width and Height are used directly as coordinates at
                        // z = 0 in mesh model space, drawn in translucent red.
                        if (CurrentRoi.Name != "All" || CurrentRoi.IsCropped || CurrentRoi.IsEditable)
                        {
                            Draw_SelectBox(_openGlViewPort.OpenGL,
                                new vec3(CurrentRoi.X, CurrentRoi.Y, 0),
                                new vec3(CurrentRoi.X + CurrentRoi.Width, CurrentRoi.Y + CurrentRoi.Height, 0),
                                Color.FromArgb(100, 250, 0, 0));
                        }
                    }

                    // The in-progress select-tool rectangle, in translucent blue. With both
                    // corners at the origin it collapses to nothing.
                    Draw_SelectBox(_openGlViewPort.OpenGL, _selectLocA, _selectLocB, Color.FromArgb(100, 0, 0, 255));
                }

                // Print style draws black axis labels; interactive keeps the defaults.
                var axisLabelColour = renderPrint ? new GLColor(0f, 0f, 0f, 1f) : null;

                // Switches the fixed-function model-view to the axis transform, so the axes, fence
                // and pins below are not scaled in Z and apply zMod themselves.
                gl.MatrixMode(OpenGL.GL_MODELVIEW);
                gl.LoadMatrixf((_viewMatrix * _axisModelMatrix).to_array());

                if (PlotData is not null)
                {
                    // The positive Z axis reaches ZMaximum + ZOffset when that is above zero; the
                    // negative one reaches |ZMinimum + ZOffset| when that is below zero. For
                    // example, a range of −2..5 gives 5 up and 2 down, and with the offset on (2)
                    // it gives 7 up and none down.
                    var zAxisLength = 0f;

                    if (SurfaceMap.ZMaximum + SurfaceMap.ZOffset > 0)
                    {
                        zAxisLength = SurfaceMap.ZMaximum + SurfaceMap.ZOffset;
                    }

                    var negZAxisLength = 0f;

                    if (SurfaceMap.ZMinimum + SurfaceMap.ZOffset < 0)
                    {
                        negZAxisLength = Math.Abs(SurfaceMap.ZMinimum + SurfaceMap.ZOffset);
                    }

                    // The X and Y axes are drawn only in the positive direction (negative lengths
                    // 0), matching the mesh, which spans 0..Width and 0..Height in this space.
                    Draw_XYZ_Axis(_openGlViewPort.OpenGL,
                        SurfaceMap.Width,
                        SurfaceMap.Height,
                        zAxisLength,
                        0,
                        0,
                        negZAxisLength,
                        SurfaceMap.XModifier,
                        SurfaceMap.YModifier,
                        SurfaceMap.ZModifier,
                        ZPosition,
                        (float)PlotData.PixelSizeX,
                        (float)PlotData.PixelSizeY,
                        axisLabelColour);

                    if (!snapshotActive)
                    {
                        // Both pins at the origin means no profile. Otherwise the fence and both
                        // pins are lifted by ZOffset so they stand on the offset mesh.
                        if (_pinA != new vec3(0, 0, 0) || _pinB != new vec3(0, 0, 0))
                        {
                            Draw_Fence(_openGlViewPort.OpenGL,
                                _pinA + new vec3(0, 0, SurfaceMap.ZOffset),
                                _pinB + new vec3(0, 0, SurfaceMap.ZOffset),
                                SurfaceMap.ZMaximum,
                                Color.FromArgb(100, 80, 80, 80),
                                Colors.White,
                                YRotation,
                                ZRotation,
                                ZPosition,
                                SurfaceMap.XModifier,
                                SurfaceMap.YModifier,
                                SurfaceMap.ZModifier,
                                (float)PlotData.PixelSizeX,
                                (float)PlotData.PixelSizeY,
                                _showDistance);

                            // Pin colours come from application resources; if a key is missing,
                            // FindResource throws.
                            Draw_Pin(_openGlViewPort.OpenGL,
                                _pinA + new vec3(0, 0, SurfaceMap.ZOffset),
                                SurfaceMap.ZMaximum,
                                (Color)Application.Current.FindResource("ProfileStartColor"),
                                Colors.White,
                                SurfaceMap.ZModifier);

                            Draw_Pin(_openGlViewPort.OpenGL,
                                _pinB + new vec3(0, 0, SurfaceMap.ZOffset),
                                SurfaceMap.ZMaximum,
                                (Color)Application.Current.FindResource("ProfileEndColor"),
                                Colors.White,
                                SurfaceMap.ZModifier);
                        }
                    }

                    // The profile tool's hover marker, drawn wherever the cursor last hit the
                    // mesh.
                    if (!snapshotActive && _mouseLoc != new vec3(0, 0, 0))
                    {
                        Draw_Pin(_openGlViewPort.OpenGL,
                            _mouseLoc + new vec3(0, 0, SurfaceMap.ZOffset),
                            SurfaceMap.ZMaximum,
                            (Color)Application.Current.FindResource("MouseIndicatorColor"),
                            Colors.White,
                            SurfaceMap.ZModifier);
                    }

                    // Text for indices and plot data
                    if (ShowDebugInformation && !snapshotActive)
                    {
                        // Switches to a 2D projection whose origin is at the top left, matching
                        // WPF coordinates, and draws the text without depth testing. It then
                        // restores depth testing and both matrix stacks. The vertex count is the
                        // highest index plus one.
                        var glText = _openGlViewPort.OpenGL;

                        glText.MatrixMode(OpenGL.GL_PROJECTION);
                        glText.PushMatrix();
                        glText.LoadIdentity();
                        glText.Ortho2D(0.0, _openGlViewPort.ActualWidth, _openGlViewPort.ActualHeight, 0.0);

                        glText.MatrixMode(OpenGL.GL_MODELVIEW);
                        glText.PushMatrix();
                        glText.LoadIdentity();

                        glText.Disable(OpenGL.GL_DEPTH_TEST);
                        glText.Color(1.0f, 1.0f, 0.0f, 1.0f);

                        int vertices = (SurfaceMap.Indices?.Length ?? 0) > 0 ? (int)SurfaceMap.Indices!.Max() + 1 : 0;

                        var verticesAndIndices = $"Vertices: {vertices}  Indices: {SurfaceMap.Indices?.Length ?? 0}, Plot Data: {PlotData.Columns} x {PlotData.Rows}";

                        glText.DrawText(10, 30, 1.0f, 1.0f, 0.0f, "Arial", 16, verticesAndIndices);

                        glText.Enable(OpenGL.GL_DEPTH_TEST);
                        glText.PopMatrix();
                        glText.MatrixMode(OpenGL.GL_PROJECTION);
                        glText.PopMatrix();
                        glText.MatrixMode(OpenGL.GL_MODELVIEW);
                    }
                }
            }

            // The test cube is filled on front and back faces, so its inside is visible too.
            if (_testCube.Indices is not null && ShowTestCube)
            {
                if (_currentShader is not null)
                {
                    Draw_An_Element(_currentShader,
                        _testCube.VertexBufferArray,
                        _projectionMatrix,
                        _viewMatrix,
                        _testCubeModelMatrix, _testCubeNormalMatrix.to_mat3(),
                        OpenGL.GL_FRONT_AND_BACK,
                        OpenGL.GL_FILL,
                        OpenGL.GL_TRIANGLES,
                        _testCube.Indices);
                }
            }

            // During a snapshot the finished frame is read back as BGRA, bottom row first, for
            // FrameToBitmap to flip.
            if (snapshotActive && viewportWidth != 0 && viewportHeight != 0)
            {
                var pixels = new byte[viewportWidth * viewportHeight * 4];
                gl.ReadPixels(0, 0, viewportWidth, viewportHeight, OpenGL.GL_BGRA, OpenGL.GL_UNSIGNED_BYTE, pixels);
                _snapshotPixels = pixels;
            }
        }

        /// <summary>
        /// The single entry point for redraws. It publishes the view first, even when drawing is
        /// suppressed or impossible, so the shared store stays current. It then renders only when
        /// there is plot data and a live context. InvalidateArrange asks WPF to lay the viewport
        /// out again, and DoRender draws now, because the manual trigger never draws on its own.
        /// </summary>
        private void CallTheDraw()
        {
            PublishViewState();

            if (_suppressDraw)
            {
                return;
            }

            if (PlotData is null ||
                !_openGlViewPort.IsInitialized || _openGlViewPort.OpenGL.RenderContextProvider is null)
            {
                return;
            }

            _openGlViewPort.InvalidateArrange();
            _openGlViewPort.DoRender();
        }

        /// <summary>
        /// Because the trigger is manual, a size change needs an explicit draw; the draw handler
        /// reads the new size.
        /// </summary>
        private void OpenGLCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CallTheDraw();
        }

        /// <summary>
        /// Draws a vertical bar from the pin's scaled height upward by zAxisLength (callers pass
        /// ZMaximum). PushAttrib saves the colour, line, depth and enable state, so disabling depth
        /// testing and enabling blending here do not leak into later draws. Depth testing is off so
        /// the pin shows through the surface.
        /// </summary>
        private static void Draw_Pin(OpenGL gl, vec3 pin, float zAxisLength, Color pinColour, Color labelColour, float zMod)
        {
            gl.PushMatrix();
            gl.PushAttrib(OpenGL.GL_CURRENT_BIT | OpenGL.GL_LINE_BIT | OpenGL.GL_DEPTH_BUFFER_BIT | OpenGL.GL_ENABLE_BIT);
            gl.Disable(OpenGL.GL_LIGHTING);
            gl.Disable(OpenGL.GL_TEXTURE_2D);
            gl.Disable(OpenGL.GL_DEPTH_TEST);
            gl.Enable(OpenGL.GL_BLEND);
            gl.BlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);

            gl.PushMatrix();

            gl.LineWidth(10f);
            gl.Color(pinColour.R, pinColour.G, pinColour.B, pinColour.A);

            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            // The top end adds zAxisLength without zMod, so the bar's length in world units does
            // not change with the height slider.
            gl.Vertex(pin.x, pin.y, (pin.z * zMod) + zAxisLength);
            gl.Vertex(pin.x, pin.y, pin.z * zMod);
            gl.End();

            gl.PopMatrix();

            gl.Disable(OpenGL.GL_BLEND);
            gl.Color(labelColour.R, labelColour.G, labelColour.B, labelColour.A);
            gl.PopAttrib();
            gl.PopMatrix();
        }

        /// <summary>
        /// Draws the profile line as a translucent box between the two pins, from their scaled
        /// heights up by fenceHeight. It optionally labels the box with the line's physical length.
        /// </summary>
        private static void Draw_Fence(OpenGL gl, vec3 pin1, vec3 pin2, float fenceHeight, Color fenceColour, Color labelColour, float yRot, float zRot, float zPos, float xMod, float yMod, float zMod, float pixelSizeX, float pixelSizeY, bool distanceVisible)
        {
            gl.PushMatrix();
            gl.PushAttrib(OpenGL.GL_CURRENT_BIT | OpenGL.GL_LINE_BIT | OpenGL.GL_DEPTH_BUFFER_BIT | OpenGL.GL_ENABLE_BIT);
            gl.Disable(OpenGL.GL_LIGHTING);
            gl.Disable(OpenGL.GL_TEXTURE_2D);
            gl.Disable(OpenGL.GL_DEPTH_TEST);
            gl.Enable(OpenGL.GL_BLEND);
            gl.BlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);

            gl.LineWidth(10f);
            gl.Color(fenceColour.R, fenceColour.G, fenceColour.B, fenceColour.A);

            gl.Begin(OpenGL.GL_QUADS);

            //  Get the cross product to find the plane to write the fence
            var crossProdFence = glm.cross(glm.normalize(pin2 - pin1), new vec3(0, 0, 1)) * 5f;

            // The cross product of the normalised pin direction and +Z gives the horizontal
            // perpendicular; times 5 it is the half-thickness. For pins along +X it is (0, −5, 0),
            // so the box spans y ± 5 around the line. The six quads are the two end caps, the two
            // long sides, then the top and bottom.
            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod));
            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod));

            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod));
            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod));

            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod));
            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod));

            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod));
            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod));

            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod) + fenceHeight);
            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod) + fenceHeight);

            gl.Vertex(pin1.x - crossProdFence.x, pin1.y - crossProdFence.y, (pin1.z * zMod));
            gl.Vertex(pin1.x + crossProdFence.x, pin1.y + crossProdFence.y, (pin1.z * zMod));
            gl.Vertex(pin2.x + crossProdFence.x, pin2.y + crossProdFence.y, (pin2.z * zMod));
            gl.Vertex(pin2.x - crossProdFence.x, pin2.y - crossProdFence.y, (pin2.z * zMod));

            gl.End();

            // Text scale grows with camera distance: at ZPosition −20 it is 0.6, and very close
            // zooms are held at 0.01.
            var scaleFont = 0.03f * -zPos;

            if (scaleFont < 0.01f)
            {
                scaleFont = 0.01f;
            }

            if (distanceVisible)
            {
                gl.Disable(OpenGL.GL_BLEND);
                gl.Color(labelColour.R, labelColour.G, labelColour.B, labelColour.A);

                // The label sits above the midpoint of the pins, on top of the fence. gl.Rotate
                // takes degrees, so the stored rotations are converted with 180/π.
                gl.Translate(pin2.x - ((pin2.x - pin1.x) / 2f), pin2.y - ((pin2.y - pin1.y) / 2f), (pin2.z - ((pin2.z - pin1.z) / 2f)) * zMod + fenceHeight);
                gl.Rotate(0, 0, -zRot * (180f / (float)Math.PI));
                gl.Rotate((1 - yRot * (180f / (float)Math.PI)), 0, 0);

                gl.Translate(0.02, 0, 0);
                gl.Scale(scaleFont, scaleFont, scaleFont);

                // Distance in physical units: world differences are divided by the modifiers to
                // give grid steps, then multiplied by the pixel size. For example, dx = 3 with
                // XModifier 1.5 and pixel size 0.01 gives 0.02.
                var distance = Math.Sqrt(Math.Pow((pin2.x - pin1.x) / xMod * pixelSizeX, 2) + Math.Pow((pin2.y - pin1.y) / yMod * pixelSizeY, 2));

                gl.DrawText3D("Arial", 0, 0.05f, $"{distance:0.0}");
            }

            gl.PopAttrib();
            gl.PopMatrix();
        }

        /// <summary>
        /// Fills the six faces of the axis-aligned box spanned by the two corners, translucent and
        /// without depth testing. When both corners share z, as with the ROI box at 0, the top and
        /// bottom coincide and the sides have no area, so the box shows as a flat rectangle.
        /// </summary>
        private static void Draw_SelectBox(OpenGL gl, vec3 pointA, vec3 pointB, Color backGroundColour)
        {
            gl.PushMatrix();
            gl.PushAttrib(OpenGL.GL_CURRENT_BIT | OpenGL.GL_LINE_BIT | OpenGL.GL_DEPTH_BUFFER_BIT | OpenGL.GL_ENABLE_BIT);
            gl.Disable(OpenGL.GL_LIGHTING);
            gl.Disable(OpenGL.GL_TEXTURE_2D);
            gl.Disable(OpenGL.GL_DEPTH_TEST);
            gl.Enable(OpenGL.GL_BLEND);
            gl.BlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);

            gl.LineWidth(10f);
            gl.Color(backGroundColour.R, backGroundColour.G, backGroundColour.B, backGroundColour.A);

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointA.x, pointA.y, pointA.z);
            gl.Vertex(pointA.x, pointB.y, pointA.z);
            gl.Vertex(pointB.x, pointB.y, pointA.z);
            gl.Vertex(pointB.x, pointA.y, pointA.z);
            gl.End();

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointA.x, pointA.y, pointB.z);
            gl.Vertex(pointA.x, pointB.y, pointB.z);
            gl.Vertex(pointB.x, pointB.y, pointB.z);
            gl.Vertex(pointB.x, pointA.y, pointB.z);
            gl.End();

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointA.x, pointA.y, pointA.z);
            gl.Vertex(pointA.x, pointB.y, pointA.z);
            gl.Vertex(pointA.x, pointB.y, pointB.z);
            gl.Vertex(pointA.x, pointA.y, pointB.z);
            gl.End();

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointB.x, pointA.y, pointA.z);
            gl.Vertex(pointB.x, pointB.y, pointA.z);
            gl.Vertex(pointB.x, pointB.y, pointB.z);
            gl.Vertex(pointB.x, pointA.y, pointB.z);
            gl.End();

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointA.x, pointA.y, pointA.z);
            gl.Vertex(pointB.x, pointA.y, pointA.z);
            gl.Vertex(pointB.x, pointA.y, pointB.z);
            gl.Vertex(pointA.x, pointA.y, pointB.z);
            gl.End();

            gl.Begin(SharpGL.Enumerations.BeginMode.Polygon);
            gl.Vertex(pointA.x, pointB.y, pointA.z);
            gl.Vertex(pointB.x, pointB.y, pointA.z);
            gl.Vertex(pointB.x, pointB.y, pointB.z);
            gl.Vertex(pointA.x, pointB.y, pointB.z);
            gl.End();

            gl.PopAttrib();
            gl.PopMatrix();
        }

        /// <summary>
        /// Draws axis lines from the origin (X red, Y green, Z blue) with point ticks and text
        /// labels in physical units. Tick counts depend on label size, which grows with camera
        /// distance, so labels thin out as the camera moves away. All state changes are undone
        /// through PopAttrib and the matrix stack.
        /// </summary>
        private static void Draw_XYZ_Axis(OpenGL gl, float xAxisLength, float yAxisLength, float zAxisLength, float negXAxisLength, float negYAxisLength, float negZAxisLength, float xMod, float yMod, float zMod, float zPos, float pixelSizeX, float pixelSizeY, GLColor? labelColour = null)
        {
            // Null keeps the interactive defaults (white labels); print-style snapshots
            // pass their own label colour.
            var labelCol = labelColour ?? new GLColor(1, 1, 1, 1);
            var xCol = new GLColor(1, 0, 0, 1);
            var yCol = new GLColor(0, 1, 0, 1);
            var zCol = new GLColor(0, 0, 1, 1);
            int[] origin = [0, 0];
            float fontScale;

            // Same distance-based label scale as the fence, with the same 0.01 minimum.
            var scaleFont = 0.03f * -zPos;
            if (scaleFont < 0.01f)
            {
                scaleFont = 0.01f;
            }

            //  Draw the origin
            gl.PushMatrix();
            gl.PushAttrib(OpenGL.GL_CURRENT_BIT | OpenGL.GL_LINE_BIT | OpenGL.GL_DEPTH_BUFFER_BIT | OpenGL.GL_ENABLE_BIT);
            gl.Disable(OpenGL.GL_LIGHTING);
            gl.Disable(OpenGL.GL_TEXTURE_2D);
            gl.Disable(OpenGL.GL_DEPTH_TEST);
            gl.LineWidth(4.0f);
            gl.Color(labelCol);
            gl.PointSize(3.0f);
            gl.Vertex(origin);
            gl.PushMatrix();
            // Moves the origin label left and down by about one label size.
            gl.Translate(-scaleFont / 2 - 0.03, -scaleFont, 0);
            gl.Scale(scaleFont, scaleFont, scaleFont);
            gl.DrawText3D("Arial", 0, 0.1f, $"0");
            gl.PopMatrix();

            //  Draw X Line
            gl.Color(xCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            gl.Vertex(xAxisLength, 0, 0);
            gl.End();

            //  Draw Y Line
            gl.Color(yCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            gl.Vertex(0, yAxisLength, 0);
            gl.End();

            //  Draw Z Line
            gl.Color(zCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            // Z lengths are multiplied by zMod here because the axis matrix has no Z scale.
            gl.Vertex(0, 0, zAxisLength * zMod);
            gl.End();

            //  Draw Negative X Line
            gl.Color(xCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            gl.Vertex(-negXAxisLength, 0, 0);
            gl.End();

            //  Draw Negative Y Line
            gl.Color(yCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            gl.Vertex(0, -negYAxisLength, 0);
            gl.End();

            //  Draw Negative Z Line
            gl.Color(zCol);
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(origin);
            gl.Vertex(0, 0, -negZAxisLength * zMod);
            gl.End();

            gl.PointSize(3.0f);
            gl.Color(labelCol);
            //  Draw X Positive axis scale
            var xPositives = (int)Math.Round(xAxisLength / (scaleFont * 3.5f), 0, MidpointRounding.ToZero);

            // The tick count is how many multiples of 3.5 label sizes fit on the axis, cut toward
            // zero and kept within 1..100. For example, length 15 with scaleFont 0.6 gives 15 /
            // 2.1 ≈ 7.1, so 7 ticks every 15 / 7 ≈ 2.14 units.
            if (xPositives < 1)
            {
                xPositives = 1;
            }

            if (xPositives > 100)
            {
                xPositives = 100;
            }

            var xPosScaleInterval = xAxisLength / xPositives;

            // Each label is shifted left in proportion to the length of a formatted number so it
            // sits roughly centred under its tick. The label shows the tick position divided by
            // xMod and multiplied by the pixel size.
            for (fontScale = 1; fontScale <= xPositives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(fontScale * xPosScaleInterval, 0, 0);
                gl.End();
                gl.PushMatrix();
                gl.Translate((fontScale * xPosScaleInterval) - (scaleFont * ((fontScale * xPosScaleInterval * xMod * pixelSizeX).ToString("0.0").Length / 4f)), -scaleFont, 0);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{fontScale * (xPosScaleInterval / xMod) * pixelSizeX:0.0}");
                gl.PopMatrix();
            }

            //  Draw X Negative axis scale
            var xNegatives = (int)Math.Round(negXAxisLength / (scaleFont * 3.5f), 0, MidpointRounding.ToZero);

            // For the negative axes a count below 1 becomes 0 rather than 1, so a short or zero
            // extent draws no ticks. The interval then divides by zero, but the loop never runs,
            // so that value is not used.
            if (xNegatives < 1)
            {
                xNegatives = 0;
            }
            if (xNegatives > 100)
            {
                xNegatives = 100;
            }

            var xNegScaleInterval = negXAxisLength / xNegatives;

            for (fontScale = 1; fontScale <= xNegatives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(-fontScale * xNegScaleInterval, 0, 0);
                gl.End();
                gl.PushMatrix();
                gl.Translate((-fontScale * xNegScaleInterval) - (scaleFont * ((-fontScale * xNegScaleInterval * xMod * pixelSizeX).ToString("0.0").Length / 4f)), -scaleFont, 0);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{-fontScale * (xNegScaleInterval / xMod) * pixelSizeX:0.0}");
                gl.PopMatrix();
            }

            //  Draw Y Positive axis scale
            var yPositives = (int)Math.Round(yAxisLength / (scaleFont * 3.5f), 0, MidpointRounding.ToZero);
            // Same count rule as X, clamped to 1..100.
            if (yPositives < 1)
            {
                yPositives = 1;
            }
            if (yPositives > 100)
            {
                yPositives = 100;
            }
            var yPosScaleInterval = yAxisLength / yPositives;

            for (fontScale = 1; fontScale <= yPositives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(0, fontScale * yPosScaleInterval, 0);
                gl.End();
                gl.PushMatrix();
                // Y labels go to the left of the axis, shifted by half the formatted text length,
                // and are lowered by a third of a label size to line up with the tick.
                gl.Translate(-scaleFont * ((fontScale * yPosScaleInterval * yMod * pixelSizeY).ToString("0.0").Length / 2f) - 0.03, (fontScale * yPosScaleInterval) - (scaleFont / 3), 0);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{fontScale * (yPosScaleInterval / yMod) * pixelSizeY:0.0}");
                gl.PopMatrix();
            }

            //  Draw Y Negative axis scale
            var yNegatives = (int)Math.Round(negYAxisLength / (scaleFont * 3.5f), 0, MidpointRounding.ToZero);
            if (yNegatives < 1)
            {
                yNegatives = 0;
            }
            if (yNegatives > 100)
            {
                yNegatives = 100;
            }
            var yNegScaleInterval = negYAxisLength / yNegatives;

            for (fontScale = 1; fontScale <= yNegatives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(0, -fontScale * yNegScaleInterval, 0);
                gl.End();
                gl.PushMatrix();
                gl.Translate(-scaleFont * ((-fontScale * yNegScaleInterval * yMod * pixelSizeY).ToString("0.0").Length / 2f) - 0.03, (-fontScale * yNegScaleInterval) - (scaleFont / 3), 0);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{-fontScale * (yNegScaleInterval / yMod) * pixelSizeY:0.0}");
                gl.PopMatrix();
            }

            //  Draw Z Positive axis scale
            var zPositives = (int)Math.Round(zAxisLength * zMod / (scaleFont * 2.5), 0, MidpointRounding.ToZero);
            // Z ticks use the drawn length (zAxisLength × zMod) and a tighter spacing of 2.5 label
            // sizes.
            if (zPositives < 1)
            {
                zPositives = 1;
            }

            if (zPositives > 100)
            {
                zPositives = 100;
            }

            var zPosScaleInterval = zAxisLength * zMod / zPositives;

            // Z labels divide by zMod again to show data heights with two decimals; for example,
            // modifier 0.5 and a tick drawn at 2.0 shows 4.00.
            for (fontScale = 1; fontScale <= zPositives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(0, 0, fontScale * zPosScaleInterval);
                gl.End();
                gl.PushMatrix();
                gl.Translate(-scaleFont * ((fontScale * zPosScaleInterval / zMod).ToString("0.00").Length / 2f) - 0.03, 0, fontScale * zPosScaleInterval);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{fontScale * zPosScaleInterval / zMod:0.00}");
                gl.PopMatrix();
            }

            //  Draw Z Negative axis scale
            var zNegatives = (int)Math.Round((negZAxisLength * zMod) / (scaleFont * 2.5), 0, MidpointRounding.ToZero);
            // Same zero-minimum rule as the other negative axes.
            if (zNegatives < 1)
            {
                zNegatives = 0;
            }

            if (zNegatives > 100)
            {
                zNegatives = 100;
            }

            var zNegScaleInterval = ((negZAxisLength * zMod) / zNegatives);

            for (fontScale = 1; fontScale <= zNegatives; fontScale++)
            {
                gl.Begin(SharpGL.Enumerations.BeginMode.Points);
                gl.Vertex(0, 0, -fontScale * zNegScaleInterval);
                gl.End();
                gl.PushMatrix();
                gl.Translate(-scaleFont * (((-fontScale * zNegScaleInterval) / zMod).ToString("0.00").Length / 2f) - 0.03, 0, -fontScale * zNegScaleInterval);
                gl.Scale(scaleFont, scaleFont, scaleFont);
                gl.DrawText3D("Arial", 0, 0.05f, $"{-fontScale * zNegScaleInterval / zMod:0.00}");
                gl.PopMatrix();
            }

            gl.PopAttrib();
            gl.PopMatrix();
        }

        /// <summary>
        /// Binds the program and uploads the four matrices plus the current Z thresholds as
        /// scale.Min and scale.Max, in the map's own units without ZOffset. It then draws the
        /// indexed triangles from the given vertex array and unbinds both. The indices are passed
        /// as a client-side array, so no index buffer object is involved.
        /// </summary>
        private void Draw_An_Element(SharpGL.Shaders.ShaderProgram shader, SharpGL.VertexBuffers.VertexBufferArray vertexBufferArray, mat4 projectionMatrix, mat4 viewMatrix, mat4 modelMatrix, mat3 normalMatrix, uint polygonMode, uint polygonFill, uint triangleMode, uint[] indices)
        {
            shader.Bind(_openGlViewPort.OpenGL);
            shader.SetUniformMatrix4(_openGlViewPort.OpenGL, "projectionMatrix", projectionMatrix.to_array());
            shader.SetUniformMatrix4(_openGlViewPort.OpenGL, "viewMatrix", viewMatrix.to_array());
            shader.SetUniformMatrix4(_openGlViewPort.OpenGL, "modelMatrix", modelMatrix.to_array());
            shader.SetUniformMatrix3(_openGlViewPort.OpenGL, "normalMatrix", normalMatrix.to_array());

            shader.SetUniform1(_openGlViewPort.OpenGL, "scale.Min", SurfaceMap.ZLowerThreshold);
            shader.SetUniform1(_openGlViewPort.OpenGL, "scale.Max", SurfaceMap.ZUpperThreshold);

            vertexBufferArray.Bind(_openGlViewPort.OpenGL);

            _openGlViewPort.OpenGL.PolygonMode(polygonMode, polygonFill);
            _openGlViewPort.OpenGL.DrawElements(triangleMode, indices.Length, indices);

            vertexBufferArray.Unbind(_openGlViewPort.OpenGL);

            shader.Unbind(_openGlViewPort.OpenGL);
        }

        /// <summary>
        /// Loads the vertex and fragment sources through ManifestResourceLoader, links them with
        /// locations 0, 1 and 2 bound to the named inputs, and checks the result with AssertValid.
        /// </summary>
        private ShaderProgram CreateNoShadowsShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NoShadows\NoShadows.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NoShadows\NoShadows.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _colourAttribute, "in_Color" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Do not use shadows on the gradient material shader
        /// </summary>
        private ShaderProgram CreateNoShadowsGradientShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NoShadowsGradient\NoShadowsGradient.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NoShadowsGradient\NoShadowsGradient.frag"));
            // Gradient shaders bind no colour input; their colours come from the gradient uniforms
            // set in ChangeGradientColor.
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Same loading and linking pattern; no uniforms are preset here, so only those set per
        /// draw reach it.
        /// </summary>
        private ShaderProgram CreateNormalMapShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NormalMap\NormalMap.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"NormalMap\NormalMap.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _colourAttribute, "in_Color" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Material and light uniforms are set once after linking. Uniform values stay with the
        /// program object, so they need not be sent again for each draw.
        /// </summary>
        private ShaderProgram CreateSimpleShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"Simple\Simple.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"Simple\Simple.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _colourAttribute, "in_Color" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            shaderProgram.Bind(_openGlViewPort.OpenGL);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "AmbientMaterial", 0.1f, 0.1f, 0.1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "SpecularMaterial", 0.2f, 0.2f, 0.2f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "Shininess", 50.0f);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightPosition", 0.0f, 1.0f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightColor", 1.0f, 1.0f, 1.0f);

            shaderProgram.Unbind(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// The default shader. It has the same fixed lighting as CreateSimpleShader but no colour
        /// attribute.
        /// </summary>
        private ShaderProgram CreateSimpleGradientShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"SimpleGradient\SimpleGradient.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"SimpleGradient\SimpleGradient.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            shaderProgram.Bind(_openGlViewPort.OpenGL);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "AmbientMaterial", 0.1f, 0.1f, 0.1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "SpecularMaterial", 0.2f, 0.2f, 0.2f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "Shininess", 50.0f);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightPosition", 0.0f, 1.0f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightColor", 1.0f, 1.0f, 1.0f);

            shaderProgram.Unbind(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Material and light parameters go into struct-style uniforms (material.* and light.*)
        /// once at creation.
        /// </summary>
        private ShaderProgram CreateBrdfShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"BRDF\BRDF.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"BRDF\BRDF.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _colourAttribute, "in_Color" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            shaderProgram.Bind(_openGlViewPort.OpenGL);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Ambient", 0.4f, 0.4f, 0.4f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Diffuse", 1.0f, 1.0f, 1.0f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Specular", 0.5f, 0.5f, 0.5f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "material.Shininess", 38.4f);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Ambient", 1f, 1f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Diffuse", 1f, 1f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Specular", 1f, 1f, 1f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "light.Intensity", 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Position", 0.0f, 1.0f, 0.0f);

            shaderProgram.Unbind(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Gradient version of the BRDF setup: the same material and light values, with colours
        /// from the gradient uniforms.
        /// </summary>
        private ShaderProgram CreateBrdfGradientShader()
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"BRDFGradient\BRDFGradient.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"BRDFGradient\BRDFGradient.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            shaderProgram.Bind(_openGlViewPort.OpenGL);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Ambient", 0.4f, 0.4f, 0.4f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Diffuse", 1.0f, 1.0f, 1.0f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "material.Specular", 0.5f, 0.5f, 0.5f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "material.Shininess", 38.4f);

            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Ambient", 1f, 1f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Diffuse", 1f, 1f, 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Specular", 1f, 1f, 1f);
            shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "light.Intensity", 1f);
            shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "light.Position", 0.0f, 1.0f, 0.0f);

            shaderProgram.Unbind(_openGlViewPort.OpenGL);

            return shaderProgram;
        }

        /// <summary>
        /// Shader whose vertex colours come from the image data: the colours are uploaded
        /// into a colour buffer on the surface map's vertex array.
        /// </summary>
        private ShaderProgram? CreateImageOverlayShader(BitmapSource? imageData, _3DPlotData? graphMesh, SurfaceMap surfaceMap)
        {
            var vertexShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"ImageOverlay\ImageOverlay.vert"));
            var fragmentShader = ManifestResourceLoader.LoadTextFile(Path.Combine(_baseShaderPath + @"ImageOverlay\ImageOverlay.frag"));
            var attributeLocations = new Dictionary<uint, string>
            {
                { _positionAttribute, "in_Position" },
                { _colourAttribute, "in_Color" },
                { _normalAttribute, "in_Normal" }
            };

            var shaderProgram = new ShaderProgram();
            shaderProgram.Create(_openGlViewPort.OpenGL, vertexShader, fragmentShader, attributeLocations);
            shaderProgram.AssertValid(_openGlViewPort.OpenGL);

            // Without plot data only the program is created. Colours and lighting uniforms are set
            // on a later rebuild, once data exists.
            if (graphMesh is not null)
            {
                float[] colours;

                // The image format decides how the pixel bytes are read. No image gives an
                // all-zero colour array; 24 bits per pixel is read as three one-byte channels; any
                // other format is read as one four-byte float per pixel.
                if (imageData == null)
                {
                    Surface_Image_To_Colours(graphMesh.Columns, graphMesh.Rows, null, out colours, 0, 0);
                }
                else if (imageData.Format.BitsPerPixel == 24)
                {
                    Surface_Image_To_Colours(graphMesh.Columns, graphMesh.Rows,
                        imageData.Get_Pixel_Data_As_Byte(), out colours, 3, 1);
                }
                else
                {
                    Surface_Image_To_Colours(graphMesh.Columns, graphMesh.Rows,
                        imageData.Get_Pixel_Data_As_Byte(), out colours, 1, 4);
                }

                // Binding the surface map's vertex array first means the colour attribute set by
                // SetData is recorded in that array, so the surface draw picks up the colours.
                // Unbinding afterwards keeps later buffer work out of it.
                surfaceMap.VertexBufferArray.Bind(_openGlViewPort.OpenGL);

                // The buffer object is created once per context and refilled afterwards, so
                // repeated rebuilds do not allocate new GL buffers.
                if (_overlayColourBuffer is null)
                {
                    _overlayColourBuffer = new VertexBuffer();
                    _overlayColourBuffer.Create(_openGlViewPort.OpenGL);
                }

                _overlayColourBuffer.Bind(_openGlViewPort.OpenGL);
                // Three floats per vertex at the colour location, matching the R, G, B triples
                // from Surface_Image_To_Colours.
                _overlayColourBuffer.SetData(_openGlViewPort.OpenGL, _colourAttribute, colours, false, 3);

                surfaceMap.VertexBufferArray.Unbind(_openGlViewPort.OpenGL);

                shaderProgram.Bind(_openGlViewPort.OpenGL);

                // Ambient is zero here, unlike the 0.1 of the simple shaders.
                shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "AmbientMaterial", 0.0f, 0.0f, 0.0f);
                shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "SpecularMaterial", 0.2f, 0.2f, 0.2f);
                shaderProgram.SetUniform1(_openGlViewPort.OpenGL, "Shininess", 50.0f);

                shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightPosition", 0.0f, 1.0f, 1f);
                shaderProgram.SetUniform3(_openGlViewPort.OpenGL, "LightColor", 1.0f, 1.0f, 1.0f);

                shaderProgram.Unbind(_openGlViewPort.OpenGL);
            }

            return shaderProgram;
        }

        /// <summary>
        /// Sends the gradient as colors.numColors plus colors.color_1 … colors.color_N, in stop
        /// order, using linear scRGB components; stop offsets are not sent. For example, a
        /// five-stop brush sets numColors to 5 and fills color_1 through color_5.
        /// </summary>
        private void ChangeGradientColor(ShaderProgram shader, GradientStopCollection gradientStops)
        {
            shader.Bind(_openGlViewPort.OpenGL);

            shader.SetUniform1(_openGlViewPort.OpenGL, "colors.numColors", gradientStops.Count);

            int i = 1;
            foreach (var color in gradientStops.Select(gradientStop => gradientStop.Color))
            {
                shader.SetUniform3(_openGlViewPort.OpenGL, $"colors.color_{i}", color.ScR, color.ScG, color.ScB);
                i += 1;
            }

            shader.Unbind(_openGlViewPort.OpenGL);
        }

        /// <summary>
        /// Maps the chosen item's tag to a shader program. A program that does not exist yet leaves
        /// the current one in place, and an unknown tag falls back to the no-shadows gradient. The
        /// overlay is rebuilt on every selection, so it reflects the current image and grid.
        /// </summary>
        private void ShaderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if ((e.AddedItems[0] as ComboBoxItem)?.Tag as string == "None")
                {
                    if (_noShadowsGradientShader != null)
                    {
                        Change_Shader(_noShadowsGradientShader);
                    }
                }
                else if ((e.AddedItems[0] as ComboBoxItem)?.Tag as string == "Simple")
                {
                    if (_simpleGradientShader != null)
                    {
                        Change_Shader(_simpleGradientShader);
                    }
                }
                else if ((e.AddedItems[0] as ComboBoxItem)?.Tag as string == "BRDF")
                {
                    if (_brdfGradientShader != null)
                    {
                        Change_Shader(_brdfGradientShader);
                    }
                }
                else if ((e.AddedItems[0] as ComboBoxItem)?.Tag as string == "NormalMap")
                {
                    if (_normalMapShader != null)
                    {
                        Change_Shader(_normalMapShader);
                    }
                }
                else if ((e.AddedItems[0] as ComboBoxItem)?.Tag as string == "ImageOverlay")
                {
                    if (_openGlViewPort.IsInitialized && _openGlViewPort.OpenGL?.RenderContextProvider is not null)
                    {
                        ReplaceImageOverlayShader();

                        if (_imageOverlayShader is not null)
                        {
                            Change_Shader(_imageOverlayShader);
                        }
                    }
                }
                else if (_noShadowsGradientShader != null)
                {
                    Change_Shader(_noShadowsGradientShader);
                }

                CallTheDraw();
            }
        }

        /// <summary>
        /// Only swaps the reference; the next draw binds the new program.
        /// </summary>
        private void Change_Shader(ShaderProgram newShader)
        {
            _currentShader = newShader;
        }

        /// <summary>
        /// Rebuilds the image overlay shader from the current overlay image and plot data;
        /// if the old one was in use, the new one takes its place.
        /// </summary>
        private void ReplaceImageOverlayShader()
        {
            // Program creation and the buffer upload need this context to be current.
            MakeContextCurrent();

            var oldShader = _imageOverlayShader;
            _imageOverlayShader = CreateImageOverlayShader(OverlayImage, PlotData, SurfaceMap);

            if (oldShader is null)
            {
                return;
            }

            // The current shader moves to the new program before the old one is deleted, so the
            // draw handler never binds a deleted program.
            if (ReferenceEquals(_currentShader, oldShader))
            {
                _currentShader = _imageOverlayShader;
            }

            // Frees the old GL program; on the first build there is nothing to free and the method
            // returns above.
            oldShader.Delete(_openGlViewPort.OpenGL);
        }

        /// <summary>
        /// Converts the byteCode to colours and returns them in an array
        /// </summary>
        /// <param name="width">Width of the full resolution image</param>
        /// <param name="height">Height of the full resolution image</param>
        /// <param name="byteValues">The image bytes, one value (grey) or R G B (colour) per pixel</param>
        /// <param name="colors">An array of floats sequential organised as R G B sequential in groups of 3</param>
        /// <param name="channels">Number of colour channels per pixel: 1 (grey) or 3 (RGB)</param>
        /// <param name="bytesPerPixel">Bytes per channel value: 1 (byte) or 4 (float)</param>
        private static void Surface_Image_To_Colours(float width, float height, byte[]? byteValues, out float[] colors,
            int channels, int bytesPerPixel)
        {
            // One R, G, B float triple per grid point, zero-filled. If the bytes don't fit, this
            // all-black array is returned as it is, without the y flip.
            colors = new float[(int)(3 * width * height)];

            // The input must match the grid. With one channel, the byte count divided by
            // bytesPerPixel must equal Columns × Rows; with three channels, the byte count must
            // equal 3 × Columns × Rows. For example, a 4 × 2 grid needs 8 grey bytes, 32 float
            // bytes or 24 RGB bytes. A null array returns before the division, which matters when
            // channels is 0.
            if (byteValues == null || (byteValues.Length / bytesPerPixel) != (colors.Length / (3 / channels)))
            {
                return;
            }

            // Both arrays are walked backwards from their last element, so input pixel n lands in
            // output triple n.
            var i = byteValues.Length - bytesPerPixel;

            for (int j = colors.Length - 3; j >= 0; j -= 3)
            {
                switch (channels)
                {
                    // A grey byte is divided by 255 and written to all three slots.
                    case 1 when bytesPerPixel is 1:
                        colors[j] = byteValues[i] / 255f;
                        colors[j + 1] = byteValues[i] / 255f;
                        colors[j + 2] = byteValues[i] / 255f;
                        i -= 1;
                        break;
                    // A float pixel is read from its four bytes and multiplied by 100, with no
                    // clamping to 0..1.
                    case 1 when bytesPerPixel is 4:
                        var value =
                            BitConverter.ToSingle(byteValues.Skip(i).Take(4).ToArray(), 0) * 100.0f;
                        colors[j] = value;
                        colors[j + 1] = value;
                        colors[j + 2] = value;
                        i -= bytesPerPixel;
                        break;
                    // Reading backwards, the last byte of each three-byte group fills the first
                    // slot, so the channel order within a pixel is reversed: bytes B, G, R become
                    // R, G, B.
                    case 3 when bytesPerPixel is 1:
                        colors[j] = byteValues[i--] / 255f;
                        colors[j + 1] = byteValues[i--] / 255f;
                        colors[j + 2] = byteValues[i--] / 255f;
                        break;
                }
            }

            //  The image rows start at the bottom, so the y axis is inverted before the colours are used
            colors = colors.Inverse_Data_Y_Axis((int)height);
        }

        /// <summary>
        /// Swaps the brush whose gradient stops feed the shader on each draw; unknown tags fall
        /// back to Rainbow. The brush resources must exist, or FindResource throws.
        /// </summary>
        private void ColorSchemeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var surfaceMap = SurfaceMap;

                surfaceMap.Brush = ((e.AddedItems[0] as ComboBoxItem)?.Tag as string) switch
                {
                    "Rainbow" => (LinearGradientBrush)FindResource("RainbowGradient"),
                    "Embers" => (LinearGradientBrush)FindResource("EmbersGradient"),
                    "Glacial" => (LinearGradientBrush)FindResource("GlacialGradient"),
                    "GreyScale" => (LinearGradientBrush)FindResource("GreyScaleGradient"),
                    _ => (LinearGradientBrush)FindResource("RainbowGradient")
                };

                CallTheDraw();
            }
        }

        /// <summary>
        /// Handles the MouseMove event of the OpenGLCtrl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OpenGLCtrl_MouseMove(object sender, MouseEventArgs e)
        {
            // Deltas are fractions of the viewport size; for example, 80 px across an 800-wide
            // viewport adds 0.1.
            var x = (float) e.GetPosition(_openGlViewPort).X;
            var y = (float) e.GetPosition(_openGlViewPort).Y;

            var deltaX = (1.0f * (x - _xCursor)) / (float)_openGlViewPort.ActualWidth;
            var deltaY = (1.0f * (y - _yCursor)) / (float)_openGlViewPort.ActualHeight;

            // While a selection drag is in progress, the far corner follows the cursor across the
            // surface.
            if (SelectToolSelected && !_selectionComplete)
            {
                _selectLocB = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);
            }

            // Mesh rotation with the left mouse button, panning with the right
            if (MoveToolSelected)
            {
                // The stored cursor advances only while the move tool is active, so drag deltas
                // are measured from the last move-tool event.
                _xCursor = x;
                _yCursor = y;

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A left drag spins the mesh with horizontal motion and tilts it with vertical
                    // motion. A right drag pans, scaled by half the camera distance so panning
                    // keeps pace with zoom; for example, at ZPosition −20 a delta of 0.1 pans 1
                    // unit.
                    ZRotation += deltaX;
                    YRotation += deltaY;
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    XPosition += deltaX * (-ZPosition / 2f);
                    YPosition += deltaY * (-ZPosition / 2f);
                }
            }

            if (ProfileToolSelected)
            {
                // The hover pin tracks the surface point under the cursor.
                _mouseLoc = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);
            }

            // Every mouse move redraws and republishes the view, even when no button is held.
            CallTheDraw();
        }

        /// <summary>
        /// Handles the MouseWheel event of the OpenGLCtrl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OpenGLCtrl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Change_Camera_Zoom(e);
            CallTheDraw();
        }

        /// <summary>
        /// Steps the camera by the wheel delta times a power of ten chosen from the current
        /// distance, so zooming is coarse far out and fine close in. At ZPosition −4000, ceil(log10
        /// 4000) = 4 and the factor is 10^0 = 1, so a 120 notch moves to −3880. At −50 the factor
        /// is 10^−2, so a notch moves 1.2.
        /// </summary>
        private void Change_Camera_Zoom(MouseWheelEventArgs mouseWheel)
        {
            var number = Math.Ceiling((Math.Log10(Math.Abs(ZPosition))));
            var change = mouseWheel.Delta * (float)Math.Pow(10, -(4 - number));

            // The candidate position is clamped: at or beyond −8000 it snaps to −8000, and
            // anything not below −1 (including positive values) snaps to −1, which keeps ZPosition
            // negative.
            var z = ZPosition + change;

            // BEGIN DOCUMENTATION: Zoom Out Clamp
            if (z <= -8000f)
            {
                ZPosition = -8000f;
                return;
            }
            // END DOCUMENTATION: Zoom Out Clamp

            // BEGIN DOCUMENTATION: Zoom In Clamp
            if (!(z < -1f))
            {
                ZPosition = -1f;
                return;
            }
            // END DOCUMENTATION: Zoom In Clamp

            // BEGIN DOCUMENTATION: Allow Zoom Between Clamps
            ZPosition += change;
            // END DOCUMENTATION: Allow Zoom Between Clamps
        }

        private void Btn_Orientation_Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset_View();
            CallTheDraw();
        }

        /// <summary>
        /// Restores the initial camera: centred, default zoom and the −45 tilt. Scale, shading and
        /// pins are left alone.
        /// </summary>
        private void Reset_View()
        {
            XPosition = 0f;
            YPosition = 0f;
            ZPosition = ZoomDefault;
            XRotation = 0f;
            YRotation = -45f;
            ZRotation = 0f;
        }

        #region Saving Image
        /// <summary>
        /// Where the right button went down; used to tell a still right-click from a pan drag.
        /// </summary>
        private Point? _rightButtonDownPosition;

        private void OpenGL_ViewPort_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _rightButtonDownPosition = e.GetPosition(_openGlViewPort);
        }

        /// <summary>
        /// A menu opened with no recorded press is never suppressed, and the stored position is
        /// cleared every time, so each press is judged only once.
        /// </summary>
        private void OpenGL_ViewPort_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The plot tools/pan-zoom own right-clicks that turned into a drag - only a
            // still click may position and show the context menu.
            var current = Mouse.GetPosition(_openGlViewPort);

            // For example, pressed at (100, 100) and opened at (103, 104) is a distance of 5, over
            // the 4 tolerance, so the menu is suppressed.
            if (_rightButtonDownPosition is { } pressed &&
                (current - pressed).Length > ContextMenuDragTolerance)
            {
                e.Handled = true;
            }

            _rightButtonDownPosition = null;
        }

        /// <summary>
        /// Handles the Click event of the Btn_SaveView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Btn_SaveView_Click(object sender, RoutedEventArgs e)
        {
            // A left click on the save button opens that button's own context menu below it, which
            // offers the save and copy variants.
            if (sender is Button button && button.ContextMenu is { } menu)
            {
                menu.PlacementTarget = button;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
        }

        private void MI_Save_View_Screen_Click(object sender, RoutedEventArgs e)
        {
            // Fire-and-forget: the click returns at once, and rendering, saving and error
            // reporting happen inside the task.
            AsyncHelper.RunAndForget(SaveViewImage(printStyle: false));
        }

        private void MI_Save_View_Print_Click(object sender, RoutedEventArgs e)
        {
            AsyncHelper.RunAndForget(SaveViewImage(printStyle: true));
        }

        private void MI_Copy_View_Screen_Click(object sender, RoutedEventArgs e)
        {
            AsyncHelper.RunAndForget(CopyViewImage(printStyle: false));
        }

        private void MI_Copy_View_Print_Click(object sender, RoutedEventArgs e)
        {
            AsyncHelper.RunAndForget(CopyViewImage(printStyle: true));
        }

        /// <summary>
        /// Renders and then saves. A failed render has already been reported, so nothing more
        /// happens on null.
        /// </summary>
        private async Task SaveViewImage(bool printStyle)
        {
            var image = await RenderViewImage(printStyle);

            if (image is not null)
            {
                await image.ToFile(true);
            }
        }

        /// <summary>
        /// Copies the current view to the clipboard. A clipboard failure is logged and
        /// reported as a warning rather than a crash.
        /// </summary>
        private async Task CopyViewImage(bool printStyle)
        {
            var image = await RenderViewImage(printStyle);

            // RenderViewImage has already reported a failed render, so there is nothing to copy or
            // show here.
            if (image is null)
            {
                return;
            }

            try
            {
                image.ToClipboard();
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Copying the 3D view to the clipboard failed.");

                Ioc.Resolve<IDialogService>().ShowMessageBox(
                    "LOC_Error",
                    "LOC_Copy_3D_View_Failed",
                    MessageIcons.Warning);
            }
        }

        /// <summary>
        /// Renders the current view through Plot3DSnapshotService. The data and view are read
        /// before the await, because the user could change them while the UI thread yields. A wait
        /// cursor is set, and the dispatcher yields at ApplicationIdle so the cursor can appear;
        /// the cursor is cleared in all cases. A null result is logged and shown as a warning, and
        /// callers still receive null.
        /// </summary>
        private async Task<BitmapSource?> RenderViewImage(bool printStyle)
        {
            if (PlotData is null)
            {
                return null;
            }

            // Capture what's needed up front.
            var plotData = PlotData;
            var imageData = ImageData;
            var viewState = CaptureViewState();

            Mouse.OverrideCursor = Cursors.Wait;

            BitmapSource? image;

            try
            {
                // Let the busy cursor paint before the render takes over the UI thread.
                await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);

                image = Plot3DSnapshotService.Instance.RenderImage(
                    plotData,
                    imageData,
                    viewState,
                    printStyle);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (image is null)
            {
                RLog.Warning("The 3D view could not be rendered as an image.");

                Ioc.Resolve<IDialogService>().ShowMessageBox(
                    "LOC_Error",
                    "LOC_Save_3D_View_Failed",
                    MessageIcons.Warning);
            }

            return image;
        }
        #endregion

        /// <summary>
        /// With the select tool, the press fixes the first corner and starts the drag. With the
        /// profile tool, clicks alternately place pin A and pin B, so a third click moves A again.
        /// Once both pins exist, each click recomputes the free profile, which also repositions the
        /// fence through OnProfileChanged.
        /// </summary>
        private void OpenGL_ViewPort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var x = e.GetPosition(_openGlViewPort).X;
            var y = e.GetPosition(_openGlViewPort).Y;

            if (SelectToolSelected)
            {
                _selectionComplete = false;
                _selectLocA = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);
            }

            if (ProfileToolSelected)
            {
                if (!_flipFlopAb)
                {
                    _pinA = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);

                    _pointAPresent = true;
                }
                else
                {
                    _pinB = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);

                    _pointBPresent = true;
                }

                // Get ready for the next profile pin
                _flipFlopAb = !_flipFlopAb;

                if (_pointAPresent && _pointBPresent)
                {
                    Profile = new _2DPlotData()
                    {
                        PlotData = GetProfile(PlotData, _pinA, _pinB),
                        IsFreeOrientation = true,
                        StartPoint = new Point(_pinA.x, _pinA.y),
                        EndPoint = new Point(_pinB.x, _pinB.y)
                    };
                }

                CallTheDraw();
            }
        }

        /// <summary>
        /// Ends a selection drag at the release point and turns the rectangle into ROI values;
        /// other tools do nothing on release.
        /// </summary>
        private void OpenGL_ViewPort_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var x = e.GetPosition(_openGlViewPort).X;
            var y = e.GetPosition(_openGlViewPort).Y;

            if (SelectToolSelected)
            {
                _selectionComplete = true;
                _selectLocB = GetPlaneIntercept(x, y, 0, SurfaceMap.Width, 0, SurfaceMap.Height);
                CallTheDraw();
            }

            if (SelectToolSelected)
            {
                Set_ROI_Data();
            }
        }

        /// <summary>
        /// Shoots a ray from <paramref name="mouseX"/>, <paramref name="mouseY"/> into the world
        /// scene
        /// </summary>
        public vec3[] GetRay(double mouseX, double mouseY)
        {
            // Unprojects the cursor at depth 0 (near plane) and 1 (far plane). It returns the
            // start, end and normalised direction, in that order, in the mesh model space of the
            // last draw.
            MakeContextCurrent();

            var viewport = new int[4];

            _openGlViewPort.OpenGL.GetInteger(OpenGL.GL_VIEWPORT, viewport);

            var startPoint = GetOglPos(mouseX, mouseY, 0, viewport);

            var endPoint = GetOglPos(mouseX, mouseY, 1, viewport);

            var direction = glm.normalize(endPoint - startPoint);

            return [startPoint, endPoint, direction];
        }

        /// <summary>
        /// Finds the surface point under the cursor by reading the depth buffer at that pixel and
        /// unprojecting it. WPF y runs down while GL window y runs up, hence viewport[3] − mouseY.
        /// A depth of 1 means nothing was drawn there, so the point stays at the origin. The result
        /// is clamped to the given x/y rectangle with z kept; for example, x = −2 becomes 0.
        /// </summary>
        private vec3 GetPlaneIntercept(double mouseX, double mouseY, float minXConstraint, float maxXConstraint,
            float minYConstraint, float maxYConstraint)
        {
            var depthValue = new byte[4];
            var viewport = new int[4];

            MakeContextCurrent();
            _openGlViewPort.OpenGL.GetInteger(OpenGL.GL_VIEWPORT, viewport);
            _openGlViewPort.OpenGL.ReadPixels((int)mouseX, (int)(viewport[3] - mouseY), 1, 1, OpenGL.GL_DEPTH_COMPONENT, OpenGL.GL_FLOAT, depthValue);

            // The four bytes hold one GL_FLOAT depth value in the range 0..1.
            var zPos = System.BitConverter.ToSingle(depthValue);

            var worldPos = new vec3(0);
            if (zPos < 1)
            {
                worldPos = GetOglPos(mouseX, mouseY, zPos, viewport);
            }

            if (worldPos.x < minXConstraint)
            {
                worldPos.x = minXConstraint;
            }

            if (worldPos.y < minYConstraint)
            {
                worldPos.y = minYConstraint;
            }

            if (worldPos.x > maxXConstraint)
            {
                worldPos.x = maxXConstraint;
            }

            if (worldPos.y > maxYConstraint)
            {
                worldPos.y = maxYConstraint;
            }

            return worldPos;
        }

        /// <summary>
        /// Gets the real world position from a mouse coordinate by doing an unprojection
        /// </summary>
        /// <param name="winX">Position in the x axis in pixels</param>
        /// <param name="winY">Position in the y axis in pixels</param>
        /// <param name="winZ">Depth value between 0 (at the viewer eye) and 1 (from view direction)</param>
        /// <param name="viewport">4 value integer array containing each of the OpenGL viewport values</param>
        private vec3 GetOglPos(double winX, double winY, float winZ, int[] viewport)
        {
            // Uses the matrices stored by the last draw, so a pick is correct only for the camera
            // of the last rendered frame. The result is in mesh model space, before Z scaling and
            // centring.
            var modelView = (_viewMatrix * _meshModelMatrix).to_array();

            var projection = _projectionMatrix.to_array();

            double objX = 0;
            double objY = 0;

            double objZ = 0;

            _openGlViewPort.OpenGL.UnProject(winX, viewport[3] - winY, winZ, Array.ConvertAll(modelView, m => (double)m), Array.ConvertAll(projection, m => (double)m), viewport, ref objX,
                ref objY, ref objZ);

            return new vec3((float)objX, (float)objY, (float)objZ);
        }

        /// <summary>
        /// Samples heights along the line between two mesh-space points. The points are clamped to
        /// the mesh and turned into grid indices, and the line is walked one cell at a time along
        /// its longer axis. Each sample pairs the physical distance from the start with the height
        /// at that cell. The end cell is not included, and equal start and end cells give an empty
        /// list.
        /// </summary>
        private List<GraphCoord> GetProfile(_3DPlotData plotData, vec3 pointA, vec3 pointB)
        {
            var profile = new List<GraphCoord>();

            // Clamp the points to the mesh.
            var meshWidth = SurfaceMap.Width;
            var meshHeight = SurfaceMap.Height;

            // Below, dividing by the modifiers gives cell indices. Rounding to one decimal and
            // then casting truncates: 3.96 → 4.0 → 4, but 3.94 → 3.9 → 3.
            var endPointA = new vec3(Math.Clamp(pointA.x, 0, meshWidth), Math.Clamp(pointA.y, 0, meshHeight), pointA.z);
            var endPointB = new vec3(Math.Clamp(pointB.x, 0, meshWidth), Math.Clamp(pointB.y, 0, meshHeight), pointB.z);

            // Indices past the last row or column are clamped into the data.
            var y0 = (int)Math.Round(endPointA.y / SurfaceMap.YModifier, 1);
            var y1 = (int)Math.Round(endPointB.y / SurfaceMap.YModifier, 1);
            var x0 = (int)Math.Round(endPointA.x / SurfaceMap.XModifier, 1);
            var x1 = (int)Math.Round(endPointB.x / SurfaceMap.XModifier, 1);

            if (plotData is null)
            {
                return profile;
            }

            if (y0 >= plotData.Rows)
            {
                y0 = plotData.Rows - 1;
            }

            if (y1 >= plotData.Rows)
            {
                y1 = plotData.Rows - 1;
            }

            if (x0 >= plotData.Columns)
            {
                x0 = plotData.Columns - 1;
            }

            if (x1 >= plotData.Columns)
            {
                x1 = plotData.Columns - 1;
            }

            var dX = x1 - x0; //   x distance of pin2 - pin1
            var dY = y1 - y0; //   y distance of pin2 - pin1

            // For a purely vertical line the division gives ±infinity and the slope is set to 0;
            // the walk then runs along y with x kept at x0. A zero-length line gives NaN instead,
            // and no loop runs for it.
            var gradient = (float)(y1 - y0) / (x1 - x0);
            if (float.IsInfinity(gradient))
            {
                // Straight up or down
                gradient = 0;
            }

            var yIntercept = y0 - (gradient * x0);

            // Walking along the longer axis gives one sample per cell without gaps. For example,
            // from (0, 0) to (10, 4) takes 10 steps along x with y = round(0.4 i).
            if (Math.Abs(dX) > Math.Abs(dY))
            {
                // Horizontal profiles sample at one-pixel column steps.
                if (dX > 0)
                {
                    for (var i = x0; i < x1; i++)
                    {
                        var y = (gradient == 0) ? y0 : (int)Math.Round((gradient * i) + yIntercept);
                        // Distance from the start combines both steps scaled by the pixel sizes;
                        // the height index is row × Columns + column.
                        profile.Add(new GraphCoord(Math.Sqrt(Math.Pow((i - x0) * plotData.PixelSizeX, 2) + Math.Pow((y - y0) * plotData.PixelSizeY, 2)), plotData.HeightData![y * plotData.Columns + i]));
                    }
                }
                else
                {
                    // Leftward walk; same formula with a decreasing column.
                    for (var i = x0; i > x1; i--)
                    {
                        var y = (gradient == 0) ? y0 : (int)Math.Round((gradient * i) + yIntercept);
                        profile.Add(new GraphCoord(Math.Sqrt(Math.Pow((i - x0) * plotData.PixelSizeX, 2) + Math.Pow((y - y0) * plotData.PixelSizeY, 2)), plotData.HeightData![y * plotData.Columns + i]));
                    }
                }
            }
            else
            {
                if (dY > 0)
                {
                    for (var i = y0; i < y1; i++)
                    {
                        // Along y, the column comes from inverting y = gradient × x + intercept. A
                        // zero slope here can only be the vertical case from above, so x stays at
                        // x0.
                        var x = (gradient == 0) ? x0 : (int)Math.Round((i - yIntercept) / gradient);
                        profile.Add(new GraphCoord(Math.Sqrt(Math.Pow((x - x0) * plotData.PixelSizeX, 2) + Math.Pow((i - y0) * plotData.PixelSizeY, 2)), plotData.HeightData![i * plotData.Columns + x]));
                    }
                }
                else
                {
                    for (var i = y0; i > y1; i--)
                    {
                        var x = (gradient == 0) ? x0 : (int)Math.Round((i - yIntercept) / gradient);
                        profile.Add(new GraphCoord(Math.Sqrt(Math.Pow((x - x0) * plotData.PixelSizeX, 2) + Math.Pow((i - y0) * plotData.PixelSizeY, 2)), plotData.HeightData![i * plotData.Columns + x]));
                    }
                }
            }

            return profile;
        }

        /// <summary>
        /// The offset is recalculated on each draw, so both toggle states only need a redraw.
        /// </summary>
        private void TglBtn_Offset_Checked(object sender, RoutedEventArgs e)
        {
            CallTheDraw();
        }

        private void TglBtn_Offset_Unchecked(object sender, RoutedEventArgs e)
        {
            CallTheDraw();
        }

        /// <summary>
        /// Converts the dragged rectangle into an ROI. The corners are ordered so x and y are the
        /// smaller values, each is multiplied by its modifier and truncated to int, and width and
        /// height are the differences. The dialog is shown with those values; a true answer
        /// discards the selection and leaves the ROI unchanged. Otherwise a missing or All ROI is
        /// replaced by a new one, and any other ROI is resized and moved in place.
        /// </summary>
        private void Set_ROI_Data()
        {
            // A click without a drag leaves both corners equal, so no ROI is made.
            if (_selectLocA == _selectLocB)
            {
                return;
            }

            int x;
            int w;
            if (_selectLocA.x < _selectLocB.x)
            {
                x = (int)(_selectLocA.x * SurfaceMap.XModifier);
                w = (int)(_selectLocB.x * SurfaceMap.XModifier);
            }
            else
            {
                x = (int)(_selectLocB.x * SurfaceMap.XModifier);
                w = (int)(_selectLocA.x * SurfaceMap.XModifier);
            }

            int y;
            int h;
            if (_selectLocA.y < _selectLocB.y)
            {
                y = (int)(_selectLocA.y * SurfaceMap.YModifier);
                h = (int)(_selectLocB.y * SurfaceMap.YModifier);
            }
            else
            {
                y = (int)(_selectLocB.y * SurfaceMap.YModifier);
                h = (int)(_selectLocA.y * SurfaceMap.YModifier);
            }

            var width = w - x;
            var height = h - y;

            if (Ioc.Resolve<IDialogService>().ShowYesNoMessageBox("LOC_Attention", "LOC_ROI_Resize_Warning", new object[] { x, y, width, height }))
            {
                _selectLocA = new vec3(0);
                _selectLocB = new vec3(0);

                return;
            }

            if (CurrentRoi is null || CurrentRoi.Name == "All")
            {
                CurrentRoi = new Roi("NEW ROI", x, y, width, height);
            }
            else
            {
                // Size is written before position. When the Roi raises PropertyChanged, each write
                // runs the bounds clamp through OnROIDataChanged.
                CurrentRoi.Width = width;
                CurrentRoi.Height = height;
                CurrentRoi.X = x;
                CurrentRoi.Y = y;
            }

            // The selection rectangle is cleared so it stops being drawn.
            _selectLocA = new vec3(0);
            _selectLocB = new vec3(0);
        }

        private void MI_Show_Distance_Checked(object sender, RoutedEventArgs e)
        {
            // Only Draw_Fence reads this flag, so a redraw is enough.
            _showDistance = true;
            CallTheDraw();
        }

        private void MI_Show_Distance_UnChecked(object sender, RoutedEventArgs e)
        {
            _showDistance = false;
            CallTheDraw();
        }

        /// <summary>
        /// Clears the pins and the A/B alternation, so the next click sets A again. Setting Profile
        /// to null runs OnProfileChanged, which zeroes the pins as well and redraws.
        /// </summary>
        private void MI_Reset_Profile_Click(object sender, RoutedEventArgs e)
        {
            _pinA = new vec3(0, 0, 0);
            _pinB = new vec3(0, 0, 0);

            _pointAPresent = false;
            _pointBPresent = false;
            _flipFlopAb = false;

            Profile = null;
        }

        /// <summary>
        /// Setting null detaches the old ROI's handler and redraws through OnROIChanged.
        /// </summary>
        private void MI_Reset_Roi_Click(object sender, RoutedEventArgs e)
        {
            CurrentRoi = null;
        }

        /// <summary>
        /// Top view: the tilt goes to zero while spin, pan and zoom are kept.
        /// </summary>
        private void Btn_Orientation_Top_Click(object sender, RoutedEventArgs e)
        {
            YRotation = 0f;
            CallTheDraw();
        }

        /// <summary>
        /// The tool buttons keep the tool flags mutually exclusive. Switching tools does not clear
        /// pins or selections already placed.
        /// </summary>
        private void Btn_MoveTool_Click(object sender, RoutedEventArgs e)
        {
            UcOpenGlSurfacePlotControl.MoveToolSelected = true;
            UcOpenGlSurfacePlotControl.SelectToolSelected = false;
            UcOpenGlSurfacePlotControl.ProfileToolSelected = false;
        }

        private void Btn_ProfileTool_Click(object sender, RoutedEventArgs e)
        {
            UcOpenGlSurfacePlotControl.ProfileToolSelected = true;
            UcOpenGlSurfacePlotControl.SelectToolSelected = false;
            UcOpenGlSurfacePlotControl.MoveToolSelected = false;
        }

        private void Btn_Show_RightPanel(object sender, RoutedEventArgs e)
        {
            IsRightPanelVisible = true;
        }

        private void Btn_Hide_RightPanel(object sender, RoutedEventArgs e)
        {
            IsRightPanelVisible = false;
        }

        /// <summary>
        /// Resets the colour scale to the full data range, writing SurfaceMap directly rather than
        /// through the threshold properties.
        /// </summary>
        private void Btn_ResetScale_Click(object sender, RoutedEventArgs e)
        {
            SurfaceMap.ZLowerThreshold = SurfaceMap.ZMinimum;
            SurfaceMap.ZUpperThreshold = SurfaceMap.ZMaximum;
        }
    }
}
