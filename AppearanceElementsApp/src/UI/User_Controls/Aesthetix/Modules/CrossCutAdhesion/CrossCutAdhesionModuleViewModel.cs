using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;

/// <summary>
/// The Cross Cut Adhesion module: measures how much of a cross-cut coating grid came off. In the live view the user
/// places the four corners of the cut grid on the aspecular image (or, with <see cref="UsePredefined"/> off, free
/// marker points); the corners become the grid the kernel evaluates.
/// </summary>
public partial class CrossCutAdhesionModuleViewModel : AesthetixModuleBaseViewModel, IRecipient<TakeMeasurementWithPreviewIntentMessage>
{
    #region Constants

    /// <summary>The side, in pixels, of the magnified area shown around the mouse pointer.</summary>
    private const int _zoomPreviewSize = 128;

    /// <summary>Aspecular exposure for the live view, in microseconds.</summary>
    private const int _liveViewAspecIntegrationTime = 50000;

    #endregion

    #region Fields

    /// <summary>
    /// Built and rebuilt only by the ZoomPreviewImage getter.
    /// </summary>
    private WriteableBitmap _zoomPreviewImage;

    #endregion

    #region Properties

    public override bool IsLeftPanelVisible => true;
    public override bool IsRightPanelVisible => true;

    /// <summary>
    /// The points placed on the image: the four grid corners (top left, top right, bottom left, bottom right, the
    /// order of <see cref="CrossCutParameters.CornerLocations"/>) or, with <see cref="UsePredefined"/> off, the
    /// latest free markers.
    /// </summary>
    public ObservableCollection<MouseInputPoint> PickPoints { get; } = [];

    /// <summary>The marker that follows the mouse over the image.</summary>
    public MouseInputPoint MouseLocationShape { get; } = new();

    /// <summary>How many free markers are kept; a new one then replaces the oldest.</summary>
    public int MaxHistoryCount => 10;

    /// <summary>The corner the next click places.</summary>
    [ObservableProperty]
    private int _currentPointIndex;

    /// <summary>True to place the four grid corners; false to place free markers.</summary>
    [ObservableProperty]
    private bool _usePredefined = true;

    /// <summary>True to show the markers' debug details.</summary>
    [ObservableProperty]
    private bool _enableDebug;

    /// <summary>The shape of the free markers.</summary>
    [ObservableProperty]
    private PointShape _pointShapeType = PointShape.Cross;

    /// <summary>The size of the canvas that shows the automatic detection area.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AutoRoiSquareSide))]
    private Size _autoRoiSquareCanvasSize;

    /// <summary>The side of the square marking the automatic detection area: the largest that fits the canvas.</summary>
    public double AutoRoiSquareSide => Math.Min(AutoRoiSquareCanvasSize.Width, AutoRoiSquareCanvasSize.Height);

    /// <summary>The live aspecular image the points are placed on.</summary>
    public WriteableBitmap DisplayedImage => AesthetixDevice?.ImageSourceAspec;

    /// <summary>
    /// The magnified area around the mouse pointer, in the pixel format of <see cref="DisplayedImage"/> (the page
    /// copies the pixels under the pointer into it).
    /// </summary>
    public WriteableBitmap ZoomPreviewImage
    {
        get
        {
            var source = DisplayedImage;
            // Rebuilt when absent or when the source's pixel format changes, because the page
            // copies raw pixels between the two. Stays null until a source exists.
            if (source != null && (_zoomPreviewImage == null || _zoomPreviewImage.Format != source.Format))
            {
                // Capped by the source's smaller side so the copy window fits: a 100 by 300 source
                // gives a side of 100.
                int side = Math.Min(_zoomPreviewSize, Math.Min(source.PixelWidth, source.PixelHeight));
                _zoomPreviewImage = new WriteableBitmap(side, side, source.DpiX, source.DpiY, source.Format, source.Palette);
            }

            return _zoomPreviewImage;
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Creates the Cross Cut Adhesion module for the current user's configuration of that module.
    /// </summary>
    public CrossCutAdhesionModuleViewModel()
        : base(UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser,
            Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.CrossCutAdhesion)))
    {
        // Subscribed before the corners are created so those corners get property handlers too.
        PickPoints.CollectionChanged += PickPointsCollectionChanged;
        CreateCornerPoints();
    }

