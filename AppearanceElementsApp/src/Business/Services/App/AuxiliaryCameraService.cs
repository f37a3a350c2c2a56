using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using AForge.Video;
using AForge.Video.DirectShow;
using AppearanceElementsApp.Backend.Image_Manipulation;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// The service to manage the auxillliary video feed.
/// </summary>
public partial class AuxiliaryCameraService : ObservableObject, IAuxiliaryCameraService {
    [ObservableProperty]
    private bool _cameraRunning;

    [ObservableProperty]
    private FilterInfoCollection? _cameraList;

    [ObservableProperty]
    private FilterInfo? _selectedCamera;

    [ObservableProperty]
    private VideoCaptureDevice? _currentVideoDevice;

    [ObservableProperty]
    private ImageSource? _lastFrame;

    [ObservableProperty]
    private int _cameraIndex;

    [ObservableProperty]
    private int _activeViews;

    /// <summary>
    /// Raised when the camera enabled state changes.
    /// </summary>
    public event EventHandler? CameraEnabledChanged;

    /// <summary>
    /// Raised when the list of cameras changes.
    /// </summary>
    public event EventHandler? CameraListChanged;

    /// <summary>
    /// Raised when the selected camera changes.
    /// </summary>
    public event EventHandler? SelectedCameraChanged;

    /// <summary>
    /// Raised when a new frame has been stored.
    /// </summary>
    public event EventHandler? LastFrameUpdated;

    [ObservableProperty]
    private bool _cameraEnabled = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="AuxiliaryCameraService"/> class.
    /// </summary>
    public AuxiliaryCameraService() => LoadCameras();

    /// <summary>
    /// Initiates the start of the camera feed.
    /// </summary>
    public void StartCamera() {
        try {
            CurrentVideoDevice?.Start();
            // Set only once Start returns; if Start throws, the flag keeps its previous value.
            CameraRunning = true;
        } catch (Exception ex) {
            RLog.Error(ex, "Error while trying to start video device.");
        }
    }

    /// <summary>
    /// Initiates the stop of the camera feed.
    /// </summary>
    public void StopCamera() {
        if (CurrentVideoDevice is { IsRunning: true }) {
            try {
                CurrentVideoDevice!.SignalToStop();
                // Polls up to 20 times at 50 ms, so the device gets about one second to stop on
                // its own.
                for (int i = 0; CurrentVideoDevice!.IsRunning && i < 20; i++) {
                    Thread.Sleep(50);
                }

                // Still running after the wait: signal again and block until it stops, with a hard
                // Stop as the last resort.
                if (CurrentVideoDevice!.IsRunning) {
                    RLog.Error("Aborting video device thread.");
                    CurrentVideoDevice.SignalToStop();
                    CurrentVideoDevice.WaitForStop();

                    try {
                        if (CurrentVideoDevice.IsRunning) {
                            CurrentVideoDevice.Stop();
                        }
                    } catch (Exception ex2) {
                        RLog.Warning($"Failed to abort video device thread: {ex2.Message}.");
                    }
                }
            } catch {
                RLog.Error("Error while trying to stop video device.");
            }
        }

        // Set even when the device was absent, idle or failed to stop, so the flag always reads
        // stopped after this call.
        CameraRunning = false;
    }

    /// <summary>
    /// Cycles the cameras index.
    /// </summary>
    public void CycleCameras() {
        StopCamera();
        // Advanced before the list refresh so the wrap check below uses the current count, e.g.
        // index 2 of 3 cameras becomes 3, then 0.
        CameraIndex++;

        var newCameraList = new FilterInfoCollection(FilterCategory.VideoInputDevice);
        // A new collection is a new instance and would raise CameraListChanged, so the list is
        // swapped only when the device count differs.
        if (newCameraList.Count != CameraList?.Count) {
            CameraList = newCameraList;
        }

        if (CameraIndex >= CameraList?.Count) {
            CameraIndex = 0;
        }

        if (CameraList?.Count > 0) {
            SelectedCamera = CameraList[CameraIndex];
            CurrentVideoDevice = new VideoCaptureDevice(SelectedCamera.MonikerString);
            CurrentVideoDevice.NewFrame += SelectedCameraNewFrame!;
            CurrentVideoDevice.VideoSourceError += CurrentVideoDeviceVideoSourceError!;

            StartCamera();
        } else {
            CameraEnabled = false;
        }
    }

