using System.Reflection;
using AppearanceElementsApp.Business.Converters.Aesthetix;
using AppearanceElementsApp.Business.Converters.Tams;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.Feedback;
using AppearanceElementsApp.Business.Services.Help;
using AppearanceElementsApp.Business.Services.JsonWebToken;
using AppearanceElementsApp.Business.Services.Ometrix;
using AppearanceElementsApp.Business.Services.Scheduling;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Attributes;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using AppearanceElementsApp.Core.Business.Services.Download;
using AppearanceElementsApp.Core.Business.Services.Localization;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.Services;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.EffectFinish;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.PolishingQuality;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.ScratchLinear;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.SurfaceBrilliance;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Texture;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.HighGloss;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.LowGloss;
using AppearanceElementsApp.UI.Views.AesthetixDeviceView;
using AppearanceElementsApp.UI.Views.DataCollectionPage;
using AppearanceElementsApp.UI.Views.DeveloperOptions;
using AppearanceElementsApp.UI.Views.DeviceBrowser;
using AppearanceElementsApp.UI.Views.HomeMenu;
using AppearanceElementsApp.UI.Views.HomePage;
using AppearanceElementsApp.UI.Views.IdDeviceView;
using AppearanceElementsApp.UI.Views.OptimapReader;
using AppearanceElementsApp.UI.Views.SystemCheck;
using AppearanceElementsApp.UI.Views.TamsDeviceView;
using AppearanceElementsApp.UI.Views.WelcomeTitle;
using AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;
using AppearanceElementsApp.UI.Windows.MainWindow;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Business.DependencyInjection;
using Jalsavo.SeltaVex.Licensing;
using Jalsavo.SeltaVex.Identity;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.SeltaVex.Services.Network;
using Jalsavo.SeltaVex.Services.Processes;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Microsoft.Extensions.DependencyInjection;
using Ometrix.Services;
using AesthetixVisualDemoModuleViewModel = AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo.VisualDemoModuleViewModel;
using CurrentLicenceManagerViewModel = AppearanceElementsApp.UI.User_Controls.LicenceManager.LicenceManagerViewModel;
using DbResultViewerControlViewModel = AppearanceElementsApp.UI.User_Controls.DbResultViewer.DbResultViewerControlViewModel;
using IdMeasurementComponentToResultConverter = AppearanceElementsApp.Business.Converters.ID.IdMeasurementComponentToResultConverter;
using MainWindow = AppearanceElementsApp.UI.Windows.MainWindow.MainWindow;
using OldLicenceManagerViewModel = AppearanceElementsApp.UI.Views.LicenceManager.LicenceManagerViewModel;
using TamsVisualDemoModuleViewModel = AppearanceElementsApp.UI.User_Controls.Tams.Modules.VisualDemo.VisualDemoModuleViewModel;

namespace AppearanceElementsApp;

public partial class App
{
    #region Services