    #endregion

    #region Commands

    [RelayCommand]
    [LogCommand]
    private void TakePreviewMeasurement()
    {
        // Parameters, including the corners, are sent before the measurement starts.
        SetMeasurementParameters();
        if (UserService.Instance.CurrentUser != null && AesthetixDevice != null)
        {
            // Marked busy on the calling thread, before the work moves to the background.
            AesthetixDevice.DeviceBusy = true;
            AsyncHelper.RunInThread(() =>
            {
                if (CurrentUserConfiguredModule != null)
                {
                    Take_A_Preview_Measurement(AesthetixDevice, CurrentUserConfiguredModule);
                }
            });
        }
    }

    [RelayCommand]
    [LogCommand]
    private void RecalculateMeasurement()
    {
        SetMeasurementParameters();
        if (AesthetixDevice != null)
        {
            AesthetixDevice.DeviceBusy = true;
            AsyncHelper.RunInThread(() =>
            {
                AesthetixDevice.RecalculateCrossCutResultCommand.Execute(null);
                // Read only after the recalculation has run on the same worker thread.
                PreviewResult = AesthetixDevice.Communications.LastAesthetixResult;
            });
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToMeasurementView()
    {
        // Stops without a licence, without a connected instrument, or while the instrument is
        // busy.
        if (!CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.CrossCutAdhesion)) || !IsInstrumentConnected() || IsInstrumentBusy())
        {
            return;
        }

        IsPreviewVisible = true;

        if (AesthetixDevice != null)
        {
            AesthetixDevice.AspecIntegrationTime = _liveViewAspecIntegrationTime;
            AesthetixDevice.AllRingLedsSwitch(true);
            // The grid overlay is shown only when corner locations already exist.
            AesthetixDevice.CrossCutGridShown = AesthetixDevice.CrossCutParameters?.CornerLocations?.Length > 0;
            AesthetixDevice.FpsUpdateTimer.Start();
            AesthetixDevice.IsAspecCameraRunning = true;
            AesthetixDevice.LiveViewState = true;
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateToTableView()
    {
        // The hardware is switched off only when connected; the preview is hidden in any case.
        if (AesthetixDevice?.IsHardwareConnected == true)
        {
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);
        }

        IsPreviewVisible = false;
    }

    /// <summary>Removes the placed corners (or markers), so that they are placed afresh from the first.</summary>
    [RelayCommand]
    [LogCommand]
    private void ResetPickPoints()
    {
        if (UsePredefined)
        {
            CreateCornerPoints();
        }
        else
        {
            PickPoints.Clear();
        }

        // The next click places the first corner again.
        CurrentPointIndex = 0;
    }

    [RelayCommand]
    [LogCommand]
    private void SetMeasurementParameters()
    {
        AesthetixDevice?.SetMeasurementParametersCommand.Execute(null);
    }

    #endregion

    #region Methods

    public void Receive(TakeMeasurementWithPreviewIntentMessage message)
    {
        // Only the active module reacts to the message.
        if (IsActive)
        {
            NavigateToMeasurementViewCommand.Execute(null);
        }
    }

    protected override void OnActivated()
    {
        if (AesthetixDevice != null)
        {
            AesthetixDevice.DeviceButtonPressedEvent += AesthetixDevice_DeviceButtonPressedEvent;
            AesthetixDevice.PropertyChanged += AesthetixDevicePropertyChanged;
        }

        // The strong-reference messenger keeps this instance until UnregisterAll in OnDeactivated.
        StrongReferenceMessenger.Default.RegisterAll(this);
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);
        IsPreviewVisible = false;

        if (AesthetixDevice != null)
        {
            AesthetixDevice.CrossCutGridShown = false;
            AesthetixDevice.LiveViewState = false;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.FpsUpdateTimer.Stop();
            AesthetixDevice.AllLedsSwitch(false);
            AesthetixDevice.ResetAspecOverlayFlags();
            // Detaches the handlers added in OnActivated so an inactive module ignores button
            // presses and image changes.
            AesthetixDevice.DeviceButtonPressedEvent -= AesthetixDevice_DeviceButtonPressedEvent;
            AesthetixDevice.PropertyChanged -= AesthetixDevicePropertyChanged;
        }

        base.OnDeactivated();
    }

