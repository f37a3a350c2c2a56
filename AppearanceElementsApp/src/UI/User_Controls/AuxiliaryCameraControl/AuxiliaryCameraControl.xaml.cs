using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AForge.Video.DirectShow;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.AuxiliaryCameraControl;

public partial class AuxiliaryCameraControl : UserControl, INotifyPropertyChanged
{
    #region Fields

    public static readonly DependencyProperty SnapshotImageProperty = DependencyProperty.Register(
        nameof(SnapshotImage), 
        typeof(ImageSource), 
        typeof(AuxiliaryCameraControl),
        new FrameworkPropertyMetadata(null)
    );

    private readonly IAuxiliaryCameraService _auxiliaryCameraService;

    private ImageSource _sampleImageSnapshot;

    #endregion

    #region Properties
    
    public ImageSource SnapshotImage
    {
        get => (ImageSource)GetValue(SnapshotImageProperty);
        set => SetValue(SnapshotImageProperty, value);
    }

    #endregion

    #region Constructor

    public AuxiliaryCameraControl()
    {
        InitializeComponent();

        // The service is resolved once when the control is built, so it must be registered before
        // this control is created, including creation from XAML.
        _auxiliaryCameraService = Ioc.Resolve<IAuxiliaryCameraService>();
        _auxiliaryCameraService.LastFrameUpdated += OnLastFrameUpdated;
        _auxiliaryCameraService.CameraEnabledChanged += OnCameraEnabledChanged;
        _auxiliaryCameraService.CameraListChanged += OnCameraListChanged;
        _auxiliaryCameraService.SelectedCameraChanged += OnSelectedCameraChanged;
        
        // The camera is started and stopped on visibility changes rather than on load or unload.
        IsVisibleChanged += AuxiliaryCameraControlIsVisibleChanged;
    }

    /// <summary>
    /// Each handler re-raises the service event as PropertyChanged so bindings on these wrapper
    /// properties refresh. The names must match the property names exactly.
    /// </summary>
    private void OnCameraEnabledChanged(object sender, EventArgs e) { OnPropertyChanged(nameof(CameraEnabled)); }
    private void OnLastFrameUpdated(object sender, EventArgs e)    { OnPropertyChanged(nameof(LastFrame)); }
    private void OnCameraListChanged(object sender, EventArgs e)    { OnPropertyChanged(nameof(CameraList)); }
    private void OnSelectedCameraChanged(object sender, EventArgs e)    { OnPropertyChanged(nameof(SelectedCamera)); }

    #endregion

    #region Properties

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Whether the camera is currently being read from
    /// </summary>
    public bool CameraEnabled => _auxiliaryCameraService.CameraEnabled;
    
    /// <summary>
    /// Last read frame from a camera
    /// </summary>
    public ImageSource LastFrame => _auxiliaryCameraService.LastFrame;
    
    /// <summary>
    /// List of found cameras
    /// </summary>
    public FilterInfoCollection CameraList => _auxiliaryCameraService.CameraList;
    
    /// <summary>
    /// Currently selected camera
    /// </summary>
    public FilterInfo SelectedCamera
    {
        get => _auxiliaryCameraService.SelectedCamera;
        // The value is not stored here. The binding sees the change only when the service raises
        // SelectedCameraChanged.
        set => _auxiliaryCameraService.ChangeCamera(value);
    }

    /// <summary>
    /// Currently stored snapshot
    /// </summary>
    public ImageSource SampleImageSnapshot
    {
        get => _sampleImageSnapshot;
        set
        {
            _sampleImageSnapshot = value;
            OnPropertyChanged(nameof(SampleImageSnapshot));
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles when the user control visiblity is set differently
    /// </summary>
    private void AuxiliaryCameraControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            //  Visible Event
            if (!_auxiliaryCameraService.CameraRunning)
            {
                // The camera is shared between views, so it is started only if it is not already
                // running.
                _auxiliaryCameraService.StartCamera();
            } 
            //  Increments the number of active views to ensure camera doesn't switch off when shared with other
            _auxiliaryCameraService.ActiveViews++;
        }
        // Invisible Event
        else
        {
            //  Decrements the number of active views to ensure camera doesn't switch off when shared with other
            _auxiliaryCameraService.ActiveViews--;
            //  If no more views, turn the camera off
            if (_auxiliaryCameraService.ActiveViews == 0)
            {
                // For each control, visibility events alternate between shown and hidden, so each
                // decrement matches an earlier increment. The camera stops only when the last
                // visible view hides.
                _auxiliaryCameraService.StopCamera();
            }
        }
    }

    /// <summary>
    /// Handles when the user confirms to set the take image as the sample picture
    /// </summary>
    [LogCommand]
    private void Btn_Confirm_Click(object sender, RoutedEventArgs e)
    {
        // SetCurrentValue keeps any binding on these properties in place, where SetValue would
        // replace it. Collapsing the control runs the visibility handler, which releases this
        // view's hold on the camera.
        SetCurrentValue(SnapshotImageProperty, SampleImageSnapshot);
        SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
    }

    /// <summary>
    /// Handles when the user cancels the camera view
    /// </summary>
    [LogCommand]
    private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
        // The previous SnapshotImage is kept, because the new snapshot is not copied.
        SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
    }

    /// <summary>
    /// Handles when the user decides to cycle through the available cameras
    /// </summary>
    [LogCommand]
    private void Btn_Cycle_Cameras_Click(object sender, RoutedEventArgs e)
        => _auxiliaryCameraService.CycleCameras();

    /// <summary>
    /// Handles when the user clicks to take an image
    /// </summary>
    [LogCommand]
    private void Btn_Take_Image_Click(object sender, RoutedEventArgs e)
        => SampleImageSnapshot = _auxiliaryCameraService.TakeImage();

    #endregion
}
