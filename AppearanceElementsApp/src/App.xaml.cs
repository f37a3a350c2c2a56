using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Ometrix;
using AppearanceElementsApp.Business.Services.Scheduling;
using AppearanceElementsApp.Core.Business.Mapper;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Services;
using AppearanceElementsApp.UI.Windows.SplashScreen;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Logger.Extensions;
using Jalsavo.SeltaVex.Services.Ioc;
using Microsoft.Extensions.Hosting;
using AppearanceElementsApp.UI.Windows.MainWindow;
using MainWindow = AppearanceElementsApp.UI.Windows.MainWindow.MainWindow;

namespace AppearanceElementsApp;

/// <summary>
/// The Appearance Elements application: starts the single instance (logging, failure handling, resources, services,
/// users) and shows the main window; on exit saves the navigation state and the users and stops the services.
/// </summary>
public partial class App : Application
{
    #region Fields

    private IHost _host;
    private bool _isFirstInstance;

    #endregion

    #region Start

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // This is set before the splash window is shown, so closing the splash or the main window
        // never ends the process. The app only exits through the explicit Shutdown calls.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // One instance only: bring the running one forward
        _isFirstInstance = AppService.Instance.IsFirstInstance;
        // A second instance only activates the running window and quits. Because _isFirstInstance
        // stays false, OnExit skips FinalizeShutdown.
        if (!_isFirstInstance)
        {
            WindowActivator.TryActivateExistingWindow(AppService.AppName);
            Shutdown();
            return;
        }

        // The cultures are captured before logging and the services start.
        AppService.SystemCulture = CultureInfo.CurrentCulture;
        AppService.SystemUiCulture = CultureInfo.CurrentUICulture;

        AppService.Instance.InitializeLogging();
        // The failure handlers are attached after logging is set up, so even the earliest failure
        // gets logged.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        var splash = new SplashScreenWindow();
        // The status can change on any thread, so the splash update is marshalled to the UI
        // dispatcher.
        AppService.Instance.LoadingStatusTextChanged += (_, _) =>
            Dispatcher.Invoke(() => splash.SetStatus(AppService.Instance.LoadingStatusText));
        splash.Show();

        try
        {
            // The resources of App.xaml (strings, templates) are merged before any view model is created
            MapperRegistration.Register();

            splash.SetStatus("Starting services...");
            _host = Host.CreateDefaultBuilder(e.Args)
                .UseRLog()
                .ConfigureServices((_, services) => RegisterServices(services))
                .Build();
            // Ioc must be ready before StartAsync and before anything that resolves through Ioc.
            // That includes UserService's static fields and AesthetixCommunications' dialog
            // service.
            Ioc.Initialize(_host.Services);
            // This starts the hosted services, including VaultService.
            await _host.StartAsync();

            // The services are started before the users are loaded and before the main window is
            // resolved.
            await InitializeServicesAsync();

            splash.SetStatus("Loading users...");
            await LoadCurrentUserAsync();

            var window = Ioc.Resolve<MainWindow>();
            // Assigning MainWindow makes this the application's main window.
            window.DataContext = new MainWindowViewModel();
            MainWindow = window;
            window.Show();
        }
        catch (Exception ex)
        {
            RLog.Fatal(ex, "Application start failed.");
            MessageBox.Show(ex.Message, AppService.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
            // Exit code 1 marks a failed start. Shutdown must be called here because ShutdownMode
            // is explicit; the finally block still closes the splash.
            Shutdown(1);
        }
        finally
        {
            splash.Close();
        }
    }