    partial void OnUsePredefinedChanged(bool value)
    {
        // Switching mode discards the points of the other mode.
        ResetPickPoints();
    }

    /// <summary>Puts the four unplaced grid corners into <see cref="PickPoints"/>, in the order the kernel reads them.</summary>
    private void CreateCornerPoints()
    {
        // The order sets the positions in CornerLocations: top left, top right, bottom left,
        // bottom right.
        PickPoints.Clear();
        PickPoints.Add(CreateCorner("Top left", 0));
        PickPoints.Add(CreateCorner("Top right", 90));
        PickPoints.Add(CreateCorner("Bottom left", 270));
        PickPoints.Add(CreateCorner("Bottom right", 180));
    }

    private MouseInputPoint CreateCorner(string name, double rotation) => new()
    {
        Name = name,
        ShapeType = PointShape.Corner,
        Rotation = rotation,
        DebugEnabled = EnableDebug,
        ShapeBrushColor = new SolidColorBrush(Colors.Red)
    };

    /// <summary>
    /// Once all four corners are placed, hands their image positions to the device as the cross-cut grid and shows
    /// the grid in the live view.
    /// </summary>
    private void UpdateCornerLocations()
    {
        // Acts only in corner mode, with exactly four points, all placed, and with parameters
        // available.
        if (!UsePredefined || PickPoints.Count != 4 || PickPoints.Any(p => !p.IsPlaced) || AesthetixDevice?.CrossCutParameters is not { } parameters)
        {
            return;
        }

        // Flattens the corners into eight ints, x then y for each corner. Math.Round rounds halves
        // to even: 10.5 gives 10 and 20.6 gives 21.
        parameters.CornerLocations = PickPoints
            .SelectMany(p => new[] { (int)Math.Round(p.ImageSpaceCoord.X), (int)Math.Round(p.ImageSpaceCoord.Y) })
            .ToArray();
        AesthetixDevice.CrossCutGridShown = true;
        SetMeasurementParameters();
    }

    private void PickPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Removed points are unhooked and added points hooked, so corner edits reach
        // UpdateCornerLocations.
        foreach (MouseInputPoint point in e.OldItems ?? Array.Empty<MouseInputPoint>())
        {
            point.PropertyChanged -= PickPointPropertyChanged;
        }

        foreach (MouseInputPoint point in e.NewItems ?? Array.Empty<MouseInputPoint>())
        {
            point.PropertyChanged += PickPointPropertyChanged;
        }
    }

    private void PickPointPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change of position or placement can complete or move the grid.
        if (e.PropertyName is nameof(MouseInputPoint.ImageSpaceCoord) or nameof(MouseInputPoint.IsPlaced))
        {
            UpdateCornerLocations();
        }
    }

    private void AesthetixDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AesthetixDevice.ImageSourceAspec))
        {
            // A new aspecular image may have another format, so the preview getter is queried
            // again.
            OnPropertyChanged(nameof(DisplayedImage));
            OnPropertyChanged(nameof(ZoomPreviewImage));
        }
    }

    private void AesthetixDevice_DeviceButtonPressedEvent(object sender, EventArgs e)
    {
        // The hardware button starts measurements only when the module is licensed.
        if (CheckForLicense(ModuleService.GetModule(AesthetixModuleNames.CrossCutAdhesion)))
        {
            TakeMultipleMeasurements();
        }
    }

    #endregion
}
