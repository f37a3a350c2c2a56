/*
 * Lets a user mark concentric bore rings on a live camera image, either by drawing them or from a
 * preview measurement's detected circles, and turns each pair of neighbouring rings into a layer
 * whose thickness is computed from the drill angle. Mouse commands drive a small drag state
 * machine: ImageMouseDown sets one of several drag fields, ImageMouseMove consumes it, and
 * ImageMouseUp clears them all. Circles keep image-pixel geometry plus canvas scale factors, and
 * their overlays in Elements are found by names such as "Circle_{Order}". Any change to a circle's
 * geometry or to the Circles list runs UpdateLayers, which rebuilds Layers, the table rows in
 * BoreRows and the layer rays. TakeMeasurement bakes the rings into a bitmap and records a result,
 * and the preset commands save, overwrite or delete device parameters, then reload the stored
 * list.
 */
using AppearanceElementsApp.Base.Aspects;
using static AppearanceElementsApp.Business.Behaviors.MouseEventBehavior;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Toasts;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness
{
    public partial class BoringThicknessModuleViewModel : AesthetixModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>
    {
        private readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Canvas point where an edge-to-edge drag began; the new circle's diameter runs from here
        /// to the pointer.
        /// </summary>
        private Point _ellipseStartPoint;
        /// <summary>
        /// Only a starting value; the constructor's call to OverlayColourChanged replaces it with a
        /// frozen brush built from the palette.
        /// </summary>
        private Brush _ellipseStroke = AesthetixOverlayPalette.GetBrush(AesthetixOverlay.DrillCircles);
        /// <summary>
        /// Alpha byte out of 255, so 64 gives the selected layer's fill about a quarter opacity.
        /// </summary>
        private const byte LayerFillAlpha = 64;
        private Brush _selectedEllipseStroke = Frozen(AesthetixOverlayPalette.Highlight(AesthetixOverlayPalette.GetColour(AesthetixOverlay.DrillCircles)));
        private Brush _selectedLayerFill = Frozen(Translucent(AesthetixOverlayPalette.Highlight(AesthetixOverlayPalette.GetColour(AesthetixOverlay.DrillCircles))));
        /// <summary>
        /// Set by every kind of press that starts a drag and cleared only in ImageMouseUp; while it
        /// is set, hover cursors and edge hits are switched off.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Circle being laid down edge to edge; ImageMouseUp removes it when its image radius is
        /// still under _minCircleRadius.
        /// </summary>
        private CircleModel? _currentCircle;
        private CircleModel? _draggedCircle;
        private LayerModel? _draggedRayLayer;
        /// <summary>
        /// Pointer-to-centre offset captured at press time, so a single moved circle does not jump
        /// to the pointer.
        /// </summary>
        private Point _dragOffset;
        /// <summary>
        /// For a centre-locked move, each circle paired with its own canvas offset from the
        /// pointer, so all circles move together and keep their relative positions.
        /// </summary>
        private List<(CircleModel circle, double offsetX, double offsetY)>? _dragOffsets;
        [ObservableProperty]
        private ObservableCollection<UIElement> _elements = [];
        [ObservableProperty]
        private ObservableCollection<CircleModel> _circles = [];
        /// <summary>
        /// Canvas distance from a circle's outline that still counts as a hit on that outline.
        /// </summary>
        private const double _edgeTolerance = 2;
        /// <summary>
        /// Measured in image pixels: it is compared against ImageRadius and divided by the
        /// image-per-canvas scale before it is used on the canvas.
        /// </summary>
        private const double _minCircleRadius = 20;
        [ObservableProperty]
        private ObservableCollection<LayerModel> _layers = [];
        /// <summary>
        /// Holds CircleModel and LayerModel objects interleaved, largest circle first, for the
        /// table view.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<object> _boreRows = [];
        [ObservableProperty]
        private string _userComment = string.Empty;
        [ObservableProperty]
        private bool _isCenterLockedEnabled;
        [ObservableProperty]
        private CircleModel? _selectedCircle;
        [ObservableProperty]
        private LayerModel? _selectedLayer;
        /// <summary>
        /// Mirrors whichever of SelectedCircle and SelectedLayer is set; OnSelectedRowChanged
        /// writes both of them back from it.
        /// </summary>
        [ObservableProperty]
        private object? _selectedRow;
        /// <summary>
        /// Name of the pressed corner node, such as "TopLeftNode"; the resize branch of
        /// ImageMouseMove switches on it.
        /// </summary>
        private string? _activeResizeNode;
        private CircleModel? _resizingCircle;
        /// <summary>
        /// Joined with a layer's index to name its ray line; RayIndex parses the index back out of
        /// the name.
        /// </summary>
        private const string LayerRayPrefix = "LayerRay_";
        private const string LayerRayHandlePrefix = "LayerRayHandle_";
        [ObservableProperty]
        private double _drawingCanvasWidth;
        [ObservableProperty]
        private double _drawingCanvasHeight;
        [ObservableProperty]
        private double _drawingCanvasZoom;
        [ObservableProperty]
        private bool _isAddCircleToolActive = true;
        /// <summary>
        /// Drill angles are stored as floats, so preset matching compares them within this
        /// tolerance instead of testing for equality.
        /// </summary>
        private const float DrillAngleMatchTolerance = 0.001f;

        public override bool IsMeasureVisible => false;
        public override bool IsLeftPanelVisible => true;
        public override bool IsRightPanelVisible => true;

        /// <summary>
        /// Needs at least two circles and every layer valid; when no drill angle is known Layers
        /// stays empty, All returns true, and two circles are enough. UpdateLayers raises the
        /// change notification.
        /// </summary>
        public bool HasValidCircles => Circles.Count >= 2 && Layers.All(l => l.IsValid);

        /// <summary>
        /// Overlays other than the drill circles are ignored; otherwise all three brushes are
        /// rebuilt from the palette colour and everything is redrawn with them.
        /// </summary>
        private void OverlayColourChanged(object? sender, AesthetixOverlay overlay)
        {
            if (overlay != AesthetixOverlay.DrillCircles) return;
            var colour = AesthetixOverlayPalette.GetColour(AesthetixOverlay.DrillCircles);
            var highlight = AesthetixOverlayPalette.Highlight(colour);
            _ellipseStroke = Frozen(colour);
            _selectedEllipseStroke = Frozen(highlight);
            _selectedLayerFill = Frozen(Translucent(highlight));
            RedrawAllCircles();
        }

        // Takes over the user's saved line colour while the palette still holds its default.
        private static void AdoptColourChosenBeforeThePicker(User user)
        {
            // A saved Red colour is not adopted, and neither is any saved colour once the palette
            // has already moved away from its default.
            if (user.BoringThicknessLineColour == OverlayLineColour.Red
                || AesthetixOverlayPalette.GetColour(AesthetixOverlay.DrillCircles)
                != AesthetixOverlayPalette.Default(AesthetixOverlay.DrillCircles)) return;
            // Only a solid brush yields a single colour to copy, so any other kind of brush leaves
            // the palette unchanged.
            if (OverlayLinePalette.GetBrush(user.BoringThicknessLineColour) is SolidColorBrush brush)
                AesthetixOverlayPalette.SetColour(AesthetixOverlay.DrillCircles, brush.Color);
        }

        /// <summary>
        /// Keeps the colour's RGB channels and replaces only the alpha.
        /// </summary>
        private static Color Translucent(Color colour) => Color.FromArgb(LayerFillAlpha, colour.R, colour.G, colour.B);

        /// <summary>
        /// A frozen Freezable cannot be changed and can be shared across threads, so one brush can
        /// be reused by every overlay element.
        /// </summary>
        private static Brush Frozen(Color colour)
        {
            var brush = new SolidColorBrush(colour);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The centre lock is read from the user before anything else, and the saved colour is
        /// adopted before the brushes are built, so the first brushes show it. The collection
        /// subscription makes every add, remove or clear run UpdateLayers. The preset matching the
        /// device's parameters is selected last, without applying it.
        /// </summary>
        public BoringThicknessModuleViewModel(IDialogService dialogService)
            : base(UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser, Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.BoringThickness)))
        {
            _dialogService = dialogService;

            if (UserService.Instance.CurrentUser != null)
            {
                IsCenterLockedEnabled = UserService.Instance.CurrentUser.BoringThicknessCenterLock;
                AdoptColourChosenBeforeThePicker(UserService.Instance.CurrentUser);
            }
            // Builds the three frozen brushes from the palette's current colour; with no circles
            // yet, the redraw it triggers has nothing to draw.
            OverlayColourChanged(null, AesthetixOverlay.DrillCircles);

            // Covers adds, removes and clears; moves and resizes reach UpdateLayers through
            // CircleModel_PropertyChanged instead.
            Circles.CollectionChanged += (s, e) => UpdateLayers();
            FillMissingParametersWithDefaults();
            SelectPresetWithoutApplying(FindPresetMatchingDevice());
        }

        /// <summary>
        /// Returns null when the device has no boring-thickness parameters or when no preset
        /// matches them.
        /// </summary>
        private AesthetixParameterPreset? FindPresetMatchingDevice()
        {
            var drill = AesthetixDevice?.BoringThicknessParameters;
            if (drill == null) return null;

            // Returns a preset's boring-thickness parameters, or null when the preset or its
            // parameters are missing.
            BoringThicknessParameters? S(AesthetixParameterPreset? p) => p?.Parameters?.BoringThicknessParameters;

            // Takes the first preset whose drill angle lies within 0.001 of the device's and whose
            // Inverted flag is the same; a device angle of 30 matches 30.0005 but not 30.002.
            return Presets.FirstOrDefault(p =>
                S(p) is { } a
                && Math.Abs(a.DrillAngle - drill.DrillAngle) < DrillAngleMatchTolerance
                && a.Inverted == drill.Inverted);
        }

        #region Parameter-Presets
        [RelayCommand]
        [LogCommand]
        private async Task CreatePreset()
        {
            // A cancelled prompt and a blank name are handled alike: a warning is shown and
            // nothing is saved.
            var nameResult = _dialogService.Prompt(
                window_title: "LOC_Preset_Wizard",
                message: "LOC_Preset_Name_Entry_Prompt"
            );

            if (nameResult == null || string.IsNullOrWhiteSpace(nameResult))
            {
                _dialogService.ShowMessageBox("LOC_Warning", "LOC_Name_Needed");
                return;
            }

            // The description is optional; a null answer is stored as an empty string.
            var description = _dialogService.Prompt(
                "LOC_Preset_Wizard",
                "LOC_Preset_Description_Entry_Prompt",
                ""
            );

            // Check duplicate name
            if (Presets?.Any(p => string.Equals(p.Name, nameResult, StringComparison.OrdinalIgnoreCase)) == true)
            {
                // The name test ignores case, so "Default" is refused when "default" already
                // exists; this check only runs after both prompts have been answered.
                _dialogService.ShowMessageBox("LOC_Preset_Exists", "LOC_Preset_Exists_Message", nameResult, MessageIcons.Warning);
                return;
            }
            // Snapshots the device's current parameters, which may be null, as the preset's
            // content.
            var parameters = new MeasurementParametersJsonData
            {
                BoringThicknessParameters = AesthetixDevice?.BoringThicknessParameters
            };
            await CreatePresetAsync(nameResult, description ?? string.Empty, parameters);
        }

        [RelayCommand]
        [LogCommand]
        private async Task SavePreset()
        {
            // Overwrites the selected preset, found by its name, with the device's current
            // parameters; with no preset selected it does nothing.
            if (CurrentPreset == null) return;

            var presetName = CurrentPreset.Name;
            var parameters = new MeasurementParametersJsonData
            {
                BoringThicknessParameters = AesthetixDevice?.BoringThicknessParameters
            };
            await UpdatePresetAsync(presetName, parameters);
        }

        [RelayCommand]
        [LogCommand]
        private async Task DeletePreset()
        {
            if (CurrentPreset == null) return;

            var presetName = CurrentPreset.Name;
            // Deletion only goes ahead after the user confirms.
            if (!_dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Confirm_Preset_Deletion", presetName, MessageIcons.Warning))
                return;

            await DeletePresetAsync(presetName);
        }

        /// <summary>
        /// Returns silently when there is no current user or configured module. The new preset
        /// starts at version 1, unlocked, with its parameters stored as JSON. After saving, the
        /// presets are reloaded and the list is rebuilt from the reloaded module.
        /// </summary>
        private async Task CreatePresetAsync(string presetName, string description, MeasurementParametersJsonData parameters)
        {
            var user = UserService.Instance.CurrentUser;
            var module = CurrentUserConfiguredModule?.Module;
            if (user == null || module == null) return;

            var newPreset = new AesthetixParameterPresetDto
            {
                Name = presetName,
                Version = 1,
                Description = description,
                IsLocked = false,
                ParametersJson = JsonConvert.SerializeObject(parameters)
            };
            var parameterService = Ioc.Resolve<IAesthetixParameterService>();
            await parameterService.SaveParameterPresetAsync(user.Id, module.Guid, newPreset);

            // Reload so the list shows the stored presets
            await UserService.Instance.LoadModulePresets();
            // Throws when the reloaded user configuration no longer contains this module.
            CurrentUserConfiguredModule = UserService.GetUserConfigAesthetixModuleByModule(user, module) ?? throw new InvalidOperationException();
            Presets = new ObservableCollection<AesthetixParameterPreset>(CurrentUserConfiguredModule.ParameterPresets);
            // Selects the new preset by exact name without pushing its parameters to the device.
            SelectPresetWithoutApplying(Presets.FirstOrDefault(p => p.Name == presetName));

            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Added", "LOC_Preset_Added_Successful", new object[] { presetName }));
        }

        /// <summary>
        /// Reads the stored presets again instead of using the in-memory list. The name match is
        /// exact and case-sensitive; an unknown name returns without saving and without a toast.
        /// </summary>
        private async Task UpdatePresetAsync(string presetName, MeasurementParametersJsonData updatedParameters)
        {
            var user = UserService.Instance.CurrentUser;
            var module = CurrentUserConfiguredModule?.Module;
            if (user == null || module == null) return;

            var parameterService = Ioc.Resolve<IAesthetixParameterService>();
            var storedPresets = await parameterService.GetParameterPresetsAsync(user.Id, module.Guid);
            var existing = storedPresets.FirstOrDefault(p => p.Name == presetName);
            if (existing == null) return;

            // Only the parameter JSON changes; the stored name, description and version are kept
            // as they were.
            existing.ParametersJson = JsonConvert.SerializeObject(updatedParameters);
            await parameterService.SaveParameterPresetAsync(user.Id, module.Guid, existing);

            // Reload so the list shows the stored presets
            await UserService.Instance.LoadModulePresets();
            CurrentUserConfiguredModule = UserService.GetUserConfigAesthetixModuleByModule(user, module) ?? throw new InvalidOperationException();
            Presets = new ObservableCollection<AesthetixParameterPreset>(CurrentUserConfiguredModule.ParameterPresets);
            SelectPresetWithoutApplying(Presets.FirstOrDefault(p => p.Name == existing.Name));

            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Updated", "LOC_Preset_Updated_Successful", new object[] { presetName }));
        }

        /// <summary>
        /// After the delete, the selection goes to whichever preset matches the device's current
        /// parameters, which can be none.
        /// </summary>
        private async Task DeletePresetAsync(string presetName)
        {
            var user = UserService.Instance.CurrentUser;
            var module = CurrentUserConfiguredModule?.Module;
            if (user == null || module == null) return;

            await Ioc.Resolve<IAesthetixParameterService>().DeleteParameterPresetAsync(user.Id, module.Guid, presetName);

            // Reload so the list shows the stored presets
            await UserService.Instance.LoadModulePresets();
            CurrentUserConfiguredModule = UserService.GetUserConfigAesthetixModuleByModule(user, module) ?? throw new InvalidOperationException();
            Presets = new ObservableCollection<AesthetixParameterPreset>(CurrentUserConfiguredModule.ParameterPresets);
            // The deleted preset is gone, so the selection cannot stay on it.
            SelectPresetWithoutApplying(FindPresetMatchingDevice());

            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Deleted", "LOC_Preset_Delete_Successful", new object[] { presetName }));
        }
        #endregion
        [RelayCommand]
        [LogCommand]
        private async Task AutoCircleDetection()
        {
            //auto circle isn't needed, keep this option to make the boringThickness tool similar to other aesthetix tools.
            if (AesthetixDevice?.BoringThicknessParameters?.DrillAngle is null) return;
            if (CurrentUserConfiguredModule is null) return;

            // Marks the device busy and pushes the current parameters before the preview
            // measurement runs on a worker thread.
            AesthetixDevice.DeviceBusy = true;
            SetMeasurementParameters();

            await AsyncHelper.RunInThread(async () => await Take_A_Preview_Measurement(AesthetixDevice, CurrentUserConfiguredModule));
            // The preview's composite result is discarded; only the device's last result below
            // supplies the circles.
            PreviewResult = null;


            var lastResult = AesthetixDevice.Communications.LastAesthetixResult;
            if (lastResult is not null)
            {
                var drillData = lastResult.DrillData;
                // Circles are replaced only when drill data, layer depths, circles and the drill
                // image are all present; otherwise the existing circles stay.
                if (drillData is not null && drillData.LayerDepths is not null && drillData.Circles is not null && lastResult.DrillImage is not null)
                {
                    var centerX = drillData.Circles.CenterX;
                    var centerY = drillData.Circles.CenterY;
                    var radii = drillData.Circles.Radius;

                    // Clearing Circles triggers UpdateLayers, and clearing Elements removes every
                    // overlay, including rays, handles and the bounding box.
                    Circles.Clear();
                    Elements.Clear();

                    // The Y-centre and radius lists are indexed in step with the X-centre list, so
                    // they must be at least as long.
                    for (int i = 0; i < centerX.Count; i++)
                    {
                        double cx = centerX[i];
                        double cy = centerY[i];
                        if (IsCenterLockedEnabled && i > 0) //if center-lock is enabled, all circles are concentric then there will be no need to calculate center for each circle other than the outer one.
                        {
                            cx = centerX[0];
                            cy = centerY[0];
                        }

                        // Model ImageCenter coordinates (full resolution)
                        var circle = new CircleModel
                        {
                            ImageCenterX = cx,
                            ImageCenterY = cy,
                            ImageRadius = radii[i],
                            ScaleX = DrawingCanvasWidth / lastResult.DrillImage.PixelWidth,
                            ScaleY = DrawingCanvasHeight / lastResult.DrillImage.PixelHeight,
                            Order = i + 1,
                            MillimetersPerPixel = AesthetixDevice.AspecMillimetersPerPixel
                        };

                        // Subscribing lets later moves and resizes redraw this circle and
                        // recompute layers.
                        circle.PropertyChanged += CircleModel_PropertyChanged;
                        // Each add triggers UpdateLayers, so layers are recomputed as every
                        // detected circle arrives.
                        Circles.Add(circle);

                        OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                            circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                            _ellipseStroke);
                    }
                }
            }
        }

        [RelayCommand]
        [LogCommand]
        private void ClearCircles()
        {
            // The clear triggers UpdateLayers, which drops every layer; clearing Elements removes
            // all overlays.
            Circles.Clear();
            Elements.Clear();
        }

        [RelayCommand]
        [LogCommand]
        private async Task TakeMeasurement()
        {
            // Each guard returns without a message: no drill angle, no configured module, no
            // current user, or fewer than two circles. The device is configured for the module
            // before the circle-count check.
            if (AesthetixDevice?.BoringThicknessParameters?.DrillAngle is null) return;
            if (CurrentUserConfiguredModule is null) return;
            SetMeasurementParameters();

            if (UserService.Instance.CurrentUser is null)
                return;

            AesthetixDevice.ConfigureDeviceForModule(CurrentUserConfiguredModule);

            // Thickness needs at least one layer, and a layer needs two circles.
            if (Circles.Count < 2)
                return;

            // Update Layers to match the current circles
            UpdateLayers();

            // Capture layer thicknesses
            var layerThicknesses = Layers.Select(l => l.Thickness).ToList();

            // Get Trigger payload from device (must be up to date)
            var payload = GetTriggerPayload();

            // Copy the live image for saving
            var sourceBitmap = AesthetixDevice.ImageSourceAspec;
            // Stays null when there is no live frame; the result is then saved without a drill
            // image.
            BitmapSource? imageForSave = null;
            if (sourceBitmap != null)
            {
                // Builds a new bitmap from the current live frame and freezes it, so it is
                // immutable and can be handed across threads with the result.
                imageForSave = new WriteableBitmap(sourceBitmap);
                imageForSave.Freeze();
            }

            // Draw circles on bitmap
            var overlayBitmap = CreateCirclesBitmapSource(layerThicknesses);
            // Frozen for the same reason as the image copy: the result may be used from other
            // threads.
            overlayBitmap.Freeze();

            // Mean surface colour outside the circles
            var surfaceRgbMean = SurfaceColourSampler.SampleMeanRgb(
                imageForSave, Circles.Select(c => new SurfaceColourSampler.ExclusionCircle(
                    c.ImageCenterX, c.ImageCenterY, c.ImageRadius)).ToList());

            PreviewResult = new AesthetixCompositeResult
            {
                ModuleId = AesthetixDevice.CurrentModule?.Guid.ToString(),
                SourceId = Guid.NewGuid().ToString().Replace("-", ""),
                Batch = payload.BatchName,
                DrillImage = imageForSave,
                DrillOverlayImage = overlayBitmap,
                SurfaceRgbMean = surfaceRgbMean,
                DrillData = new DrillData
                {
                    LayerDepths = layerThicknesses,
                    LayerAngles = Layers.Select(l => l.AngleDegrees).ToList(),
                    DrillAngle = AesthetixDevice.BoringThicknessParameters.DrillAngle
                },
                UserComments = string.IsNullOrWhiteSpace(UserComment) ? null : UserComment.Trim()
            };


            AcceptMeasurement();
            // The comment is cleared after the result is accepted, so the next measurement starts
            // empty.
            UserComment = string.Empty;
            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Added", "LOC_Measurement_Added_Successful"));
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToMeasurementView()
        {
            // Each check returns without changing the view: a missing licence, no connected
            // instrument, or a busy instrument.
            if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.BoringThickness)))
                return;

            if (!IsInstrumentConnected())
                return;

            if (IsInstrumentBusy())
                return;

            IsPreviewVisible = true;
            IsAddCircleToolActive = true;
            // Sets a fixed integration time for the live camera before the LEDs and the view are
            // started.
            if (AesthetixDevice is not null) AesthetixDevice.AspecIntegrationTime = 50000;
            AesthetixDevice?.AllRingLedsSwitch(true);
            if (AesthetixDevice != null)
            {
                AesthetixDevice.FpsUpdateTimer.Start();
                AesthetixDevice.IsAspecCameraRunning = true;
                AesthetixDevice.LiveViewState = true;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void NavigateToTableView()
        {
            // Switch the live view, camera and LEDs off again
            if (AesthetixDevice is { IsHardwareConnected: true })
            {
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
            }
            IsPreviewVisible = false;
        }

        [RelayCommand]
        [LogCommand]
        private void ToggleInverted()
        {
            // Runs the same device command as SetMeasurementParameters; nothing in this class is
            // toggled.
            AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
        }

        [RelayCommand]
        [LogCommand]
        private void SetMeasurementParameters()
        {
            AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
        }

        [RelayCommand]
        [LogCommand]
        private void ToggleAddCircleTool()
        {
            IsAddCircleToolActive = !IsAddCircleToolActive;
        }

        [RelayCommand]
        [LogCommand]
        private void ImageMouseDown(MouseEventArgsWithParameter args)
        {
            // Press priority: a node of the selected circle, then a ray handle, then a circle
            // outline, then layer picking when the add tool is off, and finally drawing a new
            // circle.
            if (AesthetixDevice?.ImageSourceAspec == null)
                return;

            var e = args.MouseEventArgs;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            if (args.CommandParameter is not Canvas canvas)
                return;

            // Positions are in canvas coordinates, not image pixels.
            var mousePoint = e.GetPosition(canvas);

            if (DoNodeActions(mousePoint, canvas))
                return;

            // A ray handle (end point) drags that layer's rotation.
            if (OverlayFactory.HitTestHandle(Elements, mousePoint, DrawingCanvasZoom, LayerRayHandlePrefix) is { } rayHandle
                && LayerFromHandle(rayHandle) is { } toRotate)
            {
                // Rotating a ray also selects its layer; the angle itself changes in
                // ImageMouseMove.
                _draggedRayLayer = toRotate;
                SelectedLayer = toRotate;
                _isDragging = true;
                // Capturing the mouse keeps move and up events coming even when the pointer leaves
                // the canvas.
                canvas.CaptureMouse();
                return;
            }

            // When outlines overlap, the circle with the highest Order wins. A hit is within 2
            // canvas units of the outline: for centre (100,100) and radius 50, a click at
            // (151,100) is 1 away and hits, while one at (153,100) is 3 away and misses.
            var hitCircle = Circles.OrderByDescending(c => c.Order)
                .FirstOrDefault(c =>
                {
                    double dx = mousePoint.X - c.CanvasCenterX;
                    double dy = mousePoint.Y - c.CanvasCenterY;
                    return Math.Abs(Math.Sqrt(dx * dx + dy * dy) - c.CanvasRadius) <= _edgeTolerance;
                });

            if (hitCircle != null)
            {
                // Selection alone starts no drag; moving or resizing needs a press on one of the
                // selected circle's nodes.
                SelectedCircle = hitCircle;
                return;
            }

            // Not editing - only the circle tool lays down a new one, so otherwise pick the layer.
            if (!IsAddCircleToolActive)
            {
                if (HitTestLayer(mousePoint) is { } hit)
                    SelectedLayer = hit;
                else
                    SelectedRow = null;
                return;
            }

            // With the centre lock on, a single click adds a finished circle around the first
            // circle's centre; otherwise the press starts an edge-to-edge drag.
            if (IsCenterLockedEnabled && Circles.Count >= 1)
            {
                CreateCircleUsingRadius(mousePoint, Circles[0]);
            }
            else
            {
                CreateCircleEdgeToEdge(mousePoint);
            }
            canvas.CaptureMouse();
        }

        [RelayCommand]
        [LogCommand]
        private void ImageMouseMove(MouseEventArgsWithParameter args)
        {
            // Branch order while dragging: resize, then ray rotation, then move. Without a drag,
            // only an edge-to-edge circle in progress is updated.
            if (AesthetixDevice?.ImageSourceAspec == null)
                return;

            var e = args.MouseEventArgs;
            if (args.CommandParameter is not Canvas canvas)
                return;

            var mousePoint = e.GetPosition(canvas);

            if (_isDragging)
            {
                if (_activeResizeNode != null && _resizingCircle != null)
                {
                    // Image pixels per canvas unit, taken from the width and used for both axes
                    // and for the radius.
                    double scale = ((BitmapSource)AesthetixDevice.ImageSourceAspec!).PixelWidth / DrawingCanvasWidth;

                    double cx = _resizingCircle.CanvasCenterX;
                    double cy = _resizingCircle.CanvasCenterY;
                    double r = _resizingCircle.CanvasRadius;

                    // The circle's bounding square on the canvas; the pressed corner moves two of
                    // its edges to the pointer and the opposite edges stay put.
                    double left = cx - r, top = cy - r, right = cx + r, bottom = cy + r;

                    switch (_activeResizeNode)
                    {
                        case "TopLeftNode":
                            left = mousePoint.X; top = mousePoint.Y;
                            break;
                        case "TopRightNode":
                            right = mousePoint.X; top = mousePoint.Y;
                            break;
                        case "BottomLeftNode":
                            left = mousePoint.X; bottom = mousePoint.Y;
                            break;
                        case "BottomRightNode":
                            right = mousePoint.X; bottom = mousePoint.Y;
                            break;
                    }

                    // Smallest allowed box side, in canvas units. With a 1600-pixel image on an
                    // 800-wide canvas, scale is 2 and the side is 10, which halves to a radius of
                    // 5 canvas units, or 10 image pixels.
                    double minCanvasSize = _minCircleRadius / scale;
                    // Widths are taken as absolute values, so a corner dragged past the opposite
                    // edge gives a positive size; only a box that is too small has its dragged
                    // edge pushed out.
                    if (Math.Abs(right - left) < minCanvasSize)
                    {
                        if (_activeResizeNode.Contains("Left")) left = right - minCanvasSize;
                        else right = left + minCanvasSize;
                    }
                    if (Math.Abs(bottom - top) < minCanvasSize)
                    {
                        if (_activeResizeNode.Contains("Top")) top = bottom - minCanvasSize;
                        else bottom = top + minCanvasSize;
                    }

                    // Take the smaller chord so the new circle fits inside its own bounding box.
                    double newCanvasRadius = Math.Min(Math.Abs(right - left), Math.Abs(bottom - top)) / 2.0;

                    // Only the radius changes and the centre stays fixed, so the circle grows or
                    // shrinks around its own centre rather than following the box.
                    _resizingCircle.ImageRadius = newCanvasRadius * scale;

                    OverlayFactory.DrawOrUpdateCircle($"Circle_{_resizingCircle.Order}", Elements,
                                        _resizingCircle.CanvasCenterX, _resizingCircle.CanvasCenterY, _resizingCircle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                        _resizingCircle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);

                    // The bounding box is redrawn around the circle as it now is, a square of side
                    // 2r, not around the box the pointer traced.
                    double previewLeft = _resizingCircle.CanvasCenterX - _resizingCircle.CanvasRadius;
                    double previewTop = _resizingCircle.CanvasCenterY - _resizingCircle.CanvasRadius;
                    double previewSize = _resizingCircle.CanvasRadius * 2;
                    OverlayFactory.DrawBoundingBoxAndNodes(Elements, previewLeft, previewTop, previewSize, previewSize, DrawingCanvasZoom, _minCircleRadius, _selectedEllipseStroke, _selectedEllipseStroke);
                    return;
                }

                if (_draggedRayLayer != null)
                {
                    // Without an inner circle the layer has no ray origin, and the drag has no
                    // effect.
                    var inner = _draggedRayLayer.InnerCircle;
                    if (inner != null)
                    {
                        // Angle from the inner centre to the pointer, in degrees from -180 to 180.
                        // Canvas Y grows downward, so a pointer straight to the right gives 0 and
                        // one straight below gives 90.
                        _draggedRayLayer.AngleDegrees = Math.Atan2(mousePoint.Y - inner.CanvasCenterY, mousePoint.X - inner.CanvasCenterX) * 180.0 / Math.PI;
                        // Recomputes every layer's thickness along the new angle and redraws the
                        // rays.
                        UpdateLayers();
                    }
                    return;
                }

                if (_draggedCircle != null || (_dragOffsets != null && IsCenterLockedEnabled))
                {
                    // Image pixels per canvas unit on each axis, for turning the new canvas centre
                    // into image coordinates.
                    double imgWidth = ((BitmapSource)AesthetixDevice.ImageSourceAspec!).PixelWidth;
                    double imgHeight = ((BitmapSource)AesthetixDevice.ImageSourceAspec!).PixelHeight;
                    double scaleX = imgWidth / DrawingCanvasWidth;
                    double scaleY = imgHeight / DrawingCanvasHeight;

                    // Each circle is placed at the pointer minus its own stored offset, so a
                    // centre-locked group keeps its shape and common centre.
                    if (IsCenterLockedEnabled && _dragOffsets != null)
                    {
                        foreach (var (circle, offsetX, offsetY) in _dragOffsets)
                        {
                            double newCenterX = mousePoint.X - offsetX;
                            double newCenterY = mousePoint.Y - offsetY;

                            circle.ImageCenterX = newCenterX * scaleX;
                            circle.ImageCenterY = newCenterY * scaleY;

                            OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                                circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                                circle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);
                        }

                        if (SelectedCircle != null)
                        {
                            double left = SelectedCircle.CanvasCenterX - SelectedCircle.CanvasRadius;
                            double top = SelectedCircle.CanvasCenterY - SelectedCircle.CanvasRadius;
                            double size = SelectedCircle.CanvasRadius * 2;
                            OverlayFactory.DrawBoundingBoxAndNodes(Elements, left, top, size, size, DrawingCanvasZoom, _minCircleRadius, _selectedEllipseStroke, _selectedEllipseStroke);
                        }
                    }
                    else if (_draggedCircle != null)
                    {
                        // Subtracting the press offset keeps the point that was grabbed under the
                        // pointer.
                        double newCenterX = mousePoint.X - _dragOffset.X;
                        double newCenterY = mousePoint.Y - _dragOffset.Y;

                        _draggedCircle.ImageCenterX = newCenterX * scaleX;
                        _draggedCircle.ImageCenterY = newCenterY * scaleY;

                        OverlayFactory.DrawOrUpdateCircle($"Circle_{_draggedCircle.Order}", Elements,
                                            _draggedCircle.CanvasCenterX, _draggedCircle.CanvasCenterY, _draggedCircle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                            _draggedCircle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);

                        double left = _draggedCircle.CanvasCenterX - _draggedCircle.CanvasRadius;
                        double top = _draggedCircle.CanvasCenterY - _draggedCircle.CanvasRadius;
                        double size = _draggedCircle.CanvasRadius * 2;
                        OverlayFactory.DrawBoundingBoxAndNodes(Elements, left, top, size, size, DrawingCanvasZoom, _minCircleRadius, _selectedEllipseStroke, _selectedEllipseStroke);
                    }
                    return;
                }
            }

            // Add mode: the new circle spans from the start point to the pointer.
            if (!_isDragging || _currentCircle == null)
                return;

            // The drag spans a diameter. From (100,100) to (160,180) the centre is (130,140) and
            // the radius is half of 100, so 50; with an image-per-canvas scale of 2 that is an
            // image radius of 100.
            double centerX = (_ellipseStartPoint.X + mousePoint.X) / 2.0;
            double centerY = (_ellipseStartPoint.Y + mousePoint.Y) / 2.0;
            double dx = mousePoint.X - _ellipseStartPoint.X;
            double dy = mousePoint.Y - _ellipseStartPoint.Y;
            double radius = Math.Sqrt(dx * dx + dy * dy) / 2.0;

            double imageWidth = ((BitmapSource)AesthetixDevice.ImageSourceAspec).PixelWidth;
            double imageHeight = ((BitmapSource)AesthetixDevice.ImageSourceAspec).PixelHeight;
            double imageScaleX = imageWidth / DrawingCanvasWidth;
            double imageScaleY = imageHeight / DrawingCanvasHeight;

            _currentCircle.ImageCenterX = centerX * imageScaleX;
            _currentCircle.ImageCenterY = centerY * imageScaleY;
            // The radius is converted with the horizontal scale only.
            _currentCircle.ImageRadius = radius * imageScaleX;
            // The scale is set here because the circle was created without one at press time.
            _currentCircle.MillimetersPerPixel = AesthetixDevice.AspecMillimetersPerPixel;

            // Below the minimum size the preview is transparent, so a circle that ImageMouseUp
            // would discard never shows.
            var preview = _currentCircle.ImageRadius < _minCircleRadius ? Brushes.Transparent : _ellipseStroke;
            OverlayFactory.DrawOrUpdateCircle($"Circle_{_currentCircle.Order}", Elements,
                                _currentCircle.CanvasCenterX, _currentCircle.CanvasCenterY, _currentCircle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                preview);
        }

        [RelayCommand]
        [LogCommand]
        private void ImageMouseUp(MouseEventArgsWithParameter args)
        {
            // Capture is released on every release, whether or not a drag was running.
            if (args.CommandParameter is Canvas canvas)
            {
                canvas.ReleaseMouseCapture();
            }

            if (_isDragging)
            {
                // When no circle is being drawn the lifted comparison is false, so only an
                // edge-to-edge circle under 20 image pixels is removed.
                if (_currentCircle?.ImageRadius < _minCircleRadius)
                {
                    RemoveCircle(_currentCircle);
                }

                // Every drag field is reset together, so the next press starts from a clean state
                // whatever mode was active.
                _isDragging = false;
                _dragOffsets = null;
                _currentCircle = null;
                _draggedCircle = null;
                _draggedRayLayer = null;
                _activeResizeNode = null;
                _resizingCircle = null;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void RemoveCircle(CircleModel circle)
        {
            // Clearing the selection first lets OnSelectedCircleChanged remove the bounding box
            // while the circle's name still matches its Order.
            if (circle == SelectedCircle)
                SelectedCircle = null;

            circle.PropertyChanged -= CircleModel_PropertyChanged;

            // The circle must be in Circles: its index is where renumbering starts, and the Remove
            // triggers UpdateLayers.
            int index = Circles.IndexOf(circle);
            Circles.Remove(circle);

            string ellipseName = $"Circle_{circle.Order}";

            var ellipse = Elements
                .OfType<Ellipse>()
                .FirstOrDefault(e => e.Name == ellipseName);

            if (ellipse != null)
            {
                Elements.Remove(ellipse);
            }

            // Circles after the removed one move up one place. Removing the second of three
            // renames "Circle_3" to "Circle_2" and gives that circle Order 2.
            UpdateCircleOrdersAndEllipseNames(index);
        }

        // -----------------------
        // HELPER METHODS
        // -----------------------

        public Cursor? GetHoverCursor(Point mousePoint)
        {
            // Null leaves the default cursor. No cursor is offered while dragging, and nodes are
            // only tested while a circle is selected, since only then do they exist.
            if (_isDragging) return null;

            if (SelectedCircle != null)
            {
                var node = OverlayFactory.HitTestNode(Elements, mousePoint, DrawingCanvasZoom);
                if (node != null)
                {
                    return node.Cursor;
                }
            }

            if (OverlayFactory.HitTestHandle(Elements, mousePoint, DrawingCanvasZoom, LayerRayHandlePrefix) is { } rayHandle)
            {
                return rayHandle.Cursor;
            }

            // Falls back to a hand over any circle outline within the edge tolerance.
            return IsMouseNearCircleEdge(mousePoint) ? Cursors.Hand : null;
        }

        private bool IsMouseNearCircleEdge(Point mousePoint)
        {
            if (_isDragging)
                return false;

            return Circles.Any(c =>
            {
                double dx = mousePoint.X - c.CanvasCenterX;
                double dy = mousePoint.Y - c.CanvasCenterY;
                return Math.Abs(Math.Sqrt(dx * dx + dy * dy) - c.CanvasRadius) <= _edgeTolerance;
            });
        }
        /// <summary>
        /// Moves every circle's centre onto the given circle's centre, keeps all radii, and then
        /// redraws each circle with its selection brush.
        /// </summary>
        private void CenterAllCircles(CircleModel centerCircle)
        {
            double centerX = centerCircle.ImageCenterX;
            double centerY = centerCircle.ImageCenterY;

            foreach (var circle in Circles)
            {
                circle.ImageCenterX = centerX;
                circle.ImageCenterY = centerY;
            }

            foreach (var circle in Circles)
            {
                OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                    circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    circle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);
            }
        }

        /// <summary>
        /// Handles node actions such as moving and resizing when the mouse is pressed on a node.
        /// Returns true if a node action was performed.
        /// </summary>
        private bool DoNodeActions(Point mousePoint, Canvas canvas)
        {
            if (SelectedCircle == null)
                return false;

            var hitEllipse = OverlayFactory.HitTestNode(Elements, mousePoint, DrawingCanvasZoom);

            if (hitEllipse != null)
            {
                // With the centre lock on, the move node drags every circle at once through the
                // per-circle offsets; without it, only the selected circle moves.
                if (hitEllipse.Name == "MoveNode")
                {
                    if (IsCenterLockedEnabled)
                    {
                        _dragOffsets = Circles.Select(c => (c,
                            mousePoint.X - c.CanvasCenterX,
                            mousePoint.Y - c.CanvasCenterY)).ToList();
                    }
                    else
                    {
                        _draggedCircle = SelectedCircle;
                        _dragOffset = new Point(mousePoint.X - SelectedCircle.CanvasCenterX, mousePoint.Y - SelectedCircle.CanvasCenterY);
                    }
                }
                else
                {
                    // Any node other than the move node is taken to be a resize corner, and its
                    // name picks which edges follow the pointer.
                    _activeResizeNode = hitEllipse.Name;
                    _resizingCircle = SelectedCircle;
                }

                _isDragging = true;
                canvas.CaptureMouse();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a finished circle around centerCircle's centre whose radius is the image distance
        /// to the click. On an 800×600 canvas showing a 1600×1200 image, a click at (450,300) maps
        /// to (900,600); with the centre at (800,600) the radius is 100. No minimum size is applied
        /// here.
        /// </summary>
        private void CreateCircleUsingRadius(Point mousePoint, CircleModel centerCircle)
        {
            if (AesthetixDevice is { ImageSourceAspec: not null })
            {
                double imageWidth = AesthetixDevice.ImageSourceAspec!.PixelWidth;
                double imageHeight = AesthetixDevice.ImageSourceAspec!.PixelHeight;

                double centerX = centerCircle.ImageCenterX;
                double centerY = centerCircle.ImageCenterY;

                // Convert clicked canvas point to image coordinates
                double clickedImageX = mousePoint.X * (imageWidth / DrawingCanvasWidth);
                double clickedImageY = mousePoint.Y * (imageHeight / DrawingCanvasHeight);

                // Radius = distance from center to clicked point
                double dx = clickedImageX - centerX;
                double dy = clickedImageY - centerY;
                double newRadius = Math.Sqrt(dx * dx + dy * dy);

                // Compute scale for model
                double scaleX = DrawingCanvasWidth / imageWidth;
                double scaleY = DrawingCanvasHeight / imageHeight;

                var newCircle = new CircleModel
                {
                    ImageCenterX = centerX,
                    ImageCenterY = centerY,
                    ImageRadius = newRadius,
                    ScaleX = scaleX,
                    ScaleY = scaleY,
                    Order = Circles.Count + 1,
                    MillimetersPerPixel = AesthetixDevice.AspecMillimetersPerPixel
                };

                newCircle.PropertyChanged += CircleModel_PropertyChanged;
                Circles.Add(newCircle);

                // Draw the new circle immediately
                OverlayFactory.DrawOrUpdateCircle($"Circle_{newCircle.Order}", Elements,
                                    newCircle.CanvasCenterX, newCircle.CanvasCenterY, newCircle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    _ellipseStroke);

                // The circle is complete at once, so no drag is left running.
                _isDragging = false;
                _currentCircle = null;
                _draggedCircle = null;
            }
        }
        private void CreateCircleEdgeToEdge(Point mousePoint)
        {
            // Start drawing a new circle
            _ellipseStartPoint = mousePoint;
            if (AesthetixDevice is { ImageSourceAspec: not null })
            {
                double imageWidth = AesthetixDevice.ImageSourceAspec!.PixelWidth;
                double imageHeight = AesthetixDevice.ImageSourceAspec!.PixelHeight;

                double startImageX = _ellipseStartPoint.X * (imageWidth / DrawingCanvasWidth);
                double startImageY = _ellipseStartPoint.Y * (imageHeight / DrawingCanvasHeight);

                double scaleX = DrawingCanvasWidth / imageWidth;
                double scaleY = DrawingCanvasHeight / imageHeight;

                // Starts with radius 0 at the press point; ImageMouseMove later sets the real
                // centre, radius and millimetres per pixel.
                _currentCircle = new CircleModel
                {
                    ImageCenterX = startImageX,
                    ImageCenterY = startImageY,
                    ImageRadius = 0,
                    ScaleX = scaleX,
                    ScaleY = scaleY,
                    Order = Circles.Count + 1,
                };

            }
            if (_currentCircle != null)
                _currentCircle.PropertyChanged += CircleModel_PropertyChanged;
            if (_currentCircle != null)
            {
                // Adding the circle at once gives it an Order and a named overlay that the drag
                // can update, and triggers UpdateLayers.
                Circles.Add(_currentCircle);
                OverlayFactory.DrawOrUpdateCircle($"Circle_{_currentCircle.Order}", Elements,
                                    _currentCircle.CanvasCenterX, _currentCircle.CanvasCenterY, _currentCircle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    _ellipseStroke);
            }

            // Dragging with no drag target selects the add-mode branch of ImageMouseMove.
            _isDragging = true;

            _draggedCircle = null;
        }

        /// <summary>
        /// Reacts only to centre and radius changes; changes to Order or DisplayIndex, which this
        /// class sets itself, are ignored. The circle is redrawn, the layers and table are
        /// recomputed, and the selected layer's fill and the rays are redrawn.
        /// </summary>
        private void CircleModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is CircleModel circle && e.PropertyName is nameof(CircleModel.ImageRadius)
                or nameof(CircleModel.ImageCenterX) or nameof(CircleModel.ImageCenterY))
            {
                OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                    circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    circle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);
                UpdateLayers();
                RedrawSelectedLayer();
            }
        }

        /// <summary>
        /// Redraws every circle with the current brushes and zoom, then the selected circle's box,
        /// the selected layer and the rays; it runs after colour, canvas size and zoom changes.
        /// </summary>
        private void RedrawAllCircles()
        {
            foreach (var circle in Circles)
            {
                OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                    circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    circle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);
            }

            if (SelectedCircle != null)
            {
                double left = SelectedCircle.CanvasCenterX - SelectedCircle.CanvasRadius;
                double top = SelectedCircle.CanvasCenterY - SelectedCircle.CanvasRadius;
                double size = SelectedCircle.CanvasRadius * 2;
                OverlayFactory.DrawBoundingBoxAndNodes(Elements, left, top, size, size, DrawingCanvasZoom, _minCircleRadius, _selectedEllipseStroke, _selectedEllipseStroke);
            }

            RedrawSelectedLayer();
        }
        /// <summary>
        /// Gives each circle from startIndex onward the Order of its list position plus one, and
        /// renames its ellipse to match.
        /// </summary>
        private void UpdateCircleOrdersAndEllipseNames(int startIndex = 0)
        {
            // Built before any renaming, so lookups find ellipses by their old names. ToDictionary
            // needs every Ellipse name in Elements, circles, nodes and handles alike, to be
            // distinct.
            var ellipseByName = Elements
                .OfType<Ellipse>()
                .ToDictionary(e => e.Name, e => e);

            for (int i = startIndex; i < Circles.Count; i++)
            {
                var circle = Circles[i];
                int oldOrder = circle.Order;
                circle.Order = i + 1;

                string oldName = $"Circle_{oldOrder}";
                string newName = $"Circle_{circle.Order}";

                if (ellipseByName.TryGetValue(oldName, out var ellipse))
                {
                    ellipse.Name = newName;
                }

                OverlayFactory.DrawOrUpdateCircle($"Circle_{circle.Order}", Elements,
                                    circle.CanvasCenterX, circle.CanvasCenterY, circle.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    circle == SelectedCircle ? _selectedEllipseStroke : _ellipseStroke);
            }
        }
        /// <summary>
        /// Draws the circles, layer rays, ray numbers and a thickness summary onto an offscreen
        /// canvas the size of the drawing canvas and renders it to a bitmap. Circles are drawn at
        /// zoom 1 with the baked thickness, so the output has the canvas's resolution rather than
        /// the camera image's.
        /// </summary>
        private BitmapSource CreateCirclesBitmapSource(List<double> thicknessList)
        {
            // Create a canvas like the original drawing area
            Canvas canvas = new Canvas
            {
                Width = DrawingCanvasWidth,
                Height = DrawingCanvasHeight,
                Background = Brushes.Transparent
            };

            // Draw each circle onto the canvas
            foreach (var circle in Circles)
            {
                var ellipse = OverlayFactory.CreateCircleElement(
                    $"Circle_{circle.Order}",
                    circle.CanvasCenterX,
                    circle.CanvasCenterY,
                    circle.CanvasRadius,
                    zoom: 1,
                    strokeThickness: BakedCircleThickness,
                    stroke: _ellipseStroke,
                    fill: null);
                canvas.Children.Add(ellipse);
            }

            var bounds = new Rect(0, 0, canvas.Width, canvas.Height);
            TextBlock? summary = null;

            // No summary is drawn when there are no thicknesses.
            if (thicknessList.Count > 0)
            {
                string summaryText = "Layers:\n";
                for (int i = 0; i < thicknessList.Count; i++)
                {
                    // A thickness of 12.3 gives the line "1: 12.30 µm"; the trailing newline of
                    // the last line is trimmed below.
                    summaryText += $"{i + 1}: {thicknessList[i]:0.00} µm\n";
                }

                double summaryX = 8;
                double summaryY = 8;
                summary = OverlayFactory.CreateLabelElement(
                    summaryText.TrimEnd(),
                    summaryX,
                    summaryY,
                    foreground: null,
                    background: null,
                    fontSize: 16,
                    opacity: 0.8,
                    padding: new Thickness(6, 4, 6, 4),
                    textAlignment: TextAlignment.Left,
                    anchor: LabelAnchor.TopLeft,
                    clampBounds: bounds.Size);
            }

            for (int i = 0; i < Layers.Count; i++)
            {
                // Layers that are invalid, or whose ray misses the outer circle, get neither a
                // line nor a number; the number i+1 matches the summary's numbering.
                if (RayEndpoints(Layers[i]) is not (var a, var b)) continue;

                canvas.Children.Add(new Line { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, Stroke = _ellipseStroke, StrokeThickness = BakedCircleThickness });

                // The layer number sits beside the middle of its ray, kept inside the image.
                var label = OverlayFactory.CreateLabelElement($"{i + 1}", 0, 0,
                    foreground: null, background: null, fontSize: 18, opacity: 0.7,
                    padding: null, textAlignment: TextAlignment.Center, anchor: LabelAnchor.Center);
                var size = label.DesiredSize;

                // along is the ray's unit direction and across is that direction turned 90
                // degrees. The label's centre sits at the ray's midpoint pushed sideways by half
                // the label height plus the line width, and half the label size is then subtracted
                // to get its top-left corner. For a ray from (100,100) to (200,100) with a 20×24
                // label and thickness 4, the corner is (140,104).
                var along = b - a;
                along.Normalize();
                var across = new Vector(-along.Y, along.X);
                var anchorPoint = a + (b - a) / 2 + across * (size.Height / 2 + BakedCircleThickness)
                                  - new Vector(size.Width / 2, size.Height / 2);

                // The clamp keeps the label inside the image. Math.Max keeps the upper bound at
                // zero or above, since Math.Clamp throws when its minimum exceeds its maximum.
                anchorPoint.X = Math.Clamp(anchorPoint.X, 0, Math.Max(0, bounds.Width - size.Width));
                anchorPoint.Y = Math.Clamp(anchorPoint.Y, 0, Math.Max(0, bounds.Height - size.Height));
                Canvas.SetLeft(label, anchorPoint.X);
                Canvas.SetTop(label, anchorPoint.Y);
                canvas.Children.Add(label);
            }

            if (summary != null)
            {
                // Added last so it draws above the rays and labels, as later Canvas children
                // render on top.
                canvas.Children.Add(summary);
            }

            // Measure and arrange the canvas so rendering is correct
            canvas.Measure(new Size(canvas.Width, canvas.Height));
            // The canvas is not part of a visual tree, so without this explicit layout pass its
            // children would have no positions.
            canvas.Arrange(new Rect(0, 0, canvas.Width, canvas.Height));

            // Render to bitmap
            var renderBitmap = new RenderTargetBitmap(
                (int)canvas.Width,
                (int)canvas.Height,
                96, 96,
                PixelFormats.Pbgra32);

            renderBitmap.Render(canvas);

            return renderBitmap;
        }
        #region LayerComputing
        private static bool IsSameHole(CircleModel outer, CircleModel inner)
        {
            // Two circles belong to the same hole when the inner centre lies inside the outer circle.
            var dx = inner.ImageCenterX - outer.ImageCenterX;
            var dy = inner.ImageCenterY - outer.ImageCenterY;
            // Outer centre (0,0) with radius 100 and inner centre (60,80): the distance is exactly
            // 100, not below 100, so they are not the same hole.
            return Math.Sqrt(dx * dx + dy * dy) < outer.ImageRadius;
        }

        // The gap between a layer's inner and outer circle in image pixels, measured along the
        // layer's ray where it reaches the outer circle, otherwise as the difference of the radii
        private static double LayerGapPixels(LayerModel layer)
        {
            // A layer missing either circle has no gap.
            if (layer is not { OuterCircle: { } outer, InnerCircle: { } inner })
                return 0.0;
            // For concentric circles with radii 150 and 100 the ray leaves the outer circle at
            // 150, so the gap is 50 pixels.
            return RayExit(inner, layer.AngleDegrees, outer) is { } exit
                ? Math.Abs(exit - inner.ImageRadius)
                : Math.Abs(outer.ImageRadius - inner.ImageRadius);
        }

        // Where a ray from the origin's centre at the given angle leaves a circle, as a distance
        // in pixels along the ray
        private static double? RayExit(CircleModel origin, double angleDegrees, CircleModel circle)
        {
            // Solves t² + 2bt + (|o|² − r²) = 0 for a unit direction, where o is the origin's
            // offset from the circle's centre.
            var theta = angleDegrees * Math.PI / 180.0;
            var cos = Math.Cos(theta);
            var sin = Math.Sin(theta);
            var ox = origin.ImageCenterX - circle.ImageCenterX;
            var oy = origin.ImageCenterY - circle.ImageCenterY;

            // |o + t·(cosθ, sinθ)| = r - the farther root, which is the crossing in front of the origin
            var b = cos * ox + sin * oy;
            // Origin (0,0), circle centre (200,0), radius 50, angle 0: b is −200 and the constant
            // term is 37500, so the discriminant is 2500 and the exit is 200 + 50 = 250.
            var discriminant = b * b - (ox * ox + oy * oy - circle.ImageRadius * circle.ImageRadius);
            if (discriminant < 0.0)
                return null;
            var exit = -b + Math.Sqrt(discriminant);
            // A negative result means the circle lies wholly behind the origin, so there is no
            // crossing ahead.
            return exit < 0.0 ? null : exit;
        }

        // The canvas points where a valid layer's ray starts on its inner circle and ends on its outer one
        private static (Point inner, Point outer)? RayEndpoints(LayerModel layer)
        {
            if (layer is not { IsValid: true, OuterCircle: { } outerCircle, InnerCircle: { } innerCircle }
                || RayExit(innerCircle, layer.AngleDegrees, outerCircle) is not { } exit)
                return null;

            // Both ends lie on one ray from the inner centre: the start at the inner radius and
            // the end at the exit distance. Image distances become canvas distances through the
            // inner circle's per-axis scales.
            var theta = layer.AngleDegrees * Math.PI / 180.0;
            var stepX = Math.Cos(theta) * innerCircle.ScaleX;
            var stepY = Math.Sin(theta) * innerCircle.ScaleY;
            var start = innerCircle.ImageRadius;

            return (new Point(innerCircle.CanvasCenterX + start * stepX, innerCircle.CanvasCenterY + start * stepY),
                    new Point(innerCircle.CanvasCenterX + exit * stepX, innerCircle.CanvasCenterY + exit * stepY));
        }

        private LayerModel? HitTestLayer(Point canvasPoint)
        {
            // Canvas distance from a point to a circle's centre.
            static double DistanceFromCentre(Point point, CircleModel circle)
            {
                double dx = point.X - circle.CanvasCenterX;
                double dy = point.Y - circle.CanvasCenterY;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // The first layer whose ring holds the point wins: within the outer radius and on or
            // beyond the inner radius.
            return Layers.FirstOrDefault(layer =>
                layer is { OuterCircle: { } outer, InnerCircle: { } inner }
                && DistanceFromCentre(canvasPoint, outer) <= outer.CanvasRadius
                && DistanceFromCentre(canvasPoint, inner) >= inner.CanvasRadius);
        }

        // Each adjacent pair of circles, largest first, is one layer.
        private void UpdateLayers()
        {
            // Sorting by radius rather than Order pairs circles by size whatever order they were
            // drawn in; the stable sort keeps equal radii in list order.
            var ordered = Circles.OrderByDescending(c => c.ImageRadius).ToList();
            var drillAngle = AesthetixDevice?.BoringThicknessParameters?.DrillAngle;
            // A drill angle is needed to compute any thickness, so without one there are no
            // layers, only circles.
            var layerCount = ordered.Count >= 2 && drillAngle.HasValue
                ? ordered.Count - 1
                : 0;

            // Layers are trimmed and extended in place, so existing LayerModel objects keep their
            // angles and any selection.
            while (Layers.Count > layerCount)
                Layers.RemoveAt(Layers.Count - 1);

            while (Layers.Count < layerCount)
                Layers.Add(new LayerModel { AngleDegrees = Layers.Count > 0 ? Layers[^1].AngleDegrees : 0.0 });

            if (layerCount > 0)
            {
                var radians = drillAngle!.Value * (Math.PI / 180.0);

                // Each gap is measured along its layer's ray and converted to micrometres through the drill angle
                double mmPerPixel = AesthetixDevice!.AspecMillimetersPerPixel;

                for (int i = 0; i < layerCount; i++)
                {
                    var layer = Layers[i];
                    layer.Index = i + 1;
                    layer.OuterCircle = ordered[i];
                    layer.InnerCircle = ordered[i + 1];
                    // A pair of circles from different holes is kept as a layer but marked
                    // invalid, with thickness 0 and no ray.
                    layer.IsValid = IsSameHole(layer.OuterCircle, layer.InnerCircle);
                    // Thickness in micrometres is the gap in pixels times tan(drill angle) times
                    // millimetres per pixel times 1000. A 50-pixel gap at 45 degrees and 0.002 mm
                    // per pixel gives 50 × 1 × 0.002 × 1000 = 100 µm.
                    layer.Thickness = layer.IsValid ? LayerGapPixels(layer) * Math.Tan(radians) * mmPerPixel * 1000.0 : 0.0;
                }
            }

            OnPropertyChanged(nameof(HasValidCircles));
            // A selected layer that was just trimmed away is no longer shown, so the selection is
            // dropped.
            if (SelectedLayer != null && !Layers.Contains(SelectedLayer))
                SelectedLayer = null;
            RebuildBoreRows(ordered);
            RedrawLayerRays();
        }

        // The table shows the circles and the layers between them together, largest circle first;
        // the rebuild keeps the selection on its row.
        private void RebuildBoreRows(List<CircleModel> orderedCircles)
        {
            // Rows alternate circle, layer, circle, ending with the smallest circle; each circle's
            // DisplayIndex becomes its size rank, starting at 1 for the largest.
            var rows = new List<object>();
            for (int i = 0; i < orderedCircles.Count; i++)
            {
                orderedCircles[i].DisplayIndex = i + 1;
                rows.Add(orderedCircles[i]);
                if (i < Layers.Count) rows.Add(Layers[i]);
            }

            // An unchanged sequence leaves BoreRows untouched, so the table is not rebuilt on
            // every drag step.
            if (rows.SequenceEqual(BoreRows)) return;

            // The selection is captured before the clear and restored afterwards if its object is
            // still a row; a circle takes precedence over a layer.
            object? previouslySelected = SelectedCircle ?? (object?)SelectedLayer;

            BoreRows.Clear();
            foreach (var row in rows) BoreRows.Add(row);

            if (previouslySelected != null && rows.Contains(previouslySelected))
                SelectedRow = previouslySelected;
        }
        /// <summary>
        /// Redraws the selected layer's annulus - its outer circle ringed round its inner one, in the
        /// highlight colour - or removes it when there is none safe to draw
        /// </summary>
        private void RedrawSelectedLayer()
        {
            var layer = SelectedLayer;
            if (layer != null && layer.IsValid && layer.OuterCircle is { } outer && layer.InnerCircle is { } inner)
                OverlayFactory.DrawOrUpdateAnnulus(
                    Elements,
                    outer.CanvasCenterX, outer.CanvasCenterY, outer.CanvasRadius,
                    inner.CanvasCenterX, inner.CanvasCenterY, inner.CanvasRadius,
                    _selectedLayerFill);
            else
                OverlayFactory.RemoveAnnulus(Elements);

            // Rays are redrawn as well, so the selected layer's ray picks up the highlight brush.
            RedrawLayerRays();
        }

        // Each layer's ray with its end handle, highlighted while its layer is selected
        private void RedrawLayerRays()
        {
            for (int i = 0; i < Layers.Count; i++)
            {
                var layer = Layers[i];
                var stroke = layer == SelectedLayer ? _selectedEllipseStroke : _ellipseStroke;
                // Ray and handle names use the layer's list position, so they are renamed
                // implicitly when layers shift.
                if (RayEndpoints(layer) is var (inner, outer))
                {
                    OverlayFactory.DrawOrUpdateLine($"{LayerRayPrefix}{i}", Elements,
                        inner.X, inner.Y, outer.X, outer.Y, stroke, DrawingCanvasZoom, PreviewCircleThickness, dashed: false);

                    // The handle marks the ray's outer end, where ImageMouseDown starts a
                    // rotation.
                    OverlayFactory.DrawOrUpdateHandle($"{LayerRayHandlePrefix}{i}", Elements,
                        outer.X, outer.Y, stroke, DrawingCanvasZoom, 14);
                }
                else
                {
                    // An invalid layer's ray or a missed ray loses its line and handle but keeps
                    // its index slot.
                    OverlayFactory.RemoveNamed(Elements,
                        name => name == $"{LayerRayPrefix}{i}" || name == $"{LayerRayHandlePrefix}{i}");
                }
            }

            int validLayers = Layers.Count;
            // Clears rays left over from layers that no longer exist: shrinking from three layers
            // to one removes the rays and handles numbered 1 and 2. Names of other elements give
            // -1 and are kept.
            OverlayFactory.RemoveNamed(Elements, name => RayIndex(name) >= validLayers);
        }

        // The layer index in a ray or handle name, or -1 for any other element
        private static int RayIndex(string name)
        {
            // "LayerRayHandle_3" gives 3; "Circle_2", or a ray name with no number after the
            // prefix, gives -1.
            var prefix = name.StartsWith(LayerRayHandlePrefix) ? LayerRayHandlePrefix
                : name.StartsWith(LayerRayPrefix) ? LayerRayPrefix : null;
            return prefix != null && int.TryParse(name[prefix.Length..], out var index) ? index : -1;
        }

        private LayerModel? LayerFromHandle(Ellipse handle)
        {
            // An index outside the current layers gives no layer.
            int index = RayIndex(handle.Name);
            return index >= 0 && index < Layers.Count ? Layers[index] : null;
        }
        #endregion

        protected override void OnActivated()
        {
            // The palette event and the messenger are subscribed here and unsubscribed in
            // OnDeactivated; StrongReferenceMessenger keeps strong references, so without the
            // unregister this view model would stay reachable.
            AesthetixDevice?.ResetAspecOverlayFlags();
            AesthetixOverlayPalette.Changed += OverlayColourChanged;
            StrongReferenceMessenger.Default.RegisterAll(this);
            base.OnActivated();
        }
        protected override void OnDeactivated()
        {
            // Unlike NavigateToTableView, the device is switched off here without first checking
            // that its hardware is connected.
            StrongReferenceMessenger.Default.UnregisterAll(this);
            AesthetixOverlayPalette.Changed -= OverlayColourChanged;
            IsPreviewVisible = false;
            if (AesthetixDevice != null)
            {
                AesthetixDevice.LiveViewState = false;
                AesthetixDevice.IsAspecCameraRunning = false;
                AesthetixDevice.FpsUpdateTimer.Stop();
                AesthetixDevice.AllLedsSwitch(false);
                AesthetixDevice.ResetAspecOverlayFlags();
            }
            base.OnDeactivated();
        }

        public void Receive(TakeMeasurementWithPreviewIntentMessage message)
        {
            // Only the active module reacts, so an inactive instance that is still registered
            // ignores the request.
            if (IsActive)
                NavigateToMeasurementViewCommand.Execute(null);
        }

        partial void OnIsCenterLockedEnabledChanged(bool value)
        {
            // Turning the lock on moves every circle onto the centre of the first circle in the
            // list, which is not necessarily the largest. When the constructor sets the property,
            // Circles is still empty, so only the user setting is written.
            if (value && Circles.Any())
            {
                CenterAllCircles(Circles[0]);
                RedrawAllCircles();
            }

            var user = UserService.Instance.CurrentUser;
            if (user is null) return;

            // Stores the choice on the current user, where the constructor reads it for later
            // instances.
            user.BoringThicknessCenterLock = value;
        }

        /// <summary>
        /// Outline width in canvas units for the rendered overlay bitmap, which is drawn at zoom 1.
        /// </summary>
        private const double BakedCircleThickness = 4;
        /// <summary>
        /// Outline width for the live preview, passed along with the current zoom.
        /// </summary>
        private const double PreviewCircleThickness = 3;
        /// <summary>
        /// The old circle goes back to the normal brush and loses its box, and the new circle gets
        /// the highlight and a box. Setting SelectedRow to the new circle makes
        /// OnSelectedRowChanged clear SelectedLayer, so a circle and a layer are never selected
        /// together.
        /// </summary>
        partial void OnSelectedCircleChanged(CircleModel? oldValue, CircleModel? newValue)
        {
            if (oldValue != null)
            {
                OverlayFactory.DrawOrUpdateCircle($"Circle_{oldValue.Order}", Elements,
                                    oldValue.CanvasCenterX, oldValue.CanvasCenterY, oldValue.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    _ellipseStroke);
                OverlayFactory.RemoveBoundingBoxAndNodes(Elements);
            }

            if (newValue != null)
            {
                OverlayFactory.DrawOrUpdateCircle($"Circle_{newValue.Order}", Elements,
                                    newValue.CanvasCenterX, newValue.CanvasCenterY, newValue.CanvasRadius, DrawingCanvasZoom, PreviewCircleThickness,
                                    _selectedEllipseStroke);

                double left = newValue.CanvasCenterX - newValue.CanvasRadius;
                double top = newValue.CanvasCenterY - newValue.CanvasRadius;
                double size = newValue.CanvasRadius * 2;
                OverlayFactory.DrawBoundingBoxAndNodes(Elements, left, top, size, size, DrawingCanvasZoom, _minCircleRadius, _selectedEllipseStroke, _selectedEllipseStroke);
            }

            if (newValue != null)
                SelectedRow = newValue;
            else if (SelectedRow is CircleModel)
                SelectedRow = null;
        }

        partial void OnSelectedLayerChanged(LayerModel? value)
        {
            // Selecting a layer sets SelectedRow, and OnSelectedRowChanged then clears the
            // selected circle.
            RedrawSelectedLayer();

            if (value != null)
                SelectedRow = value;
            else if (SelectedRow is LayerModel)
                SelectedRow = null;
        }

        partial void OnSelectedRowChanged(object? value)
        {
            // A row of either type sets one selection and clears the other; a null row clears
            // both.
            SelectedCircle = value as CircleModel;
            SelectedLayer = value as LayerModel;
        }

        partial void OnDrawingCanvasWidthChanged(double oldValue, double newValue)
        {
            // A zero width before or after would make the ratio 0 or infinite and ruin every
            // ScaleX, so such changes are skipped.
            if (oldValue == 0 || newValue == 0) return;
            // Image coordinates are kept and only the scale changes: from 800 to 1200 wide, a
            // ScaleX of 0.5 becomes 0.75, so circles stay on the same image pixels.
            double scale = newValue / oldValue;
            foreach (var circle in Circles)
            {
                circle.ScaleX *= scale;
            }
            RedrawAllCircles();
        }

        partial void OnDrawingCanvasHeightChanged(double oldValue, double newValue)
        {
            // Same rule as for the width: a zero height is skipped so the ScaleY values stay
            // finite.
            if (oldValue == 0 || newValue == 0) return;
            double scale = newValue / oldValue;
            foreach (var circle in Circles)
            {
                circle.ScaleY *= scale;
            }
            RedrawAllCircles();
        }

        partial void OnDrawingCanvasZoomChanged(double value)
        {
            // Every drawing call takes the zoom, so all overlays are redrawn with the new value.
            RedrawAllCircles();
        }
    }
}