    /// <summary>
    /// Starts the services that wait for the container: keyboard shortcuts, screenshots, Ometrix synchronisation,
    /// the scheduled jobs (update check), and the device SDK's calibration and scanners.
    /// </summary>
    private async Task InitializeServicesAsync()
    {
        Ioc.Resolve<IShortcutService>().Initialize();
        await Ioc.Resolve<IScreenshotService>().Initialize();
        Ioc.Resolve<IOmetrixSyncService>().Initialize();
        await Ioc.Resolve<IOrchestrationService>().Initialize();

        // Calibration is set before DeviceService is first created below.
        CommsService.Instance.Calibration = Ioc.Resolve<IDevicesCalibrationService>();

        // Creating the device service registers the SDK's device classes and scanners
        _ = DeviceService.Instance;

        // The exit steps only run once the main window's shutdown raises FinishedShutdown.
        AppService.Instance.FinishedShutdown += OnFinishedShutdownAsync;
    }

    /// <summary>
    /// Loads the users and makes the first one current (creating it on the first run) with its configured modules.
    /// </summary>
    private static async Task LoadCurrentUserAsync()
    {
        var users = UserService.Instance;
        await users.LoadUsersAsync();

        // A null or empty list gets one new user named after the Windows account. The first user
        // in the list always becomes current.
        if (users.AvailableUsers is not { Count: > 0 })
        {
            users.AvailableUsers = [new User(Environment.UserName)];
        }

        var user = users.AvailableUsers[0];
        // The options are created first and then updated, and both steps happen before the presets
        // load.
        UserService.CreateUserConfiguredModuleOptions(user, false);
        UserService.UpdateUserConfiguredModuleOptions(user);
        // The parameter presets of every configured module, with the locked defaults (also on the first run)
        await users.LoadModulePresets();
        // The user is made current last, so it already carries its options and presets when it
        // becomes current.
        users.CurrentUser = user;
    }

    #endregion

    #region Exit

    /// <summary>
    /// The main window's shutdown has disconnected the devices: keep the navigation state and the users, stop the
    /// scheduled jobs and the services.
    /// </summary>
    private async Task OnFinishedShutdownAsync()
    {
        // The state and users are saved while the services are still running, before the
        // orchestration and the host stop.
        NavigationService.Instance.SaveState();
        await UserService.Instance.SaveUsersAsync();
        await Ioc.Resolve<IOrchestrationService>().Shutdown();
        await _host.StopAsync();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // _host is null for a second instance, or when startup failed before Build completed.
        _host?.Dispose();
        if (_isFirstInstance)
        {
            AppService.Instance.FinalizeShutdown();
        }

        base.OnExit(e);
    }

    #endregion

    #region Failures

    /// <summary>
    /// Handled = true keeps the dispatcher running. False lets the exception end the application.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) =>
        e.Handled = HandleFailure(FailureOrigin.Dispatcher, e.Exception, false);

    /// <summary>
    /// An AppDomain failure cannot be marked handled, so the return value is ignored. When
    /// IsTerminating is true, the process ends anyway.
    /// </summary>
    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) =>
        HandleFailure(FailureOrigin.AppDomain, e.ExceptionObject as Exception, e.IsTerminating);

    private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        if (HandleFailure(FailureOrigin.UnobservedTask, e.Exception, false))
        {
            // The exception is only marked observed when the application carries on.
            e.SetObserved();
        }
    }

    /// <summary>
    /// Logs an unhandled exception and does what <see cref="FailurePolicy"/> decides.
    /// </summary>
    /// <returns>Whether the application carries on.</returns>
    private static bool HandleFailure(FailureOrigin origin, Exception exception, bool runtimeIsTerminating)
    {
        // The policy's decision is logged together with the exception before it is acted on.
        var response = FailurePolicy.Decide(origin, exception, runtimeIsTerminating);
        RLog.Error(exception, "Unhandled exception from {Origin}: {Response}", origin, response);

        switch (response)
        {
            case FailureResponse.Ignore:
                return true;
            case FailureResponse.MarkUnstable:
                // Off the UI thread: it uploads the log
                Task.Run(AppService.Instance.MarkAppAsUnstable);
                return true;
            default:
                // The kill task is not awaited. Returning false tells the caller the application
                // does not carry on.
                _ = AppService.KillForcefully();
                return false;
        }
    }

    #endregion
}
