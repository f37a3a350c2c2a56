/*
 * Drives a 2D CNC table panel: it mirrors the table position reported by the shared CNC service,
 * jogs and homes the axes, keeps a list of points that can be saved as named profiles, and runs
 * measure or cut jobs over those points. Position data arrives through the service's
 * PositionUpdated event and goes to SyncPosition, which copies each changed axis into Current and
 * Position and then calls CheckForMovementCompletion to clear _commandInProgress. The async job
 * loops set that flag before each move and poll it every 10 ms, giving up after 10 s. Bed, profile
 * and offset choices are stored on the service singleton, so they outlive this view model. Dispose
 * must be called to unhook the position handler.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules;
using System.Windows;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;
using CommunityToolkit.Mvvm.Messaging;
using AppearanceElementsApp.Backend.Communications;

namespace AppearanceElementsApp.UI.User_Controls.Control2D
{
    public partial class Control2DManagerViewModel : ObservableRecipient, IDisposable
    {
        #region Fields

        /// <summary>
        /// Both services are process-wide singletons, so the selections written to them here are
        /// seen by every other instance of this panel.
        /// </summary>
        private readonly CNCService _cncService = CNCService.Instance;
        private readonly NavigationService _navigationService = NavigationService.Instance;
        
      
        [ObservableProperty] private bool _settingsOpen;
        [ObservableProperty] private bool _liveviewOpen;
        [ObservableProperty] private bool _jobModeEnabled;
        [ObservableProperty] private bool _openProfileSave ;
        [ObservableProperty] private bool _cutSelected;
        /// <summary>
        /// X and Y cut directions are kept mutually exclusive by the two toggle change hooks, so X
        /// is the starting cut axis.
        /// </summary>
        [ObservableProperty] private bool _isXToggled = true;
        [ObservableProperty] private bool _isYToggled;
        [ObservableProperty] private bool _isConnected;
        
        [ObservableProperty] private bool _homeFinished;
        /// <summary>
        /// Current values are the last position reported by the service, while the Position values
        /// are the targets sent with each move.
        /// </summary>
        [ObservableProperty] private double _currentX;
        [ObservableProperty] private double _currentY;
        [ObservableProperty] private double _currentZ;
        /// <summary>
        /// CutLength is the full cut travel, split evenly on both sides of a point, and CutDepth is
        /// used by its absolute value as the plunge depth.
        /// </summary>
        [ObservableProperty] private double _cutLength = 10;
        [ObservableProperty] private double _cutDepth = 30;
        [ObservableProperty] private string _currentProfileName = "";
        private Point3D _selectedPoint;
        public Point3D SelectedPoint { get { return _selectedPoint; } set { _selectedPoint = value; OnPropertyChanged(nameof(SelectedPoint)); } }
        private int _offsetX;
        private int _offsetY;
        /// <summary>
        /// Set to true before each wait loop and cleared by CheckForMovementCompletion when a
        /// position update matches the targets. A loop also ends after its 10 s timeout even if the
        /// flag is still set.
        /// </summary>
        private bool _commandInProgress;
        private ObservableCollection<BedTypes2D> _bedTypes = new();

        [ObservableProperty] private WriteableBitmap _imageSource;
        /// <summary>
        /// Float targets passed to JogToPosition and MoveToPosition. Jogs add steps to these
        /// values, not to the reported position.
        /// </summary>
        [ObservableProperty] private float _positionX;
        [ObservableProperty] private float _positionY;
        [ObservableProperty] private float _positionZ;
        

        /// <summary>
        /// Working point list. UpdatePoints refills it from the selected profile, and Accept copies
        /// it into a profile.
        /// </summary>
        public ObservableCollection<Point3D> Points { get; set; } = new();

        /// <summary>
        /// Null whenever the current device is not an AesthetixDevice, so live view does nothing
        /// then.
        /// </summary>
        public AesthetixDevice? AesthetixDevice => DeviceService.Instance.CurrentDevice as AesthetixDevice;
        private AesthetixModuleBaseViewModel? CurrentModule { get; set; }

        /// <summary>
        /// Canvas coordinates put X at origin 0 and flip Y from the bed height. With BedHeight 270
        /// and CurrentY 20, CurrentYCanvas is 250.
        /// </summary>
        public double CurrentXCanvas => _originX + CurrentX;
        public double CurrentYCanvas => _originY - CurrentY;

        /// <summary>
        /// Written through to the service because the boundary properties below read the offset
        /// from the service, not from this field.
        /// </summary>
        public int OffsetX
        {
            get => _offsetX;
            set
            {
                _offsetX = value;
                _cncService.OffsetX = value;
                OnPropertyChanged(nameof(OffsetX));
            }
        }

        public int OffsetY
        {
            get => _offsetY;
            set
            {
                _offsetY = value;
                _cncService.OffsetY = value;
                OnPropertyChanged(nameof(OffsetY));
            }
        }
        
        public ObservableCollection<BedTypes2D> BedTypes
        {
            get => _bedTypes;
            set
            {
                _bedTypes = value;
                OnPropertyChanged(nameof(BedTypes));
            }
        }
        
        /// <summary>
        /// When the service has no bed, the getter returns a new Small 270x270 instance on each
        /// call, so it never yields null. The setter compares references and copies the new size
        /// into BedWidth and BedHeight, which drive the canvas Y origin and the size passed to
        /// SetNewHome.
        /// </summary>
        public BedTypes2D SelectedBedType
        {
            get => _cncService.SelectedBed ?? new BedTypes2D {Name = "Small", Width = 270, Height = 270};
            set
            {
                if (_cncService.SelectedBed == value) return;
                _cncService.SelectedBed = value;
                OnPropertyChanged(nameof(SelectedBedType));
                if (value != null)
                {
                    BedWidth = value.Width;
                    BedHeight = value.Height;
                }
            }
        }

        public ObservableCollection<JobProfiles2D> Profiles => _cncService.Profiles;

        /// <summary>
        /// Selecting a different profile reloads Points from it, which discards any points added or
        /// removed since the last save.
        /// </summary>
        public JobProfiles2D SelectedProfile
        {
            get => _cncService.SelectedProfile;
            set
            {
                if (_cncService.SelectedProfile == value) return;
                _cncService.SelectedProfile = value;
                OnPropertyChanged(nameof(SelectedProfile));
                UpdatePoints();
            }
        }
        
        [ObservableProperty] private double _movementStep = 0.1;

        [ObservableProperty] private int _bedWidth = 270;
        [ObservableProperty] private int _bedHeight = 270;
        private int? _minY = 0;

        // to have better tracking of values, ranging from 0 -> depending on value
        #region Limits in Button direction -> therefore 0 has to be subtracted
        public double? CurrentXBoundaryMin => _originX + _minX;
        public double? CurrentXBoundaryMax => _originX + _maxX;

        /// <summary>
        /// Y bounds are mirrored like CurrentYCanvas. With a 270x270 bed and OffsetY 20, _maxY is
        /// 250, so CurrentYBoundaryMin is 270 and CurrentYBoundaryMax is 20.
        /// </summary>
        public double? CurrentYBoundaryMin => _originY - _minY;
        public double? CurrentYBoundaryMax => _originY - _maxY;

        private double _originX => 0;
        private double _originY => BedHeight;

        
        private int? _minX => _cncService.OffsetX;
        private int? _maxX => SelectedBedType?.Width - _cncService.OffsetX;
        private int? _maxY => SelectedBedType?.Height - _cncService.OffsetY;
        #endregion
        
        private string _selectedMode = "Measure";

        /// <summary>
        /// CutSelected becomes true only for the exact string "Cut", but StartMeasurementAsync runs
        /// the cut process for any mode other than "Measure".
        /// </summary>
        public string SelectedMode
        {
            get => _selectedMode;
            set
            {
                CutSelected = false;
                _selectedMode = value;
                if (value == "Cut")
                {
                    CutSelected = true;
                }
                OnPropertyChanged(nameof(SelectedMode));
            }
        }
        
        private ObservableCollection<string> _jobModes = new()
        {
            "Measure",
            "Cut"
        };

        public ObservableCollection<string> JobModes
        {
            get => _jobModes;
            set
            {
                _jobModes = value;
                OnPropertyChanged(nameof(JobModes));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The bed list must exist before SelectedBedType is chosen. The profile is chosen before
        /// the bed because its setter reloads Points.
        /// </summary>
        public Control2DManagerViewModel()
        {
            BedTypes = new ObservableCollection<BedTypes2D>
            {
                new()
                {
                    Name = "Small",
                    Width = 270,
                    Height = 270
                },
                new()
                {
                    Name = "Large",
                    Width = 520,
                    Height = 720
                },
            };
            
            // If the service has no profile, the first one is used. Otherwise the profile is
            // matched by name, and a name missing from the list yields null.
            SelectedProfile = _cncService.SelectedProfile == null && Profiles.Any() ? Profiles.First() : Profiles.FirstOrDefault(p => p.Name == _cncService.SelectedProfile?.Name);
            // Called explicitly because the SelectedProfile setter returns early when the service
            // already holds the same instance, and then Points would stay empty.
            UpdatePoints();
            // Matching by name against the newly built list gives a different instance than the
            // stored bed, so the setter runs and updates BedWidth and BedHeight. An unknown name
            // stores null, and the getter then falls back to Small.
            SelectedBedType = _cncService.SelectedBed == null && BedTypes.Any() ? BedTypes.First() : BedTypes.FirstOrDefault(p => p.Name == _cncService.SelectedBed?.Name);

            OpenControl();
        }

        /// <summary>
        /// Public so the panel can be reopened. Removing the handler before adding it keeps
        /// repeated calls from subscribing twice.
        /// </summary>
        public void OpenControl()
        {
            CurrentModule = _navigationService.CurrentModuleViewModel;
            
            // JobModeEnabled is only ever switched on here, never reset, when the current module
            // is the cross-cut adhesion one.
            if (CurrentModule is CrossCutAdhesionModuleViewModel)
            {
                JobModeEnabled = true;
            }
            
            IsConnected = _cncService.IsConnected;
            if (IsConnected)
            {
                // Connected from an earlier device page: follow the table's position here too
                _cncService.PositionUpdated -= CncServicePositionUpdated;
                _cncService.PositionUpdated += CncServicePositionUpdated;
            }
        }

        #endregion
        
        /// <summary>
        /// Only changed axes are copied, and each copied axis also overwrites its jog target, so
        /// later jogs continue from the reported position.
        /// </summary>
        private void SyncPosition()
        {

            if (CurrentX != _cncService.CurrentX)
            {
                CurrentX = _cncService.CurrentX;
                PositionX = (float)CurrentX;
            }

            if (CurrentY != _cncService.CurrentY)
            {
                CurrentY = _cncService.CurrentY;
                PositionY = (float)CurrentY;
            }

            if (CurrentZ != _cncService.CurrentZ)
            {
                CurrentZ = _cncService.CurrentZ;
                PositionZ = (float)CurrentZ;
            }
            
            CheckForMovementCompletion();
        }

        /// <summary>
        /// Setting X true forces Y false, and setting X false forces Y true. The nested change sees
        /// the flags differ and stops there, so the pair never ends equal.
        /// </summary>
        partial void OnIsXToggledChanged(bool value)
        {
            if (IsXToggled == IsYToggled)
            {
                IsYToggled = !IsXToggled;
            }
        }

        partial void OnIsYToggledChanged(bool value)
        {
            if (IsYToggled == IsXToggled)
            {
                IsXToggled = !IsYToggled;
            }
        }
        
        /// <summary>
        /// The canvas values are computed properties, so their change notice has to be raised by
        /// hand when the source changes.
        /// </summary>
        partial void OnCurrentXChanged(double value)
        {
            OnPropertyChanged(nameof(CurrentXCanvas));
        }
        
        partial void OnCurrentYChanged(double value)
        {
            OnPropertyChanged(nameof(CurrentYCanvas));
        }


        #region Commands

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void MoveX(string direction)
        {
            // The command parameter must parse as an integer, or int.Parse throws. For "-1" with
            // MovementStep 0.1 the target moves by -0.1.
            double step = int.Parse(direction) * MovementStep;
            PositionX += (float)step;
            _cncService.JogToPosition(PositionX, PositionY, PositionZ, 3000f);
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void MoveY(string direction)
        {
            double step = int.Parse(direction) * MovementStep;
            PositionY += (float)step;
            _cncService.JogToPosition(PositionX, PositionY, PositionZ, 3000f);
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void MoveZ(string direction)
        {
            double step = int.Parse(direction) * MovementStep;
            PositionZ += (float)step;
            _cncService.JogToPosition(PositionX, PositionY, PositionZ, 3000f);
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private async Task MoveHome()
        {
            // Waits up to 10 s for a position update that matches the targets, then sets the new
            // home to the bed size whether or not the wait timed out.
            _commandInProgress = true;
            _cncService.HomePosition();
            var stopwatch = Stopwatch.StartNew();
            while(_commandInProgress)
            {
                if (stopwatch.ElapsedMilliseconds > 10000) break;
                await Task.Delay(10);
            }
            
            _cncService.SetNewHome(BedWidth, BedHeight);
            HomeFinished = true;
        }

        private void CheckForMovementCompletion()
        {
            // Requires all three axes to match exactly, with each float target compared as a
            // double against the reported value.
            if (CurrentX == PositionX && CurrentY == PositionY && CurrentZ == PositionZ)
            {
                _commandInProgress = false;
            }
        }
        
        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void AddPoint()
        {
            // Stores the reported position, not the jog target, so a point is only accurate once
            // the table has reported its position.
            Points.Add(new Point3D(CurrentX, CurrentY, CurrentZ));
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void RemovePoint(Point3D point)
        {
            // Contains and Remove rely on Point3D equality, so a null or unlisted point is
            // ignored.
            if (point != null && Points.Contains(point))
            {
                Points.Remove(point);
            }
        }
        
        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void RemoveProfile(JobProfiles2D profile)
        {
            // Removing a profile leaves SelectedProfile and Points unchanged, even when the
            // removed profile is the selected one.
            if (profile != null && Profiles.Contains(profile))
            {
                _cncService.Profiles.Remove(profile);
            }
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        async Task StartMeasurementAsync()
        {
            // Measure mode sends a message to close the panel before moving; every other mode runs
            // the cut sequence.
            if(SelectedMode == "Measure")
            {
                WeakReferenceMessenger.Default.Send(new RequestClose2DManagerMessage());
                await MeasurementProcess();
            }
            else
            {
                await CutProcess();
            }
        }

        /// <summary>
        /// For each point, in list order, the table moves to the point and waits, then a
        /// measurement is triggered and awaited. With no module, the points are only visited.
        /// </summary>
        private async Task MeasurementProcess()
        {
            foreach (var point in Points)
            {
                PositionX = (float)point.X;
                PositionY = (float)point.Y;
                PositionZ = (float)point.Z;
                
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);

                _commandInProgress = true; 
                var stopwatch = Stopwatch.StartNew();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
   
                if (CurrentModule != null)
                {
                    CurrentModule.TakeMultipleMeasurementsCommand.Execute(null);
                    // Gives the measurement command 500 ms to start before polling
                    // MeasurementReceived.
                    await Task.Delay(500);

                    await Task.Run(() =>
                    {
                        // SpinUntil runs on a pool thread so the UI thread keeps running. It waits
                        // up to 50 s for MeasurementReceived, and a null device or communications
                        // object counts as not received.
                        SpinWait.SpinUntil(() => CurrentModule.AesthetixDevice?.Communications?.MeasurementReceived ?? false, 50000);
                    });
                }
            }
        }
        
        /// <summary>
        /// Each point is cut in five waited moves: to the point at Z 0, to the start of the cut, a
        /// plunge, a traverse to the end, and a lift to Z 0. With X toggled, point X 100 and
        /// CutLength 10, the cut runs from X 95 to X 105. With Y toggled and point Y 50, it runs
        /// from Y 55 to Y 45.
        /// </summary>
        private async Task CutProcess()
        {
            foreach (var point in Points)
            {
                PositionX = (float)point.X;
                PositionY = (float)point.Y;
                PositionZ = 0;
                
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);

                _commandInProgress = true; 
                var stopwatch = Stopwatch.StartNew();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
                
                // Only the toggled axis shifts; the other stays at the point's coordinate for the
                // whole cut.
                if(IsXToggled)
                {
                    PositionX = (float)(point.X - CutLength / 2);
                }
                else
                {
                    PositionY = (float)(point.Y + CutLength / 2);
                }
                
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);
                _commandInProgress = true; 
                stopwatch.Restart();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
                
                // Uses the absolute value, so CutDepth 30 and -30 both plunge to Z -30.
                PositionZ = -1 * Math.Abs((float)CutDepth);
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);
                
                _commandInProgress = true; 
                stopwatch.Restart();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
                

                if(IsXToggled)
                {
                    PositionX = (float)(point.X + CutLength / 2);
                }
                else
                {
                    PositionY = (float)(point.Y - CutLength / 2);
                }
                
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);
                _commandInProgress = true; 
                stopwatch.Restart();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
                
                PositionZ = 0;
                _cncService.MoveToPosition(PositionX, PositionY, PositionZ, 3000f);
                _commandInProgress = true; 
                stopwatch.Restart();
                while(_commandInProgress)
                {
                    if (stopwatch.ElapsedMilliseconds > 10000) break;
                    await Task.Delay(10);
                }
            }
        }
        
        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void SaveProfile()
        {
            // Prefilled with the selected profile's name so that accepting without renaming
            // overwrites that profile.
            CurrentProfileName = SelectedProfile == null ? "" : SelectedProfile.Name;
            OpenProfileSave = true;
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void Accept()
        {
            // A blank name returns early, which leaves the save dialog open.
            if (string.IsNullOrWhiteSpace(CurrentProfileName))
                return;

            // Profiles are matched by exact name. A match gets a new collection holding the same
            // Point3D objects as Points, and a new name adds a profile.
            var existingProfile = _cncService.Profiles?.FirstOrDefault(p => p.Name == CurrentProfileName);
            if (existingProfile == null)
            {
                var newProfile = new JobProfiles2D
                {
                    Name = CurrentProfileName,
                    Points = new ObservableCollection<Point3D>(Points)
                };
                _cncService.Profiles?.Add(newProfile);
            }
            else
            {
                existingProfile.Points = new ObservableCollection<Point3D>(Points);
            }
            
            OpenProfileSave = false;
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void Cancel()
        {
            CurrentProfileName = "";
            OpenProfileSave = false;
        }

        /// <summary>
        /// Copies the profile's point objects into the existing collection, so adding or removing
        /// points later does not change the profile until Accept saves them.
        /// </summary>
        private void UpdatePoints()
        {
            Points.Clear();
            if (SelectedProfile != null)
            {
                foreach (var point in SelectedProfile.Points)
                {
                    Points.Add(point);
                }
            }
        }
        
        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void ToggleSettings()
        {
            SettingsOpen = !SettingsOpen;
        }
        
        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void ToggleLiveview()
        {
            LiveviewOpen = !LiveviewOpen;
            
            // Opening live view sets the integration time, switches on the ring LEDs and starts
            // the camera. Closing switches off all LEDs, stops the FPS timer and the camera.
            if (LiveviewOpen)
            {
                if(AesthetixDevice != null)
                {
                    AesthetixDevice.AspecIntegrationTime = 50000;
                    AesthetixDevice.AllRingLedsSwitch(true);
                    AesthetixDevice.IsAspecCameraRunning = true;
                    AesthetixDevice.LiveViewState = true;
                }
            }
            else
            {
                if(AesthetixDevice != null)
                {
                    AesthetixDevice.AllLedsSwitch(false);
                    AesthetixDevice.FpsUpdateTimer.Stop();
                    AesthetixDevice.IsAspecCameraRunning = false;
                    AesthetixDevice.LiveViewState = false;
                }
            }
        }

        [RelayCommand]
        [AppearanceElementsApp.Base.Aspects.LogCommand]
        private void Connect()
        {
            // Acts as a toggle. The handler is subscribed only when starting, and removing it
            // first avoids a second subscription. It stays subscribed after stopping until
            // Dispose.
            if (_cncService.IsConnected)
            {
                _cncService.StopCommunication();
            }
            else
            {
                _cncService.StartCommunication();
                _cncService.PositionUpdated -= CncServicePositionUpdated;
                _cncService.PositionUpdated += CncServicePositionUpdated;
            }
            
            // Read back from the service after the call rather than assumed, so the flag shows
            // whether starting or stopping actually took effect.
            IsConnected = _cncService.IsConnected;
        }
        #endregion
        
        private void CncServicePositionUpdated(object sender, EventArgs e) => SyncPosition();

        public void Dispose()
        {
            // The CNC service outlives this table view: stop following its position
            _cncService.PositionUpdated -= CncServicePositionUpdated;
        }
    }
}
