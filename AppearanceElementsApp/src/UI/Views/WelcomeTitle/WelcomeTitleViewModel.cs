/*
 * View model for the startup screen. Its constructor starts the loading routine through
 * AsyncHelper.RunInThread, and that routine shows a localized status message, marks the
 * application's resources as loaded and navigates to the home menu. The progress value starts at
 * 100.
 */
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Core.Business.Services.Localization;
using AppearanceElementsApp.UI.Views.HomeMenu;

using CommunityToolkit.Mvvm.ComponentModel;

using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.UI.Views.WelcomeTitle;

public partial class WelcomeTitleViewModel : ObservableRecipient
{
    [ObservableProperty] private string statusText;
    [ObservableProperty] private double progressValue = 100;
    [ObservableProperty] private bool showLoadingStuckHelp;
    
    public WelcomeTitleViewModel()
    {
        AsyncHelper.RunInThread(OnLoading);
    }

    private Task OnLoading()
    {
        var localizationService = new LocalizationService();

        StatusText = localizationService.GetStringFromKey("LOC_Loading_Resources") + "...";
        RLog.Info("Application initialized.");
        // The flag is set before the navigation call, so it is already true when the home menu
        // view model is requested.
        AppService.Instance.AppResourcesLoaded = true;
        NavigationService.Instance.NavigateToMain<HomeMenuViewModel>();
        return Task.CompletedTask;
    }
}
