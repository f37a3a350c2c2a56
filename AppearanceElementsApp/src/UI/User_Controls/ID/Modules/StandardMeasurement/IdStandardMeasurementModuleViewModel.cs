/*
 * A WPF view model for one ID device module, holding camera, overlay, graph, batch and pager state
 * for its view. It shares the singleton IdResultService with any other holder of that instance.
 * The constructor accepts only an IdDeviceAdaptor and subscribes to developer-mode and
 * cached-result changes. It then sets up columns, loads the persisted measurement settings while
 * saving is suppressed, and starts a results refresh without waiting for it. Measuring is allowed
 * only after a successful tare: Tare records whether it worked, and Measure copies the current
 * settings before handing them to RunMeasurements. The pager commands move the result service's
 * current page and its window of page buttons.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Base;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Visibility = System.Windows.Visibility;
using static AppearanceElementsApp.Business.Behaviors.MouseEventBehavior;

using System.Diagnostics;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.IO;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        // Services and Devices
        private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
        private readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
        private readonly IExportService _exportService = Ioc.Resolve<IExportService>();
        /// <summary>
        /// Assigned once in the constructor, which throws unless the device really is an
        /// IdDeviceAdaptor, so code after construction can use it without a null check.
        /// </summary>
        private readonly IdDeviceAdaptor _idDevice;
        /// <summary>
        /// Singleton result service; the constructor subscribes to its CachedCompositeResults, so
        /// this view model sees result changes made through any holder of the instance.
        /// </summary>
        private readonly IdResultService _resultsService = IdResultService.Instance;
        public ObservableCollection<IdDeviceColumn> AvailableColumns { get; } = new();
        [ObservableProperty]
        private ObservableCollection<IdDeviceColumn> _visibleColumns = [];


        // Camera state
        private CancellationTokenSource? _measurementCts;
        private CancellationTokenSource? _liveViewCts;
        private Task? _liveViewTask;
        private Task? _measurementTask;

        // Visual effects
        private readonly SolidColorBrush _roiStroke = Brushes.LimeGreen;
        private readonly SolidColorBrush _transmissionRoiStroke = Brushes.Orange;   
        private readonly SolidColorBrush _measurementAreaStroke = Brushes.DeepSkyBlue;
        private readonly SolidColorBrush _hazeRoiStroke = Brushes.Red;
        private readonly SolidColorBrush _alignmentLineStroke = Brushes.Yellow;
        private const string _roiRectPrefix = "RoiRect_";
        private const string _transmissionRoiRectPrefix = "TransRoiRect_";
        private const string _measurementAreaRectName = "MeasurementAreaRect";
        private const string _alignmentLineName = "AlignmentLine";
        private const string _hazeRoiRectPrefix = "HazeRoiRect_";
        private const string _liveTextOverlayName = "LiveTextOverlay";
        private DispatcherTimer? _liveTextFlashTimer;
        private bool _isLiveTextVisible;
        /// <summary>
        /// Read afresh from AppService on each access; OnDeveloperPresentChanged raises
        /// PropertyChanged for it so bindings pick up the new value.
        /// </summary>
        public bool DeveloperPresent => AppService.Instance.AppDeveloperPresent;

        [ObservableProperty]
        private bool _isBusy;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMeasureButtonEnabled))]
        private bool _isMeasureAvailable;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMeasureButtonEnabled))]
        private bool _isCancelling;
        [ObservableProperty]
        private int _userSetTimeInterval;
        [ObservableProperty]
        private string _isTimerActive = "Idle";
        [ObservableProperty]
        private int _userSetMeasurementCount = 1;
        /// <summary>
        /// True only when a valid tare has been recorded and no cancellation is in progress; both
        /// source fields notify this property, so the button updates when either changes.
        /// </summary>
        public bool IsMeasureButtonEnabled => IsMeasureAvailable && !IsCancelling;
        [ObservableProperty]
        private int _currentMeasureCount;
        [ObservableProperty]
        private double _timerProgress;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotSaving))]
        [NotifyCanExecuteChangedFor(nameof(ExportResultsCommand))]
        private bool _isSaving;
        /// <summary>
        /// Inverse of IsSaving for bindings; a change to IsSaving also makes ExportResultsCommand
        /// re-check whether it can execute.
        /// </summary>
        public bool IsNotSaving => !IsSaving;

        // ---- Measurement settings -----------------------------
        private readonly IdMeasurementSettingsService _measurementSettingsService = new();

        [ObservableProperty]
        private bool _isLoading;

        // Prevents write-back loops while we're populating the fields from disk / capabilities.
        private bool _suppressSettingsSave;

        [ObservableProperty]
        private bool _saveImages;

        [ObservableProperty]
        private bool _alignPerMeasurement;

        [ObservableProperty]
        private bool _autoExposePerMeasurement;

        /// <summary>
        /// The number of images to take for each measurement.
        /// </summary>
        [ObservableProperty]
        private int _imagesPerSample;

        /// <summary>
        /// Fixed choices from 1 to 10 for ImagesPerSample.
        /// </summary>
        public ObservableCollection<int> ImagesPerSampleOptions { get; } = new ObservableCollection<int>()
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10
        };

        // -------------------------------------------------------

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsTableReturnShown))]
        [NotifyPropertyChangedFor(nameof(IsTableViewActive))]
        private int _selectedViewIndex = 1;
        public List<IdCompositeResult> SelectedTableRows {get; set; } = [];
        /// <summary>
        /// View indices 0 and 3 show the return-to-table control; any other index counts as the
        /// table view being active, so the default index 1 starts in table view.
        /// </summary>
        public bool IsTableReturnShown => SelectedViewIndex is 0 or 3;
        public bool IsTableViewActive => !IsTableReturnShown;



        [ObservableProperty]
        private IdCompositeResult? _selectedTableRow;

        //Controls
        [ObservableProperty]
        private bool _isLiveViewOn;
        [ObservableProperty]
        private bool _isRoiOverlaysShown;
        /// <summary>
        /// Seven ROI names that SelectedGraphRoiIndex indexes into, giving a range of 0 to 6; for
        /// example index 4 selects "V1".
        /// </summary>
        public ObservableCollection<string> GraphRoiNames { get; } =
            ["H1", "H2", "H3", "H4", "V1", "V2", "V3"];
        [ObservableProperty]
        private int _selectedGraphRoiIndex;
        [ObservableProperty]
        private bool _isImageViewOpen;

        [ObservableProperty]
        private ImageSource? _imageDisplaySource;

        [ObservableProperty]
        private double _drawingCanvasWidth;
        [ObservableProperty]
        private double _drawingCanvasHeight;

        [ObservableProperty]
        private double _drawingCanvasZoom;

        // Graph
        [ObservableProperty]
        private ObservableCollection<GraphPoint> _esfPoints = [];
        [ObservableProperty]
        private ObservableCollection<GraphPoint> _lsfPoints = [];
        [ObservableProperty]
        private ObservableCollection<GraphPoint> _mtfPoints = [];

        // Elements
        [ObservableProperty]
        private ObservableCollection<UIElement> _elements = [];


        // Batches
        [ObservableProperty]
        private ObservableCollection<TableBatchLink> _visibleBatches = [];
        [ObservableProperty]
        private ObservableCollection<TableBatchLink> _overflowBatches = [];
        [ObservableProperty]
        private string _batchNameInput = string.Empty;
        [ObservableProperty]
        private bool _isBatchNameDialogOpen;
        [ObservableProperty]
        private bool _batchesLocked = true;
        private bool _isEditingBatch;
        private string _batchNameToEdit = string.Empty;

        #region IdViewSettingsService

        // Persistence
        private readonly IdViewSettingsService _viewSettingsService = new();
        /// <summary>
        /// Same role as _suppressSettingsSave, but for the ROI visibility flags mirrored to
        /// _viewSettingsService.Current.
        /// </summary>
        private bool _suppressViewSettingsSave;

        // ROI overlay visibility flags, synced to _viewSettingsService.Current.
        [ObservableProperty]
        private bool _showSharpnessRois = true;

        [ObservableProperty]
        private bool _showHazeRois = true;

        [ObservableProperty]
        private bool _showTransmissionRois = true;

        [ObservableProperty]
        private bool _showMeasurementArea = true;

        [ObservableProperty]
        private bool _showAlignmentLine = true;

        #endregion



        public AppearanceElementsApp.Business.Services.DeviceServices.ID.IdResultService ResultsService
        {
            get { return _resultsService; }
        }
        public IdStandardMeasurementModuleViewModel(DeviceBase device)
        {
            AppService.Instance.DeveloperPresentChanged += OnDeveloperPresentChanged;
            // A device of any other type fails here with an ArgumentException naming the type
            // actually received.
            _idDevice = device as IdDeviceAdaptor
                        ?? throw new ArgumentException($"Expected an {nameof(IdDeviceAdaptor)} but got {device.GetType().Name}.", nameof(device));
            // Starts the measure button from the device's stored tare state, so a device that was
            // already tared can measure at once.
            IsMeasureAvailable = _idDevice.HasValidTare;
            _resultsService.CachedCompositeResults.CollectionChanged += OnCachedResultsChanged;

            // Settings are loaded after columns are set up, and InitialRefresh is started but not
            // awaited because a constructor cannot await; its own try/catch logs any failure, so
            // the returned task does not fault.
            InitialiseColumns();
            LoadMeasurementSettings();
            InitialRefresh();
        }
        private async Task InitialRefresh()
        {
            try
            {
                // Refreshes the default module's results; the second argument is passed through as
                // true.
                await _resultsService.RefreshDataCascade(IdModule.Default, true);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Initial ID results refresh failed.");
            }
        }

        // Measurement settings
        private void LoadMeasurementSettings()
        {
            var current = _measurementSettingsService.Load();

            // While this flag is set, SaveMeasurementSettings returns at once, so the four
            // assignments below do not write back the values that were just read.
            _suppressSettingsSave = true;
            SaveImages = current.SaveImages;
            AlignPerMeasurement = current.AlignPerMeasurement;
            AutoExposePerMeasurement = current.AutoExposePerMeasurement;
            ImagesPerSample = current.ImagesPerSample;
            _suppressSettingsSave = false;
        }

        private void SaveMeasurementSettings()
        {
            // Skipped while LoadMeasurementSettings is filling the properties; at any other time
            // the whole current setting set is saved together.
            if (_suppressSettingsSave) return;
            _measurementSettingsService.Save(CurrentMeasurementSettings());
        }

        /// <summary>
        /// Builds a new settings object from the current property values on each call.
        /// </summary>
        private IdMeasurementSettings CurrentMeasurementSettings() => new()
        {
            SaveImages = SaveImages,
            AlignPerMeasurement = AlignPerMeasurement,
            AutoExposePerMeasurement = AutoExposePerMeasurement,
            ImagesPerSample = ImagesPerSample
        };
        private void RedrawOverlayElements()
        {
            // Only a BitmapSource can have overlays drawn on it; a null image or any other
            // ImageSource type returns without drawing.
            if (ImageDisplaySource is not BitmapSource baseImage)
            {
                return;
            }

            // Overlays are only drawn while they are switched on; this method removes nothing when
            // they are off.
            if (IsRoiOverlaysShown)
            {
                DrawRoiOverlays(baseImage);
            }
        }

        private void OnDeveloperPresentChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(DeveloperPresent));
        }

        [RelayCommand]
        [LogCommand]
        private async Task Tare()
        {
            try
            {
                // Cleared first, so if Tare throws, the device is left without a valid tare and
                // measuring stays blocked.
                _idDevice.HasValidTare = false;
                await _idDevice.Tare();
                // A tare that returns normally counts as valid only if the device still reports
                // itself connected.
                _idDevice.HasValidTare = _idDevice.Connected;
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Taring the ID device failed.");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Id_Tare_Failed", MessageIcons.Error);
            }
            // Runs after both success and failure, so the measure button always reflects the
            // outcome of the latest tare attempt.
            IsMeasureAvailable = _idDevice.HasValidTare;
        }

        /// <summary>
        /// Concurrent executions keep the command executable while a run is in progress; the
        /// IsCancelling check below is what refuses new runs during cancellation.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        [LogCommand]
        private async Task Measure()
        {
            if (IsCancelling) return;
            if (!_idDevice.HasValidTare)
            {
                _dialogService.ShowMessageBox("LOC_Information", "LOC_Id_Tare_Required", MessageIcons.Information);
                return;
            }
            try
            {
                // A count below one, such as 0 or -2, is raised to 1 so that at least one
                // measurement runs.
                if (UserSetMeasurementCount < 1)
                {
                    UserSetMeasurementCount = 1;
                }

                IsLiveViewOn = false;
                OpenMeasurementView();

                // The values are copied now, so toggling settings while RunMeasurements is in
                // progress does not change what that run uses.
                var snapshot = new IdMeasurementSettings
                {
                    SaveImages = SaveImages,
                    AlignPerMeasurement = AlignPerMeasurement,
                    AutoExposePerMeasurement = AutoExposePerMeasurement,
                    ImagesPerSample = ImagesPerSample
                };

                await RunMeasurements(snapshot);
            }
            // Cancellation of the measurement can throw an OperationCanceledException, but this is not an error, so it is only logged.
            catch (OperationCanceledException ocex)
            {
                RLog.Warning($"{ocex.Message} – {ocex.StackTrace}");
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Measurement_Error", ex.Message, MessageIcons.Error);
                RLog.Warning($"{ex.Message} – {ex.StackTrace}");
            }
        }

        [RelayCommand]
        [LogCommand]
        private void IncrementPage()
        {
            Models.PagerLink? cur = _resultsService.CurrentPage;
            // Page indices are zero-based, so with 5 pages and the current index at 4, the check 4
            // + 1 >= 5 stops at the last page.
            if (cur is null || cur.Index + 1 >= _resultsService.MeasurementPageCount) return;

            // If the next page has no button in the visible window, the window shifts by one, but
            // never to an offset at or past the page count; the page then moves forward by one
            // either way.
            if (!_resultsService.MeasurementPages.Any(e => e.Index == cur.Index + 1))
            {
                if (_resultsService.CurrentPageButtonsOffset < _resultsService.MeasurementPageCount)
                    ++_resultsService.CurrentPageButtonsOffset;
            }
            _resultsService.UpdatePageButtons(+1);
        }

        [RelayCommand]
        [LogCommand]
        private void DecrementPage()
        {
            Models.PagerLink? cur = _resultsService.CurrentPage;
            // Index 0 is the first page, so there is nothing before it.
            if (cur is null || cur.Index - 1 < 0) return;

            // Mirrors IncrementPage: if the previous page has no visible button, the window shifts
            // back by one, but never below offset 0.
            if (!_resultsService.MeasurementPages.Any(e => e.Index == cur.Index - 1))
            {
                if (_resultsService.CurrentPageButtonsOffset > 0)
                    --_resultsService.CurrentPageButtonsOffset;
            }
            _resultsService.UpdatePageButtons(-1);
        }

        [RelayCommand]
        [LogCommand]
        private void IncrementByPageLimit()
        {
            // The step moves the offset to the next multiple of the button limit; with a limit of
            // 5, offset 7 gives 5 - 2 = 3, and offset 10 gives a full step of 5.
            int step = _resultsService.PagerButtonLimit
                     - _resultsService.CurrentPageButtonsOffset % _resultsService.PagerButtonLimit;
            // Returns when stepping would reach or pass the end; with 12 pages, offset 7 and step
            // 3, the check 7 >= 9 is false, so it continues.
            if (_resultsService.CurrentPageButtonsOffset >= _resultsService.MeasurementPageCount - step) return;

            // The offset is capped at the page count minus the limit, so the last window still
            // holds a full set of buttons; in the example above, min(10, 12 - 5) keeps the offset
            // at 7.
            _resultsService.CurrentPageButtonsOffset = Math.Min(
                _resultsService.CurrentPageButtonsOffset + step,
                _resultsService.MeasurementPageCount - _resultsService.PagerButtonLimit);

            // The page moves by the full step even when the cap has reduced the change in offset.
            _resultsService.UpdatePageButtons(step);
        }
    }
}