    /// <summary>
    /// Registers every service and view model the application resolves through <c>Ioc</c>, constructor injection,
    /// <c>IDialogService.ShowDialog&lt;TDialog, TViewModel&gt;</c> or navigation. Services are singletons; view models
    /// are transient (navigation disposes them), except those marked <see cref="SingletonViewModelAttribute"/> and the
    /// database viewer's, which its control, pop-out window and loading behaviour share.
    /// </summary>
    private static void RegisterServices(IServiceCollection services)
    {
        // Shell and shared services (AppearanceElementsApp.Core, Jalsavo.SeltaVex)
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<IDialogService, DialogService>();
        // A factory is used because the constructor takes the settings path and the list of flags,
        // which the container cannot supply.
        services.AddSingleton<IFeatureFlagService>(_ => new FeatureFlagService(AppService.SettingsPath, AppService.AvailableFeatureFlags));
        services.AddSingleton<IDownloadService, DownloadService>();
        services.AddSingleton<ISystemCheckService, SystemCheckService>();
        services.AddSingleton<IFreePortService, FreePortService>();
        services.AddSingleton<IProcessesService, ProcessesService>();
        services.AddSingleton(_ => UserService.Instance); // its static fields resolve services, so not before Ioc.Initialize
        services.AddSingleton<MainWindow>();

        // Licences
        services.AddSingleton<ILicenceKeyProvider, AeLicenceKeyProvider>();
        services.AddSingleton<ILicenceService, LicenceService>();

        // Modules, results and the vault
        services.AddSingleton<IAesthetixModuleService, AesthetixModuleService>();
        services.AddSingleton<ITamsModuleService, TamsModuleService>();
        services.AddSingleton<IAesthetixParameterService, AesthetixParameterService>();
        services.AddSingleton<IAlgorithmService, AlgorithmService>();
        services.AddSingleton<ICalibrationService, CalibrationService>();
        // VaultService is registered once under its own type. The interface and the hosted-service
        // registrations below both resolve that one instance, so the service the host starts and
        // stops is the same one the app uses.
        services.AddSingleton<VaultService>();
        services.AddSingleton<IVaultService>(provider => provider.GetRequiredService<VaultService>());
        // A hosted service is started by _host.StartAsync and stopped by _host.StopAsync in
        // App.xaml.cs.
        services.AddHostedService(provider => provider.GetRequiredService<VaultService>());
        // These are three closed generic types, so each converter is found by its result type and
        // none replaces another.
        services.AddSingleton<IMeasurementResultConverter<AesthetixCompositeResult>, AesthetixMeasurementComponentToResultConverter>();
        services.AddSingleton<IMeasurementResultConverter<TamsCompositeResult>, TamsMeasurementComponentToResultConverter>();
        services.AddSingleton<IMeasurementResultConverter<IdCompositeResult>, IdMeasurementComponentToResultConverter>();
        services.AddSingleton<IExportRecoveryService, ExportRecoveryService>();
        services.AddSingleton<IExportService, ExportService>();
        // The SDK registers its own services here. If a service type is registered again later in
        // this method, that later registration is the one a single resolve returns.
        services.AddDevicesSdk();

        // Application services
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<IScreenshotService, ScreenshotService>();
        services.AddSingleton<IShortcutService, ShortcutService>();
        services.AddSingleton<ILogCollectionService, LogCollectionService>();
        services.AddSingleton<ISchedulingService, SchedulingService>();
        services.AddSingleton<IOrchestrationService, OrchestrationService>();
        services.AddSingleton<IAuxiliaryCameraService, AuxiliaryCameraService>();
        services.AddSingleton<IHelpService, HelpService>();
        services.AddSingleton<IFeedbackService, FeedbackService>();
        services.AddSingleton<IUserAccountService, JalsavoAccountService>();

        // Ometrix
        services.AddSingleton<IMeasurementService, MeasurementService>();
        // Only the concrete type is registered, so it must be resolved as OmetrixBridgeService and
        // not through an interface.
        services.AddSingleton<OmetrixBridgeService>();
        services.AddSingleton<IOmetrixSyncService, OmetrixSyncService>();
        services.AddSingleton<IOmetrixEventReceiverService, OmetrixEventReceiverService>();

        // View models of the pages, device views, modules and algorithms
        AddViewModel<DataCollectionPageViewModel>(services);
        AddViewModel<HomePageViewModel>(services);
        AddViewModel<SystemCheckViewModel>(services);
        AddViewModel<DeveloperOptionsViewModel>(services);
        AddViewModel<WelcomeTitleViewModel>(services);
        AddViewModel<HomeMenuViewModel>(services);
        AddViewModel<DeviceBrowserViewModel>(services);
        AddViewModel<OptimapReaderViewModel>(services);
        // The old and current licence manager view models share a class name, so the aliases keep
        // them apart as two registrations.
        AddViewModel<OldLicenceManagerViewModel>(services);
        AddViewModel<CurrentLicenceManagerViewModel>(services);
        AddViewModel<AccountViewModel>(services);
        AddViewModel<FeatureFlagsWindowViewModel>(services);
        AddViewModel<AesthetixDeviceViewModel>(services);
        AddViewModel<TamsDeviceViewModel>(services);
        AddViewModel<IdDeviceViewModel>(services);
        AddViewModel<SurfaceBrillianceModuleViewModel>(services);
        AddViewModel<EffectFinishModuleViewModel>(services);
        AddViewModel<TextureModuleViewModel>(services);
        AddViewModel<CrossCutAdhesionModuleViewModel>(services);
        AddViewModel<ScratchLinearModuleViewModel>(services);
        AddViewModel<PolishingQualityModuleViewModel>(services);
        AddViewModel<BoringThicknessModuleViewModel>(services);
        // Aesthetix and Tams each have a VisualDemoModuleViewModel, and the aliases register both.
        AddViewModel<AesthetixVisualDemoModuleViewModel>(services);
        AddViewModel<HighGlossModuleViewModel>(services);
        AddViewModel<LowGlossModuleViewModel>(services);
        AddViewModel<TamsVisualDemoModuleViewModel>(services);
        // This one is registered directly as a singleton, whether or not it carries the attribute.
        services.AddSingleton<DbResultViewerControlViewModel>();
    }

    /// <summary>Registers a view model: a singleton when it is marked so, otherwise transient.</summary>
    private static void AddViewModel<TViewModel>(IServiceCollection services) where TViewModel : class
    {
        // The attribute is read through reflection on the type. A base class's attribute counts
        // only if its usage allows inheritance.
        if (typeof(TViewModel).GetCustomAttribute<SingletonViewModelAttribute>() != null)
        {
            services.AddSingleton<TViewModel>();
        }
        else
        {
            // With transient registration, every resolve or navigation builds a new instance, and
            // the caller owns its disposal.
            services.AddTransient<TViewModel>();
        }
    }

    #endregion
}