    /// <summary>
    /// Changes the camera from which to take images from.
    /// </summary>
    /// <param name="selectedCamera">
    /// The selected camera.
    /// </param>
    public void ChangeCamera(FilterInfo selectedCamera) {
        StopCamera();
        if (CameraList is null || selectedCamera is null) {
            return;
        }

        CameraIndex = 0;
        foreach (FilterInfo camera in CameraList) {
            // Reference comparison: an equal but distinct FilterInfo is not matched, the loop runs
            // to Count and the index falls back to 0.
            if ((object)selectedCamera == camera) {
                break;
            }

            CameraIndex++;
        }

        if (CameraIndex >= CameraList?.Count) {
            CameraIndex = 0;
        }

        if (CameraList?.Count > 0) {
            SelectedCamera = CameraList[CameraIndex];
            CurrentVideoDevice = new VideoCaptureDevice(SelectedCamera.MonikerString);
            CurrentVideoDevice.NewFrame += SelectedCameraNewFrame!;
            CurrentVideoDevice.VideoSourceError += CurrentVideoDeviceVideoSourceError!;

            StartCamera();
        } else {
            CameraEnabled = false;
        }
    }

    /// <summary>
    /// Loads the available webcams and listens for connected device changes.
    /// </summary>
    public void LoadCameras() {
        try {
            CameraIndex = 0;
            CameraList = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (CameraList?.Count > 0) {
                // Keeps an existing selection; the device is prepared here but not started.
                SelectedCamera ??= CameraList[0];
                CurrentVideoDevice = new VideoCaptureDevice(SelectedCamera.MonikerString);
                CurrentVideoDevice.NewFrame += SelectedCameraNewFrame!;
                CurrentVideoDevice.VideoSourceError += CurrentVideoDeviceVideoSourceError!;
            } else {
                CameraEnabled = false;
            }
        } catch (Exception ex) {
            RLog.Error(ex, "Error while trying to enumerate video devices.");
            CameraEnabled = false;
        }
    }

    /// <summary>
    /// Takes the last image of the camera.
    /// </summary>
    /// <returns>
    /// Returns the captured image in an ImageSource data type.
    /// </returns>
    public ImageSource? TakeImage() => CurrentVideoDevice == null ? null : LastFrame;

    /// <summary>
    /// Event handler that triggers on new image taken by the video source.
    /// </summary>
    /// <param name="sender">
    /// The object that triggers the event.
    /// </param>
    /// <param name="eventArgs">
    /// The data that belongs to the event.
    /// </param>
    public void SelectedCameraNewFrame(object sender, NewFrameEventArgs eventArgs) {
        // Runs on the capture thread; freezing lets the UI thread read the frame.
        var frame = SharedImageManipulation.BitmapToBitmapSource(eventArgs.Frame);
        frame.Freeze();
        LastFrame = frame;
        LastFrame.Freeze();
    }

    /// <summary>
    /// Event handler that triggers on error thrown by the video source, used to restart the camera.
    /// </summary>
    /// <param name="sender">
    /// The object that triggers the event.
    /// </param>
    /// <param name="eventArgs">
    /// The data that belongs to the event.
    /// </param>
    public void CurrentVideoDeviceVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs) {
        // Only this error message triggers switching to the first listed device; other errors are
        // ignored here.
        if (eventArgs.Description.Contains("The system cannot find the path specified.")) {
            CameraList = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (CameraList?.Count > 0) {
                SelectedCamera = CameraList[0];
                CurrentVideoDevice = new VideoCaptureDevice(SelectedCamera.MonikerString);
                CurrentVideoDevice.NewFrame += SelectedCameraNewFrame!;
                CurrentVideoDevice?.Start();
            } else {
                CameraEnabled = false;
            }
        }
    }

    /// <summary>
    /// Generated setters call these only when the value actually changes, so each event fires once
    /// per real change.
    /// </summary>
    partial void OnCameraEnabledChanged(bool value) => CameraEnabledChanged?.Invoke(this, EventArgs.Empty);

    partial void OnCameraListChanged(FilterInfoCollection? value) => CameraListChanged?.Invoke(this, EventArgs.Empty);

    partial void OnSelectedCameraChanged(FilterInfo? value) => SelectedCameraChanged?.Invoke(this, EventArgs.Empty);

    partial void OnLastFrameChanged(ImageSource? value) => LastFrameUpdated?.Invoke(this, EventArgs.Empty);
}
