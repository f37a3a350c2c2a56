/*
 * Acts as the process-wide singleton that holds paths, runtime flags and the startup and shutdown
 * sequences for the application. Startup calls InitializeLogging, then
 * InitializeAndRestoreStateAsync, which loads licences and user data, replays saved navigation and
 * finally sets AppResourcesLoaded. Version checks combine the assembly version, an info.json
 * beside the executable and a remote POST, then cache the result. Shutdown runs in three calls:
 * RequestShutdown opens the progress window, FinishShutdown advances and closes it, and
 * FinalizeShutdown releases the single-instance mutex and closes the log.
 */
using AppearanceElementsApp.Core.Business.Global;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.Ometrix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Toasts;
using AppearanceElementsApp.Models.Updating;
using AppearanceElementsApp.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using AppearanceElementsApp.UI;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Views.HomePage;

namespace AppearanceElementsApp.Business.Services.App;

public partial class AppService : ObservableObject
{
    /// <summary>
    /// Set once by RequestShutdown and never cleared here, so a second request skips the whole
    /// sequence and only logs.
    /// </summary>
    public bool ShuttingDown { get; private set; }

    #region System Language
    /// <summary>
    /// Declared non-null through null!, so every reader depends on an assignment before first use.
    /// </summary>
    public static CultureInfo SystemCulture { get; set; } = null!;
    public static CultureInfo SystemUiCulture { get; set; } = null!;
    #endregion

