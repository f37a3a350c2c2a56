using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.Windows.AboutWindow;

public partial class AboutWindowViewModel : ObservableObject
{
    public AboutWindowViewModel()
    {
        // Bindings start with the field defaults and update once LoadVersion finishes.
        AsyncHelper.RunAndForget(LoadVersion());
    }

    /// <summary>
    /// Name of the application, taken from the product name of the app service.
    /// </summary>
    [ObservableProperty] private string _appName = AppService.ProductName;
    [ObservableProperty] private string _version = string.Empty;
    [ObservableProperty] private string _buildTime;
    /// <summary>
    /// Expiration date of the version, shown as its first ten characters (the date part).
    /// </summary>
    [ObservableProperty] private string _expirationDate;
    [ObservableProperty] private ObservableCollection<OpenSourceLicense> _licenses = new();

    private async Task LoadVersion()
    {
        var versionInfo = await AppService.Instance.GetVersionInformation(false);
        Version = versionInfo.CurrentVersion.Version;
        // The T separator becomes a space and each Z becomes " UTC". A null build time stays null.
        BuildTime = versionInfo.CurrentVersion.BuildTime?.Replace("T", " ").Replace("Z", " UTC");
        // This expects at least ten characters, the yyyy-MM-dd part of an ISO timestamp. A null
        // date stays null.
        ExpirationDate = versionInfo.CurrentVersion.ExpirationDate?[..10];
        // The whole collection is replaced, so the property change notifies the bound grid.
        Licenses = LoadLicenses();
    }

    /// <summary>
    /// Loads the open-source licence list from Assets/licenses.json. Returns an
    /// empty list when the file is absent or unreadable.
    /// </summary>
    private static ObservableCollection<OpenSourceLicense> LoadLicenses()
    {
        try
        {
            var filePath = Path.Combine(AppContext.BaseDirectory, "Assets", "licenses.json");
            // A missing file is not an error. It yields the empty list without logging a warning.
            if (File.Exists(filePath))
            {
                var list = JsonConvert.DeserializeObject<List<OpenSourceLicense>>(File.ReadAllText(filePath));
                // DeserializeObject returns null for input such as the JSON literal null. That
                // also falls through to the empty list.
                if (list != null)
                {
                    return new ObservableCollection<OpenSourceLicense>(list);
                }
            }
        }
        catch (Exception ex)
        {
            // Read and parse failures are logged and swallowed, so the About window still shows.
            RLog.Warning(ex, "Loading the open-source licence list failed.");
        }

        return new ObservableCollection<OpenSourceLicense>();
    }
}
