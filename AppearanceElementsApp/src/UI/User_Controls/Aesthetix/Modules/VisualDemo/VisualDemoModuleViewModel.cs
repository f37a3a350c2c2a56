/*
 * View model for a live-view demo module that runs one of two device cameras, called Aspec and
 * Spec here, and switches their LEDs. It also exports a snapshot to the clipboard or a file, and
 * builds ring-shaped arc segments for overlays. Each generated command calls into the
 * AesthetixDevice supplied by the base class. OnActivated starts live view with the Aspec camera
 * and ring LEDs on. OnDeactivated stops live view, switches the LEDs off and clears both cameras'
 * running and overlay flags. SwapLiveViewCamera flips which camera runs and which overlay list is
 * visible.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Toasts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo;

public partial class VisualDemoModuleViewModel : AesthetixModuleBaseViewModel
{
    #region Class properties

    [ObservableProperty]
    private bool _showOverlayList;

    [ObservableProperty]
    private bool _showAspecOverlayList = true;

    [ObservableProperty]
    private bool _showSpecOverlayList;

    [ObservableProperty]
    private SolidColorBrush _overlayColor;

    [ObservableProperty]
    private ImageSource? _snapShotImage;

    /// <summary>
    /// Filled by GenerateAspecArcs, which clears it first, so the bound view only ever holds the
    /// latest set.
    /// </summary>
    public ObservableCollection<ArcSegmentModel> AspecArcs { get; } = [];

    public ObservableCollection<ArcSegmentModel> SpecArcs { get; } = [];

    [ObservableProperty]
    private bool _ledsAllState;

    #endregion

    /// <summary>
    /// Resolves this module's entry by the VisualDemo id and passes the current user's
    /// configuration for it to the base class.
    /// </summary>
    public VisualDemoModuleViewModel()
        : base(UserService.GetUserConfigAesthetixModuleByModule(UserService.Instance.CurrentUser, Ioc.Resolve<IAesthetixModuleService>().GetModuleById(AesthetixModuleIds.VisualDemo)))
    {
        OverlayColor = new SolidColorBrush(Colors.OrangeRed);
    }

    #region Commands
    /// <summary>
    /// Static because it touches no instance state; RelayCommand still generates
    /// CopyImageToClipboardCommand from it.
    /// </summary>
    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private static void CopyImageToClipboard(BitmapSource source)
    {

        // A null parameter, for example when no image is bound, does nothing and shows no toast.
        if (source == null)
        {
            return;
        }

        Clipboard.SetImage(source);

        ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Copied_To_Clipboard"));

    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private static void SaveImageToFile(BitmapSource source)
    {

        if (source == null)
        {
            return;
        }

        // The default extension is .png, and the filter offers PNG, BMP and JPEG.
        var saveFileDialog = new SaveFileDialog { DefaultExt = ".png", Filter = "PNG|*.png|BMP|*.bmp|JPEG|*.jpg" };

        if (saveFileDialog.ShowDialog() == true)
        {
            try
            {
                string filename = saveFileDialog.FileName;

                // The match is exact, so ".JPG" or ".jpeg" fall to the default arm and get PNG
                // data.
                BitmapEncoder encoder = Path.GetExtension(filename) switch
                {
                    ".png" => new PngBitmapEncoder(),
                    ".bmp" => new BmpBitmapEncoder(),
                    ".jpg" => new JpegBitmapEncoder(),
                    _ => new PngBitmapEncoder()
                };

                // FileMode.Create replaces any existing file, and the using declaration closes the
                // stream when the try block ends.
                using var fileStream = new FileStream(filename, FileMode.Create);
                // The encoder must hold at least one frame before Save can write anything.
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(fileStream);
                ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Save_Complete"));
            }
            catch (Exception ex)
            {
                // Any failure while opening, encoding or writing is reported as a toast and
                // logged, not rethrown, so the command never throws to the view.
                ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_Information", "LOC_Save_Error"));
                RLog.Error(ex, "Saving Live View Image Error.");
            }
        }
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void SwapLiveViewCamera()
    {
        // Order matters in both branches: the outgoing camera's LEDs go off first, then the
        // running flags flip, so the configure command sees the new camera. The incoming camera's
        // LEDs go on last.
        if (AesthetixDevice.IsSpecCameraRunning)
        {
            AllSpecCameraLedsOff();
            ShowAspecOverlayList = true;
            ShowSpecOverlayList = false;
            AesthetixDevice.IsSpecCameraRunning = false;
            AesthetixDevice.IsAspecCameraRunning = true;
            AesthetixDevice.Configure_Device_Live_ViewCommand.Execute(null);
            // Only the ring LEDs come back on, so the line and spot LEDs stay off after swapping
            // back to Aspec.
            AllLedsOn();
        }
        else
        {
            // Also taken when neither camera is running, which starts the Spec camera.
            AllAspecCameraLedsOff();
            ShowAspecOverlayList = false;
            ShowSpecOverlayList = true;
            AesthetixDevice.IsAspecCameraRunning = false;
            AesthetixDevice.IsSpecCameraRunning = true;
            AesthetixDevice.Configure_Device_Live_ViewCommand.Execute(null);
            SpecLedOn();
        }
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void ResetCamera()
    {
        AesthetixDevice.ResetCameras();
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void AllAspecCameraLedsOff()
    {
        // Besides the ring, the line and spot LEDs are switched off by id.
        AesthetixDevice.AllRingLedsSwitch(false);

        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecLine, false);
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecSpot, false);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void AllSpecCameraLedsOff()
    {
        AesthetixDevice.SpecLedSwitch(false);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void SpecLedOn()
    {
        AesthetixDevice.SpecLedSwitch(true);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void AllLedsOn()
    {
        AesthetixDevice.AllRingLedsSwitch(true);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void AllLedsOff()
    {
        AesthetixDevice.AllRingLedsSwitch(false);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void ToggleSpecLed()
    {
        AesthetixDevice.SpecLedSwitch(!AesthetixDevice.LedSpecState);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle60Led()
    {
        // Each toggle reads its own state flag and writes the inverse to the LED at the matching
        // ring position.
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt60, !AesthetixDevice.Led60State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle120Led()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt120, !AesthetixDevice.Led120State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle180Led()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt180, !AesthetixDevice.Led180State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle240Led()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt240, !AesthetixDevice.Led240State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle300Led()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt300, !AesthetixDevice.Led300State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void Toggle0Led()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecRingAt0, !AesthetixDevice.Led0State);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void ToggleLineLed()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecLine, !AesthetixDevice.LedLineState);
    }

    [RelayCommand()]
    [AppearanceElementsApp.Base.Aspects.LogCommand]
    private void ToggleSpotLed()
    {
        AesthetixDevice.SwitchLedById(AesthetixDevice.LedNames.AspecSpot, !AesthetixDevice.LedSpotState);
    }

    #endregion

    protected override void OnActivated()
    {
        // Every RegisterAll here must be matched by the UnregisterAll in OnDeactivated, because
        // the strong-reference messenger would otherwise keep this instance alive and still
        // receiving.
        StrongReferenceMessenger.Default.RegisterAll(this);
        AesthetixDevice?.AllRingLedsSwitch(true);
        AesthetixDevice?.FpsUpdateTimer.Start();
        // With null-conditional assignment, every step is skipped when no device is present.
        AesthetixDevice?.IsAspecCameraRunning = true;
        AesthetixDevice?.LiveViewState = true;
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        AesthetixDevice?.LiveViewState = false;
        // Uses AllLedsSwitch rather than the ring-only switch used on activation.
        AesthetixDevice?.AllLedsSwitch(false);
        AesthetixDevice?.FpsUpdateTimer.Stop();
        AesthetixDevice?.IsAspecCameraRunning = false;
        AesthetixDevice?.IsSpecCameraRunning = false;
        // Clearing both overlay flag sets makes the next activation start without old overlays.
        AesthetixDevice?.ResetSpecOverlayFlags();
        AesthetixDevice?.ResetAspecOverlayFlags();
        StrongReferenceMessenger.Default.UnregisterAll(this);
        base.OnDeactivated();
    }

    /// <summary>
    /// Splits a circle into arcCount arcs separated by gapDegrees. Angles are in degrees and
    /// measured from the +X axis; WPF's y axis points down, so they advance clockwise on screen.
    /// Example: arcCount 6 and gap 10 give an arcAngle of 50. Arc 0 then spans 5°–55° and arc 1
    /// spans 65°–115°, leaving a 10° gap everywhere, including across 0°.
    /// </summary>
    public void GenerateAspecArcs(double centerX, double centerY, double radius, int arcCount, double gapDegrees)
    {
        AspecArcs.Clear();

        double arcAngle = 360.0 / arcCount - gapDegrees;

        for (int i = 0; i < arcCount; i++)
        {
            // Offsetting by half a gap centres the gaps; each arc then advances by one full arc
            // plus one gap.
            double startAngle = i * (arcAngle + gapDegrees) + (gapDegrees / 2);
            double endAngle = startAngle + arcAngle;
            
            var startPoint = new Point(
                centerX + (radius * Math.Cos(startAngle * Math.PI / 180.0)),
                centerY + (radius * Math.Sin(startAngle * Math.PI / 180.0)));

            var endPoint = new Point(
                centerX + (radius * Math.Cos(endAngle * Math.PI / 180.0)),
                centerY + (radius * Math.Sin(endAngle * Math.PI / 180.0)));
            
            // The arc size uses the radius on both axes, giving circular arcs. IsLargeArc is
            // needed once an arc exceeds 180°, for example arcCount 1 with a gap of 10 gives 350°.
            AspecArcs.Add(new ArcSegmentModel
            {
                StartPoint = startPoint,
                EndPoint = endPoint,
                ArcSize = new Size(radius, radius),
                IsLargeArc = arcAngle > 180
            });
        }
    }
    
    /// <summary>
    /// Uses the same geometry as GenerateAspecArcs, but fills SpecArcs, which the Spec overlay list
    /// shows.
    /// </summary>
    public void GenerateSpecArcs(double centerX, double centerY, double radius, int arcCount, double gapDegrees)
    {
        SpecArcs.Clear();

        double arcAngle = 360.0 / arcCount - gapDegrees;

        for (int i = 0; i < arcCount; i++)
        {
            double startAngle = i * (arcAngle + gapDegrees) + (gapDegrees / 2);
            double endAngle = startAngle + arcAngle;
            
            var startPoint = new Point(
                centerX + (radius * Math.Cos(startAngle * Math.PI / 180.0)),
                centerY + (radius * Math.Sin(startAngle * Math.PI / 180.0)));

            var endPoint = new Point(
                centerX + (radius * Math.Cos(endAngle * Math.PI / 180.0)),
                centerY + (radius * Math.Sin(endAngle * Math.PI / 180.0)));
            
            SpecArcs.Add(new ArcSegmentModel
            {
                StartPoint = startPoint,
                EndPoint = endPoint,
                ArcSize = new Size(radius, radius),
                IsLargeArc = arcAngle > 180
            });
        }
    }
}
