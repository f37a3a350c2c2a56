/*
 * Controls an auxiliary camera through AForge's DirectShow types. It loads the list of video
 * devices, selects, changes, starts, stops and cycles cameras, and exposes the latest frame as a
 * WPF ImageSource. Events report changes to the frame, the enabled state, the device list and the
 * selection.
 */
using System;
using System.Windows.Media;
using AForge.Video;
using AForge.Video.DirectShow;

namespace AppearanceElementsApp.Business.Services.App;

public interface IAuxiliaryCameraService
{
    event EventHandler LastFrameUpdated;

    event EventHandler CameraEnabledChanged;

    event EventHandler CameraListChanged;

    event EventHandler SelectedCameraChanged;

    bool CameraEnabled { get; set; }

    bool CameraRunning { get; set; }

    FilterInfoCollection CameraList { get; set; }

    FilterInfo SelectedCamera { get; set; }

    VideoCaptureDevice CurrentVideoDevice { get; set; }

    ImageSource LastFrame { get; set; }

    int CameraIndex { get; set; }

    /// <summary>
    /// Number of callbacks that wish to show the last image at this given point in time
    /// </summary>
    int ActiveViews { get; set; }

    void StartCamera();
        
    void StopCamera();
        
    void CycleCameras();
        
    void ChangeCamera(FilterInfo selectedCamera);
        
    void LoadCameras();
        
    ImageSource TakeImage();
        
    /// <summary>
    /// Matches the shape of VideoCaptureDevice's NewFrame event, and the error handler below
    /// matches VideoSourceError, so both can be attached to the current device.
    /// </summary>
    void SelectedCameraNewFrame(object sender, NewFrameEventArgs eventArgs);
        
    void CurrentVideoDeviceVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs);
}