    #region Environment and Product
    public static Assembly CurrentAssembly => Assembly.GetExecutingAssembly();
    /// <summary>
    /// Falls back to a fixed name when the assembly carries no company attribute.
    /// </summary>
    public static string CompanyName => (CurrentAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).FirstOrDefault() as AssemblyCompanyAttribute)?.Company ?? "Jalsavo Instruments Ltd.";
    public static string ProductName => (CurrentAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false).FirstOrDefault() as AssemblyProductAttribute)?.Product ?? "Jalsavo Appearance Elements 2";
    /// <summary>
    /// The dots are removed from the company name and spaces are kept. For example, company "A.B
    /// Ltd." and product "P" give &lt;local app data&gt;/AB Ltd/P.
    /// </summary>
    public static string LocalAppData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"{CompanyName.Replace(".", "")}", $"{ProductName}");
    /// <summary>
    /// Points at the install directory rather than at per-user data.
    /// </summary>
    public static string ToolsPath => Path.Combine(AppContext.BaseDirectory, "Assets", "Tools");

    /// <summary>
    /// The log subfolder name is fixed text here and is not read from the assembly version.
    /// </summary>
    public static string LogPath => Path.Combine(LocalAppData, "Logs", "2.4.4");
    public static string SettingsPath => Path.Combine(LocalAppData, "Settings");
    public static string IdConfigSettings => Path.Combine(SettingsPath, "IdDeviceConfigs");
    #endregion

    /// <summary>
    /// Hardware-derived id that is sent with each remote version check. It falls back to "---" when
    /// none is available.
    /// </summary>
    private readonly string _clientId = SystemHelper.GetUniqueHardwareId() ?? "---";
    /// <summary>
    /// A new value for each process. Removing the dashes leaves 32 hex characters, which are logged
    /// at startup and sent with version checks.
    /// </summary>
    private readonly string _sessionId = Guid.NewGuid().ToString().Replace("-", "");

    #region Local Version Info
    /// <summary>
    /// Reads info.json once and caches it in _localInfo. A missing file leaves the cache null, so
    /// the next call looks again. A read or parse failure is logged and also yields null.
    /// </summary>
    private ReleaseVersionInfo? GetLocalReleaseInfo()
    {
        if (_localInfo is not null)
            return _localInfo;

        try
        {
            var localReleasePath = Path.Combine(AppContext.BaseDirectory, "info.json");

            if (File.Exists(localReleasePath))
            {
                var jsonString = File.ReadAllText(localReleasePath);
                _localInfo = JsonConvert.DeserializeObject<ReleaseVersionInfo>(jsonString);
            }
        }
        catch (Exception exc)
        {
            RLog.Warning(exc, "Reading the local release info failed.");
            _localInfo = null;
        }
        return _localInfo;
    }
    #endregion

    #region Logging
    /// <summary>
    /// SendLogFile and the open helpers below use this to locate the current file and the session's
    /// file prefix.
    /// </summary>
    public string LogFilename => RLog.LogFilename;
    #endregion

    #region Global Events

    #region Shutdown
    /// <summary>
    /// RequestShutdown awaits this at its end. With several subscribers, invoking the delegate
    /// awaits only the task returned by the last handler.
    /// </summary>
    public event StartingShutdownHandler? StartingShutdown;
    public delegate Task StartingShutdownHandler();

    /// <summary>
    /// FinishShutdown awaits this before it marks the last progress step and closes the window.
    /// </summary>
    public event FinishedShutdownHandler? FinishedShutdown;
    public delegate Task FinishedShutdownHandler();
    #endregion

    #endregion

    public bool AppDataDirty { get; set; }

    #region AppIsUnstable
    private bool _appIsUnstable = false;
    public bool AppIsUnstable
    {
        get => _appIsUnstable;
        // Logs a warning on each assignment regardless of the value. MarkAppAsUnstable is the path
        // that also uploads logs and shows a toast.
        set
        {
            RLog.Warning("App has been marked as unstable.");
            _appIsUnstable = value;
        }
    }
    #endregion

    #region AppResourcesLoaded
    /// <summary>
    /// The toolkit generates the AppResourcesLoaded property from this field, and the change hook
    /// re-raises it as a plain event. It becomes true only at the end of
    /// InitializeAndRestoreStateAsync.
    /// </summary>
    [ObservableProperty]
    private bool _appResourcesLoaded = false;
    public event EventHandler? AppResourcesLoadedChanged;
    partial void OnAppResourcesLoadedChanged(bool value)
        => AppResourcesLoadedChanged?.Invoke(this, EventArgs.Empty);
    #endregion

	#region AppDeveloperPresent
	[ObservableProperty]
    private bool _appDeveloperPresent = false;
    public event EventHandler? DeveloperPresentChanged;
    /// <summary>
    /// Only a change to true logs, raises DeveloperPresentChanged and shows a timed toast.
    /// Switching back to false does nothing visible.
    /// </summary>
    partial void OnAppDeveloperPresentChanged(bool value)
    {
        if (value)
        {
			RLog.Warning("🚀 Developer mode activated.");
			DeveloperPresentChanged?.Invoke(this, EventArgs.Empty);
			ToasterService.Instance.AddToast(new ToastTimed(5000, "Developer Detected!", "Hello Developer, I've unlocked some features for you."));
		}
    }
	#endregion

    #region AesthetixKernel
    /// <summary>
    /// Generates an observable IsAesthetixKernelAutoStartEnabled property that defaults to enabled.
    /// </summary>
    [ObservableProperty]
    private bool _isAesthetixKernelAutoStartEnabled = true;
    #endregion

    #region LoadingStatusText
    /// <summary>
    /// InitializeAppAsync and InitializeAndRestoreStateAsync update this step by step. Each change
    /// raises LoadingStatusTextChanged for listeners that do not bind to the generated property.
    /// </summary>
    [ObservableProperty]
    private string _loadingStatusText;
    public event EventHandler? LoadingStatusTextChanged;
    partial void OnLoadingStatusTextChanged(string value)
        => LoadingStatusTextChanged?.Invoke(this, EventArgs.Empty);
    #endregion

    #region LoadingProgressValue
    /// <summary>
    /// Starts at 100. Each change raises LoadingProgressValueChanged.
    /// </summary>
    [ObservableProperty]
    private double _loadingProgressValue = 100;
    public event EventHandler? LoadingProgressValueChanged;
    partial void OnLoadingProgressValueChanged(double value)
        => LoadingProgressValueChanged?.Invoke(this, EventArgs.Empty);
    #endregion

    /// <summary>
    /// Available feature flags
    /// </summary>
    public static readonly string[] AvailableFeatureFlags = 
		ReflectionHelper.GetConstantValues<FeatureFlags>();

    #region Singleton
    /// <summary>
    /// Guards the lazy creation in Instance.
    /// </summary>
    private static readonly object _lock = new();
    private static AppService? _instance;
    /// <summary>
    /// Created by the first read of IsFirstInstance and released by FinalizeShutdown.
    /// </summary>
    private Mutex? _appMutex;
    private bool? _isFirstInstance;
    /// <summary>
    /// The lock serialises concurrent first reads, so ??= creates exactly one instance.
    /// </summary>
    public static AppService Instance
    {
        get
        {
            lock (_lock)
            {
                return _instance ??= new();
            }
        }
    }
    #endregion
    #region InitializeLogging
    /// <summary>
    /// Initializes the RilNet RLog service with application-specific settings.
    /// </summary>
    public void InitializeLogging()
    {
        // Console output is enabled only when a debugger is attached. The file name is the UTC
        // start time in yyyyMMdd-HHmmss form followed by "-ae.log". SendLogFile relies on that
        // suffix to find this session's files.
        RLog.Initialize(new RLogOptions
        {
            UseConsole = Debugger.IsAttached,
            UseFile = true,
            LogPath = LogPath,
            LogFilename = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-ae.log",
        });

        // GetCurrentVersion caches its string, so this also primes the value sent with remote
        // version checks.
        RLog.Info("Version: {Version}", GetCurrentVersion());
        RLog.Info("Session ID: {SessionId}", _sessionId);
    }
    #endregion

    #region GetVersionInformation
    /// <summary>
    /// Holds the cached result together with the flag that marks a load in progress.
    /// </summary>
    private AppVersionInfo? _versionInfo;
    private bool _versionLoading = false;
    private string? _currentVersionString;
    /// <summary>
    /// Returns the cached result unless forceReload is set. Otherwise it builds the current
    /// version, merges fields from info.json, then queries the remote version on a separate thread
    /// to decide UpdateStatus. If the remote call fails, the status stays RemoteStatusUnknown.
    /// </summary>
    public async Task<AppVersionInfo> GetVersionInformation(bool forceReload = false)
    {
        if (!forceReload && _versionInfo is not null)
            return _versionInfo;

        // A concurrent call without forceReload blocks for up to 5 seconds while the running load
        // finishes. If there is still no cached result after that, it starts its own load.
        if (_versionLoading && !forceReload)
        {
            SpinWait.SpinUntil(() => !_versionLoading, 5000);
            if (_versionInfo is not null)
                return _versionInfo;
        }

        // The finally block below clears this even when the load throws, so later callers never
        // wait on a dead load.
        _versionLoading = true;
        try
        {
            var currentVersionString = GetCurrentVersion();
            // For example, "1.4.2+abc" gives the parts 1, 4 and 2 with meta "abc". Plain "1.4.2"
            // gives meta null.
            var currentVersionParts = currentVersionString.Split('+')[0].Split(".");
            var currentVersionMeta = currentVersionString.Split('+').Length > 1 ? currentVersionString.Split('+')[1] : null;
            // IsDevMachine is true for a 0.0.0 base version, which GetCurrentVersion produces as
            // "0.0.0+devmachine" when the assembly has no version.
            var versionInfo = new AppVersionInfo()
            {
                CurrentVersion = new ReleaseVersionInfo()
                {
                    Version = currentVersionString
                },
                UpdateStatus = UpdateStatus.RemoteStatusUnknown,
                IsDevMachine = currentVersionParts[0] == "0" && currentVersionParts[1] == "0" && currentVersionParts[2] == "0"
            };

            var localInfo = GetLocalReleaseInfo();
            if (localInfo is not null)
            {
                // The with expressions copy the records and replace only the build time,
                // expiration date and category. The Version taken from the assembly is kept.
                versionInfo = versionInfo with
                {
                    CurrentVersion = versionInfo.CurrentVersion with
                    {
                        BuildTime = localInfo.BuildTime,
                        ExpirationDate = localInfo.ExpirationDate,
                        Category = localInfo.Category
                    }
                };
            }

            /* - Remote info */
            await AsyncHelper.RunInThread(async () =>
            {
                RLog.Info("Checking for updates...");

                // Returns null on any failure, and in that case versionInfo keeps the
                // RemoteStatusUnknown status.
                var remoteVersion = await GetRemoteVersion();
                RLog.Info("Available version: {Version}, current version: {CurrentVersion}", remoteVersion?.Version ?? "unknown", currentVersionString);
                if (remoteVersion is not null)
                {
                    // For example, a remote "1.5.0+xyz" splits into stable "1.5.0" and meta "xyz".
                    // Both remote and current versions need at least three numeric parts for the
                    // conversions below.
                    var versionParts = remoteVersion.Version.Split('+');
                    var stableVersion = versionParts.First();
                    var metaInfo = versionParts.Length > 1 ? versionParts[1] : null;
                    var availableVersionParts = stableVersion.Split(".");

                    // Compare versions
                    int availableMajor = Convert.ToInt32(availableVersionParts[0], CultureInfo.InvariantCulture);
                    int availableMinor = Convert.ToInt32(availableVersionParts[1], CultureInfo.InvariantCulture);
                    int availablePatch = Convert.ToInt32(availableVersionParts[2], CultureInfo.InvariantCulture);

                    int currentMajor = Convert.ToInt32(currentVersionParts[0], CultureInfo.InvariantCulture);
                    int currentMinor = Convert.ToInt32(currentVersionParts[1], CultureInfo.InvariantCulture);
                    int currentPatch = Convert.ToInt32(currentVersionParts[2], CultureInfo.InvariantCulture);

                    // Compares major, then minor, then patch. Remote 1.5.0 against current 1.4.9
                    // is an update. Remote 1.4.9 against current 1.5.0 is not, even though its
                    // patch is higher.
                    bool isUpdateAvailable =
                        (availableMajor > currentMajor) ||
                        (availableMajor == currentMajor && availableMinor > currentMinor) ||
                        (availableMajor == currentMajor && availableMinor == currentMinor && availablePatch > currentPatch);

                    bool isEqual = availableMajor == currentMajor && availableMinor == currentMinor && availablePatch == currentPatch;
                    // Equal numbers still count as an update when the current build has metadata
                    // that differs from the remote's. For example, current 1.4.2+a against remote
                    // 1.4.2+b, or against remote 1.4.2 with no metadata. A current version without
                    // metadata never takes this path.
                    isUpdateAvailable |= isEqual && currentVersionMeta is not null && currentVersionMeta != metaInfo;

                    versionInfo = versionInfo with
                    {
                        RemoteVersion = remoteVersion,
                        UpdateStatus = isUpdateAvailable ? UpdateStatus.Available : UpdateStatus.UpToDate
                    };
                }
                RLog.Info("Update status: {Status}", versionInfo.UpdateStatus.ToString());
            });

            // Cached before the event fires, so a handler that calls back without forceReload
            // receives this same result.
            _versionInfo = versionInfo;
            VersionInformationChecked?.Invoke(this, versionInfo);
        }
        finally { _versionLoading = false; }

        return _versionInfo;
    }
    #endregion

    #region GetCurrentVersion
    public static string AppName => Assembly.GetExecutingAssembly().GetName().Name!;

    /// <summary>
    /// The first read creates a named mutex keyed by the assembly name and requests ownership.
    /// isFirstInstance is false when another process already has a mutex of that name open. The
    /// answer is cached, so the mutex is created at most once per process.
    /// </summary>
    public bool IsFirstInstance
    {
        get
        {
            if (_isFirstInstance is not null) return _isFirstInstance.Value;
			_appMutex = new Mutex(true, AppName, out var isFirstInstance);
            _isFirstInstance = isFirstInstance;
            return _isFirstInstance.Value;
        }
    }
    public string GetCurrentVersion()
    {
        if (_currentVersionString is not null) return _currentVersionString;

        var currentVersionString =
            CurrentAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? CurrentAssembly.GetName().Version?.ToString() 
            ?? "0.0.0";
        // Only the literal fallback "0.0.0" gains the devmachine tag here, before the
        // normalisation below.
        if (currentVersionString == "0.0.0") currentVersionString = "0.0.0+devmachine";
        var parts = currentVersionString.Split('+');
        var versionParts = parts.First().Split(".");
        currentVersionString = $"{versionParts[0]}.{versionParts[1]}.{versionParts[2]}";
        if (parts.Length > 1)
            currentVersionString += "+" + parts[1];

        _currentVersionString = currentVersionString;
        return currentVersionString;
    }
    #endregion

    #region GetRemoteVersion
    /// <summary>
    /// Hold the last local info.json result and the last remote response.
    /// </summary>
    private ReleaseVersionInfo? _localInfo;
    private ReleaseVersionInfo? _remoteInfo;
    private const string _versionCheckBaseUrl = "https://updatecheck.jalsavoservice.example/";
    private const string _errorReportBaseUrl = "https://report.jalsavoservice.example/";

    public const bool ManualOverride = false;

    public const string ProductUri = "appearance-elements-2";
    /// <summary>
    /// Used both in the query string and in the text hashed into the request code. A category that
    /// starts with '#' makes GetRemoteVersion return null without any request.
    /// </summary>
    private const string _category = "release";

    /// <summary>
    /// POSTs the client id, session id and cached current version as JSON. The product, category
    /// and a SHA-256 code go in the query string. A non-success status or any exception yields
    /// null, and the response body is parsed into ReleaseVersionInfo.
    /// </summary>
    private async Task<ReleaseVersionInfo?> GetRemoteVersion()
    {
        if (_category[0] == '#') return null;

        try
        {
            // A new client is created and disposed for each check.
            using var httpClient = new HttpClient();

            var code = CryptoHelper.ToSha256($"ril-appearance-elements-2-{_category}-latest-lir");
            var url = $"{_versionCheckBaseUrl}?product={ProductUri}&category={_category}&version=latest&code={code}";
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                Client = _clientId,
                Session = _sessionId,
                CurrentVersion = _currentVersionString,
            }), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(url, content);
            if (!response.IsSuccessStatusCode)
                return null;

            var body = await response.Content.ReadAsStringAsync();
            var info = JsonConvert.DeserializeObject<ReleaseVersionInfo>(body);
            _remoteInfo = info;
            return info;
        }
        catch (Exception exc)
        {
            RLog.Warning(exc, "Fetching the remote release info failed.");
            return null;
        }
    }
    #endregion

    #region InitializeAppAsync
    /// <summary>
    /// Resolves localization and licence services from the container. Licence curation runs on the
    /// thread pool and finishes before the favourite devices and CNC settings load.
    /// </summary>
    private async Task InitializeAppAsync()
    {
        var locService = Ioc.Resolve<ILocalizationService>();
        var _licenceService = Ioc.Resolve<ILicenceService>();

        LoadingStatusText = locService.GetStringFromKey("LOC_Loading_Resources") + "...";
        await Task.Run(_licenceService.CurateStoredLicences);
        UserService.Instance.LoadFavouriteDeviceList();
        UserService.Instance.LoadCncSettings();

        LoadingStatusText = "Initialization complete.";
        RLog.Info("Application initialized.");
    }
    #endregion

    #region InitializeAndRestoreStateAsync
    /// <summary>
    /// The order is resources and licences first, then navigation. AppResourcesLoaded is set last,
    /// so its change event fires only after navigation is restored.
    /// </summary>
    public async Task InitializeAndRestoreStateAsync()
    {
        await InitializeAppAsync();

        LoadingStatusText = "Restoring State...";

        await RestoreNavigationStateAsync();

        AppResourcesLoaded = true;
    }
    #endregion

    #region RestoreNavigationStateAsync
    /// <summary>
    /// Restores the navigation state of the application.
    /// </summary>
    private async Task RestoreNavigationStateAsync()
    {
        // Replays the saved navigation actions in file order. Every failure path ends on the home
        // page, so the app never starts without a main view.
        var filePath = Path.Combine(SettingsPath, "NavigationState.json");

        if (!File.Exists(filePath))
        {
            // No navigation state file found, navigate to default page
            NavigationService.Instance.NavigateToMain<HomePageViewModel>();
            return;
        }

        try
        {
            // Read the JSON string from the file asynchronously
            var json = await File.ReadAllTextAsync(filePath);

            // Deserialize the JSON string into a NavigationState object
            var navigationState = JsonConvert.DeserializeObject<NavigationState>(json);

            // Check if navigation state and actions are available
            if (navigationState?.Actions == null || !navigationState.Actions.Any())
            {
                RLog.Warning("Navigation state file is present but contains no valid actions. Navigating to default page.");
                NavigationService.Instance.NavigateToMain<HomePageViewModel>();
                return;
            }

            bool mainNavigationSuccess = false;

            // Each action needs a type name that Type.GetType can resolve and an action of
            // NavigateToMain or NavigateToSub. Anything else is logged and skipped. Types outside
            // this assembly and the core library need an assembly-qualified name to resolve.
            foreach (var action in navigationState.Actions)
            {
                // Skip actions missing required fields
                if (string.IsNullOrWhiteSpace(action.ViewModelType) || string.IsNullOrWhiteSpace(action.Action))
                {
                    RLog.Warning("Navigation action is missing required fields. Skipping.");
                    continue;
                }

                // Resolve the ViewModel type
                var viewModelType = Type.GetType(action.ViewModelType);
                if (viewModelType == null)
                {
                    RLog.Warning($"ViewModel type '{action.ViewModelType}' could not be found. Skipping navigation action.");
                    continue;
                }

                // Execute the navigation action
                switch (action.Action)
                {
                    case "NavigateToMain":
                        NavigationService.Instance.NavigateToMain(viewModelType);
                        // Only main-level navigation counts, because sub navigation alone leaves
                        // no base page.
                        mainNavigationSuccess = true;
                        break;
                    case "NavigateToSub":
                        NavigationService.Instance.NavigateToSub(viewModelType);
                        break;
                    default:
                        RLog.Warning($"Unknown navigation action '{action.Action}'. Skipping.");
                        break;
                }
            }

            // If no main-level navigation was successful, navigate to default page
            if (!mainNavigationSuccess)
            {
                // A file that holds only NavigateToSub actions still ends on the home page after
                // they run.
                RLog.Warning("No valid main navigation actions were performed. Navigating to default page.");
                NavigationService.Instance.NavigateToMain<HomePageViewModel>();
            }
        }
        catch (Exception ex)
        {
            // Any exception while reading, parsing or navigating deletes the file, so the next
            // start goes straight to the default page.
            RLog.Error(ex, "Failed to load navigation state. Deleting corrupted state file.");
            File.Delete(filePath);
            NavigationService.Instance.NavigateToMain<HomePageViewModel>();
        }
    }
    #endregion

    #region SendLogFile
    /// <summary>
    /// Uploads every log file that shares this session's start-time prefix, and catches all
    /// exceptions so callers can fire and forget it.
    /// </summary>
    public async Task SendLogFile()
    {
        try
        {
            if (string.IsNullOrEmpty(LogFilename))
            {
                RLog.Warning("Tried to send log file, but LogFilename was empty.");
                return;
            }

            RLog.Info("Sending log file...");
            var url = GetReportUrl();
            var files = new List<string>();

            try
            {
                // For example, a current file named <stamp>-ae.log gives the prefix "<stamp>-" and
                // the pattern "<stamp>-*.log" in the log folder.
                var prefix = Path.GetFileName(LogFilename).Replace("ae.log", "");
                Directory.GetFiles(LogPath, prefix + "*.log").ToList().ForEach(files.Add);
            }
            catch (Exception exc)
            {
				RLog.Error(exc, "Unable to get all log files.");
				// If the folder listing fails, only the current file is sent.
				files = [LogFilename];
            }

			var response = await WebHelper.SendFiles(files, "file", url);
            // A null response and any non-success status are both logged with the body, or with
            // "null" when there is no response.
            if (response?.IsSuccessStatusCode != true)
            {
                var body = response != null ? await response.Content.ReadAsStringAsync() : "null";
                RLog.Warning("Unable to send log file. {body}", body);
			}
        }
        catch (Exception exc)
        {
            RLog.Warning(exc, "Unable to send log file.");
		}
    }
    #endregion

    #region OpenLogFile
    /// <summary>
    /// Opens Explorer with the current file selected. The path is quoted so that spaces survive in
    /// the /select argument.
    /// </summary>
    public void OpenLogFile()
    {
        if (!string.IsNullOrEmpty(LogFilename))
            AsyncHelper.RunAndForget(ShellHelper.StartProcess("explorer.exe", "/select,\"" + LogFilename + "\""));
    }
    public void OpenCurrentLogFileInEditor()
    {
		// Checks that the file exists before handing it to the shell, so a missing log only logs a
		// warning.
		if (string.IsNullOrEmpty(LogFilename) || !File.Exists(LogFilename))
		{
			RLog.Warning("Tried to open the current log file in the editor, but it does not exist.");
			return;
		}
		ShellHelper.ExecuteFile(LogFilename);
	}
    #endregion

    #region OpenChangelog
    /// <summary>
    /// Strips build metadata before building the link. For example, version "1.4.2+abc" and
    /// fromVersion "1.3.0" give the path versions/1.4.2 with query from=1.3.0. When both are null,
    /// the base changelog page opens.
    /// </summary>
    public void OpenChangelog(string? version = null, string? fromVersion = null)
    {
		version = version?.Contains('+') is true ? version.Split("+")[0] : version;
		fromVersion = fromVersion?.Contains('+') is true ? fromVersion.Split("+")[0] : fromVersion;
		ShellHelper.ExecuteFile("https://changelog.jalsavoservice.example/products/appearance-elements/" + 
			(version is not null ? "versions/" + version : "") +
			(fromVersion is not null ? "?from=" + fromVersion : ""));
    }
	#endregion

	#region Shutdown functions
	/// <summary>
	/// Created by RequestShutdown and advanced and closed by FinishShutdown.
	/// </summary>
	private IProcessProgressHandler? _shutdownProcess;
    /// <summary>
    /// Runs only once. It sets ShuttingDown and shows a three-step progress window. It then
    /// disconnects devices, cancels result services, drains sync for up to 10 seconds and awaits
    /// StartingShutdown. Each finished stage marks its own step in the window.
    /// </summary>
    public async Task RequestShutdown()
    {
        if (!ShuttingDown)
        {
            RLog.Info("AppService: Shutdown requested.");
            ShuttingDown = true;

            _shutdownProcess = Ioc.Resolve<IDialogService>().ShowProgressWindow("LOC_Application_Closing_Title", [
                "LOC_Application_Closing_Disconnecting_From_Devices",
                "LOC_Application_Closing_Finishing_Sync",
                "LOC_Application_Closing_Application_Shutdown",
            ]);

            await DeviceService.Instance.ShutdownAll();
			// The step index comes from the ShutdownProgress value, which has to match the
			// position of the matching text key in the list above.
			_shutdownProcess.SetProgress(1.0, (int)ShutdownProgress.DisconnectingFromDevices);
			await Task.Delay(300);
            ResultsServices.CancelAll();
			await Ioc.Resolve<IOmetrixSyncService>().StopAndDrain(TimeSpan.FromSeconds(10));
			_shutdownProcess.SetProgress(1.0, (int)ShutdownProgress.FinishingSync);
            await Task.Delay(150);
            if (StartingShutdown is not null)
                await StartingShutdown();
        }
        RLog.Info("AppService: Shutdown communicated.");
    }

    /// <summary>
    /// Awaits FinishedShutdown, marks the last step and closes the window. If RequestShutdown never
    /// ran, the null checks skip the window calls.
    /// </summary>
    public async Task FinishShutdown()
    {
        RLog.Info("AppService: Finishing shutdown...");

        if (FinishedShutdown is not null)
            await FinishedShutdown();

		RLog.Info("AppService: Shutdown finished.");

		_shutdownProcess?.SetProgress(1.0, (int)ShutdownProgress.ShuttingDown);
		await Task.Delay(300);
		_shutdownProcess?.Close();
    }

    /// <summary>
    /// Releases the mutex that IsFirstInstance created and closes the logger. It runs last because
    /// RLog is unusable afterwards. ReleaseMutex requires the calling thread to own the mutex.
    /// </summary>
    public void FinalizeShutdown()
    {
        if (_appMutex is not null)
        {
            _appMutex.ReleaseMutex();
            _appMutex = null;
        }
        RLog.Close();
    }

    /// <summary>
    /// Starts a hidden cmd process that waits delaySeconds + 2 seconds and then force-kills this
    /// process id, so the process ends even if the exit below hangs. For example, delaySeconds 3
    /// gives timeout /T 5. The method then waits delaySeconds and exits with code 1.
    /// </summary>
    public static async Task KillForcefully(int delaySeconds = 0)
    {
        // Start a detached process to wait and then kill the app

        Process.Start(new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/C timeout /T {delaySeconds + 2} /NOBREAK && taskkill /PID {Environment.ProcessId} /F",
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        });

        await Task.Delay(delaySeconds * 1000);

        Environment.Exit(1);
        Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// Sets the flag, which logs a warning, and starts the log upload without awaiting it. It then
    /// shows a localized toast about the unstable state.
    /// </summary>
    public void MarkAppAsUnstable()
    {
		AppIsUnstable = true;
		AsyncHelper.RunAndForget(SendLogFile());
		ToasterService.Instance.AddToast(new ToastBase("LOC_App_Is_Unstable_Title", "LOC_App_Is_Unstable_Description"));
	}

    #endregion
}
