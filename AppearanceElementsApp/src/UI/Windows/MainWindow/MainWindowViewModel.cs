using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Core.Business.Services.Download;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Toasts;
using AppearanceElementsApp.UI.User_Controls.LicenceManager;
using AppearanceElementsApp.UI.Views.DeveloperOptions;
using AppearanceElementsApp.UI.Views.InitialisationPage;
using AppearanceElementsApp.UI.Views.SystemCheck;
using AppearanceElementsApp.UI.Windows.AboutWindow;
using AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;
using AppearanceElementsApp.UI.Windows.FeedbackWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Ioc;
using System.Diagnostics;
using System.Windows;
using System.Windows.Shell;

namespace AppearanceElementsApp.UI.Windows.MainWindow;

using AboutWindow = AppearanceElementsApp.UI.Windows.AboutWindow.AboutWindow;
using FeatureFlagsWindow = AppearanceElementsApp.UI.Windows.FeatureFlagsWindow.FeatureFlagsWindow;
using FeedbackWindow = AppearanceElementsApp.UI.Windows.FeedbackWindow.FeedbackWindow;

/// <summary>
/// View-model for the main application window.
/// This class manages the main view content,
/// navigation, shared and initialisation logic.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    // DeveloperPresent and AppResourcesLoaded are bool properties
    // in the App Service. To notify the UI, these properties are handled
    // through the respective events being raised,
    // and both properties here are passthrough, with a
    // PropertyChanged being raised.
    public bool DeveloperPresent => AppService.Instance.AppDeveloperPresent;

    public bool AppResourcesLoaded => AppService.Instance.AppResourcesLoaded;

    /// <summary>
    /// Service to manage the different views inside the main window.
    /// </summary>
    public NavigationService NavService => NavigationService.Instance;

    [ObservableProperty]
    private string _title = (string)Application.Current.Resources["LOC_Application_Title"];

    [ObservableProperty]
    private AppVersionInfo? _versionInfo;

    /// Provides access to the 'New Version' label in the UI.
    public string? NewVersion => VersionInfo?.RemoteVersion?.Version;

    [ObservableProperty]
    private string _currentVersion = AppService.Instance.GetCurrentVersion();

    [ObservableProperty]
    private bool _updating;

    [ObservableProperty]
    private double _updateProgress;

    [ObservableProperty]
    private bool _updateIndeterminate;

    /// <summary>
    /// Keys are the percentages shown to the user and values the matching scale factors, e.g. 110
    /// maps to 1.1f.
    /// </summary>
    [ObservableProperty]
    private Dictionary<int, float> _scalePercentPresets = new()
    {
        { 130, 1.3f },
        { 120, 1.2f },
        { 110, 1.1f },
        { 100, 1.0f },
        { 90, 0.9f },
        { 80, 0.8f }
    };

    /// <summary>
    /// Read live from the toaster service; it is only re-read when OnToastsUpdated raises
    /// PropertyChanged.
    /// </summary>
    public int ToastCount => ToasterService.Instance.Toasts.Count;

    /// <summary>
    /// Builds a new list on every read, so a binding sees a changed instance each time
    /// PropertyChanged is raised for Toasts.
    /// </summary>
    public List<ToastBase> Toasts => [.. ToasterService.Instance.Toasts.Values];

    public AccountViewModel Account { get; } = Ioc.Resolve<AccountViewModel>();

    // Values of this dictionary should divide 100% evenly.
    public KeyValuePair<int, float> ScalePercentSelected
    {
        get
        {
            // When the application is restarting to log out, account is not available anymore.
            if (UserService.Instance.CurrentUser is null)
            {
                // Falls back to a literal 100% pair if the presets ever lose the 100 key.
                return ScalePercentPresets.FirstOrDefault(e => e.Key == 100, new(100, 1.0f));
            }
            return UserService.Instance.CurrentUser.SelectedScalePercent;
        }
        // Without a user the value is dropped, but PropertyChanged is still raised so the binding
        // re-reads the 100% fallback from the getter.
        set
        {
            if (UserService.Instance.CurrentUser is not null)
                UserService.Instance.CurrentUser.SelectedScalePercent = value;
            OnPropertyChanged(nameof(ScalePercentSelected));
        }
    }

    [ObservableProperty]
    private bool _blinkActive;

    private readonly IFeatureFlagService _featureFlagService = Ioc.Resolve<IFeatureFlagService>();

    private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();

    [ObservableProperty]
    private double _taskBarProgressValue;

    private TaskbarItemProgressState _taskBarProgressState;

    /// <summary>
    /// Paused always starts a blink loop, Error starts one only if none is running, and None stops
    /// it by clearing BlinkActive, which the loop polls. Any other enum value throws.
    /// </summary>
    public TaskbarItemProgressState TaskBarProgressState
    {
        get => _taskBarProgressState;
        set
        {
            _taskBarProgressState = value;
            OnPropertyChanged(nameof(TaskBarProgressState));
            switch (value)
            {
                case TaskbarItemProgressState.Paused:
                    BlinkActive = true;
                    AsyncHelper.RunAndForget(BlinkTaskbar());
                    break;
                case TaskbarItemProgressState.Error:
                    if (BlinkActive)
                        break;
                    BlinkActive = true;
                    AsyncHelper.RunAndForget(BlinkTaskbar());
                    break;
                case TaskbarItemProgressState.None:
                    BlinkActive = false;
                    break;
                case TaskbarItemProgressState.Indeterminate:
                case TaskbarItemProgressState.Normal:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    [ObservableProperty]
    private bool _alertPanelOpen;

    [ObservableProperty]
    private bool _isInitializationOverlayVisible;

    [ObservableProperty]
    private InitialisationPageViewModel? _initializationOverlayContent;

    [ObservableProperty]
    private bool _isUpdateModalVisible;

    [ObservableProperty]
    private bool _isLicenceManagerVisible;

    [ObservableProperty]
    private LicenceManagerViewModel? _licenceManagerViewModel;

    [ObservableProperty]
    private bool _isScreenshotInProgress;

    /// <summary>
    /// True if any Insiders feature flags are licensed to the current device.
    /// Used to conditionally show the Insiders sidebar link.
    /// </summary>
    public bool IsInsidersLinkVisible => _licenceService.HasInsidersLicense();

    /// <summary>
    /// True when the Ometrix feature flag is enabled. Used to conditionally
    /// show the OMetrix admin sidebar link.
    /// </summary>
    public bool IsOmetrixEnabled => _featureFlagService.IsEnabled("Ometrix");

    // This time span is bound to the overlay fade duration defined inside the XAML resources.
    private static readonly TimeSpan OverlayFadeDuration = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Applies to OnAppResourcesLoadedChanged, measured from the first render rather than from
    /// construction.
    /// </summary>
    private static readonly TimeSpan MinimumOverlayDisplayTime = TimeSpan.FromSeconds(1);
    private readonly IScreenshotService _screenshotService;
    /// <summary>
    /// Started by NotifyContentRendered, so time before the window is on screen does not count
    /// towards the minimum display time.
    /// </summary>
    private readonly Stopwatch _overlayOnScreen = new();

    /// <summary>
    /// Constructor for the <see cref="MainWindowViewModel"/>.
    /// </summary>
    public MainWindowViewModel()
    {
        // Pre-create the initialization content so it's ready when overlay becomes visible.
        InitializationOverlayContent = new InitialisationPageViewModel();
        // The overlay is visible from construction on and is only hidden once the app resources
        // report loaded.
        IsInitializationOverlayVisible = true;

        _screenshotService = Ioc.Resolve<IScreenshotService>();
        AppService.Instance.AppResourcesLoadedChanged += OnAppResourcesLoadedChanged;
        AppService.Instance.DeveloperPresentChanged += OnDeveloperPresentChanged;
        AppService.Instance.VersionInformationChecked += OnVersionInformationChecked;
        ToasterService.Instance.ToastsUpdatedAction += OnToastsUpdated;
        _screenshotService.ScreenshotProcessStateChanged += OnScreenshotProcessStateChanged;

        // Setting the state to None also clears BlinkActive, so no blink loop runs from a fresh
        // window.
        TaskBarProgressValue = 0;
        TaskBarProgressState = TaskbarItemProgressState.None;
        AlertPanelOpen = false;

        // A download may already be running. No progress callback is attached from here, so only
        // an indeterminate bar can be shown.
        if (Ioc.Resolve<IUpdateService>().DownloadActive)
        {
            UpdateIndeterminate = true;
            Updating = true;
        }

        // Initialize services and restore state.
        InitialiseApplicationAsync();
    }

    [LogCommand]
    [RelayCommand]
    private void NavigateSystemCheckView() =>
        NavigationService.Instance.NavigateToMain<SystemCheckViewModel>();

    [LogCommand]
    [RelayCommand]
    private void NavigateDeveloperOptionsView()
    {
        NavigationService.Instance.NavigateToMain<DeveloperOptionsViewModel>();
    }

    [LogCommand]
    [RelayCommand]
    private static void OpenLogs() => AppService.Instance.OpenLogFile();

    [LogCommand]
    [RelayCommand]
    private static void OpenCurrentLogFile() => AppService.Instance.OpenCurrentLogFileInEditor();

    [LogCommand]
    [RelayCommand]
    private void OpenChangelog()
    {
        AppService.Instance.OpenChangelog(VersionInfo?.RemoteVersion?.Version,
            VersionInfo?.CurrentVersion.Version);
    }

    [LogCommand]
    [RelayCommand]
    private void OpenLicenceManager() =>
        IsLicenceManagerVisible = true;

    [LogCommand]
    [RelayCommand]
    private void CloseLicenceManager()
    {
        // The licence check runs only when a current device exists.
        IsLicenceManagerVisible = false;
        // Recheck licences in case they changed.
        if (DeviceService.Instance.CurrentDevice is { } device)
            _licenceService.CheckLicences(device);
    }

    /// <summary>
    /// Triggered when the IsLicenceManagerVisible property changes.
    /// Creates or disposes the LicenceManagerViewModel accordingly.
    /// </summary>
    /// <param name="value">The new value of IsLicenceManagerVisible</param>
    partial void OnIsLicenceManagerVisibleChanged(bool value)
    {
        // A new view-model each time the manager opens, so nothing carries over from an earlier
        // session. Closing drops the reference.
        LicenceManagerViewModel = value ? new LicenceManagerViewModel() : null;
    }

    [LogCommand]
    [RelayCommand]
    private static void OpenAboutDialog() =>
        Ioc.Resolve<IDialogService>().ShowDialog(new AboutWindow());

    /// <summary>
    /// Initiates the process to take a screenshot of the contents of the window.
    /// </summary>
    [LogCommand]
    [RelayCommand]
    private void TakeScreenshot() => _screenshotService.TakeScreenshot();

    [LogCommand]
    [RelayCommand]
    private void SendFeedback()
    {
        // A failure while creating or showing the window is logged and reported to the user
        // instead of escaping the command.
        try
        {
            var window = new FeedbackWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var vm = new FeedbackWindowViewModel(window);
            window.DataContext = vm;
            window.ShowDialog();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to open feedback window.");
            Ioc.Resolve<IDialogService>().ShowMessageBox("Error", $"Failed to open feedback window: {ex.Message}", MessageIcons.Error);
        }
    }

    [LogCommand]
    [RelayCommand]
    private void SendBugReport()
    {
        try
        {
            var window = new FeedbackWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Same window as SendFeedback. Only the BugReport flag differs.
            var vm = new FeedbackWindowViewModel(window) { BugReport = true };
            window.DataContext = vm;
            window.ShowDialog();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to open feedback window.");
            Ioc.Resolve<IDialogService>().ShowMessageBox("Error", $"Failed to open feedback window: {ex.Message}", MessageIcons.Error);
        }
    }

    /// <summary>
    /// Opens the Insiders dialog, showing only feature flags
    /// that are licensed to the current device.
    /// </summary>
    [LogCommand]
    [RelayCommand]
    private void OpenInsidersDialog()
    {
        try
        {
            // Only the flags licensed to the current device are kept in the dialog.
            var allowedFlags = _licenceService.GetLicensedInsidersFeatures(DeviceService.Instance.CurrentDevice);
            var window = new FeatureFlagsWindow();
            var vm = new FeatureFlagsWindowViewModel(_featureFlagService);
            vm.FilterToInsiders(allowedFlags);
            window.DataContext = vm;
            Ioc.Resolve<IDialogService>().ShowDialog(window);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to open Insiders dialog.");
            Ioc.Resolve<IDialogService>().ShowMessageBox("Error", $"Failed to open Insiders dialog: {ex.Message}", MessageIcons.Error);
        }
    }

    [LogCommand]
    [RelayCommand]
    private async Task UpdateNow()
    {
        // Without a known remote version there is nothing to download.
        if (VersionInfo?.RemoteVersion == null)
            return;

        var updateService = Ioc.Resolve<IUpdateService>();
        var userDialog = Ioc.Resolve<IDialogService>();
        // Set before the download starts, so OnVersionInformationChecked does not reopen the modal
        // while the download runs.
        Updating = true;
        try
        {
            // A null or empty path skips the installer prompt. The finally block still resets the
            // state.
            var setupPath = await updateService.DownloadUpdate(VersionInfo, UpdateProgressAction);
            if (!string.IsNullOrEmpty(setupPath))
            {
                var runUpdate = userDialog.ShowYesNoMessageBox("LOC_Run_Installer", "LOC_Ask_Run_Installer");
                if (!runUpdate)
                {
                    Updating = false;
                    return;
                }
                updateService.RunInstaller(setupPath);
            }
        }
        catch (Exception ex)
        {
            // Any download or installer failure falls back to opening the download page in the
            // shell.
            RLog.Warning(ex, "Unable to download update. Switching to manual download.");
            // Instead, continue to manually directing the user to the download website.
            var downloadService = Ioc.Resolve<IDownloadService>();
            ShellHelper.ExecuteFile(downloadService.DownloadFallbackUrl);
        }
        finally
        {
            // Runs after success, after a declined install and after a failure alike, so the modal
            // never stays open after an attempt.
            Updating = false;
            IsUpdateModalVisible = false;
        }
    }

    [LogCommand]
    [RelayCommand]
    private void DismissUpdate()
    {
        // The toast keeps a callback that reopens the modal later. NewVersion is taken at the
        // moment of dismissal.
        IsUpdateModalVisible = false;
        ToasterService.Instance.AddToast(new UpdateToast("LOC_Update_Available",
            NewVersion, ()=> { IsUpdateModalVisible = true; }));
    }

    /// <summary>
    /// When the window fist renders, start the stopwatch.
    /// </summary>
    public void NotifyContentRendered()
    {
        // Starts only once, and only while the overlay is still showing. A render after the
        // resources have loaded does not restart it.
        if (!_overlayOnScreen.IsRunning && IsInitializationOverlayVisible)
            _overlayOnScreen.Start();
    }

    /// <summary>
    /// Whenever the app resources are loaded or unloaded, hide or show the initialisation overlay.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnAppResourcesLoadedChanged(object sender, EventArgs e)
    {
        // Unloading shows the overlay immediately, with no minimum time and no fade delay.
        if (!AppResourcesLoaded)
        {
            // Show the initialisation overlay again if app resources are unloaded.
            IsInitializationOverlayVisible = true;
            OnPropertyChanged(nameof(AppResourcesLoaded));
            return;
        }

        // Keep the overlay visible for at least the minimum time to prevent jarring flashes.
        var elapsed = _overlayOnScreen.Elapsed;
        // Example: resources load 300 ms after the first render, so this waits a further 700 ms.
        // If the window has not rendered yet, elapsed is zero and the full second is waited.
        if (elapsed < MinimumOverlayDisplayTime)
            await Task.Delay(MinimumOverlayDisplayTime - elapsed);

        IsInitializationOverlayVisible = false;
        OnPropertyChanged(nameof(AppResourcesLoaded));
        // The content stays until the fade-out has finished, so the overlay does not go blank
        // while fading. Only then is it disposed.
        await Task.Delay(OverlayFadeDuration);
        InitializationOverlayContent?.Dispose();
        InitializationOverlayContent = null;
    }

    private void OnDeveloperPresentChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(DeveloperPresent));
    }

    /// <summary>
    /// Whenever a new toast alert is added, update the main window.
    /// </summary>
    /// <param name="alert"></param>
    private void OnToastsUpdated(ToastBase alert)
    {
        // Open the panel if a timed alert has been added.
        if (alert is ToastTimed)
            AlertPanelOpen = true;
        // Both are raised because Toasts is rebuilt on every read and the count may have changed.
        OnPropertyChanged(nameof(ToastCount));
        OnPropertyChanged(nameof(Toasts));
    }

    private void OnScreenshotProcessStateChanged(object sender, bool isActive)
    {
        IsScreenshotInProgress = isActive;
    }

    private async Task InitialiseApplicationAsync()
    {
        // State is restored before the update check runs.
        await AppService.Instance.InitializeAndRestoreStateAsync();
        await CheckForUpdatesAsync();
    }

    private async Task CheckForUpdatesAsync(bool forceReload = false)
    {
        try
        {
            // The assignment also raises NewVersion through OnVersionInfoChanged. If the check
            // throws, the previous VersionInfo is kept and the failure is only logged.
            VersionInfo = await AppService.Instance.GetVersionInformation(forceReload);
            // Unlike the event handler, this first check opens the modal whenever an update is
            // available, without comparing it against an offered version.
            if (VersionInfo.UpdateStatus == UpdateStatus.UpdateAvailable)
                IsUpdateModalVisible = true;
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Update check failed.");
        }
    }

    private async Task BlinkTaskbar()
    {
        // Each cycle lasts 800 ms and BlinkActive is checked only between cycles. After it is
        // cleared, the current cycle finishes and ends with the value at 0.
        await AsyncHelper.RunInThread(() =>
        {
            while (BlinkActive)
            {
                Thread.Sleep(400);
                TaskBarProgressValue = 1;
                Thread.Sleep(400);
                TaskBarProgressValue = 0;
            }
        });
    }

    private void UpdateProgressAction(double progress)
    {
        // A negative value means the total size is unknown. Otherwise a fraction is expected, e.g.
        // 0.42 shows as 42.
        if (progress < 0)
        {
            UpdateIndeterminate = true;
            return;
        }

        UpdateIndeterminate = false;
        UpdateProgress = progress * 100;
    }


    partial void OnVersionInfoChanged(AppVersionInfo? value)
    {
        // NewVersion is derived from VersionInfo and has no change notification of its own.
        OnPropertyChanged(nameof(NewVersion));
    }
}
