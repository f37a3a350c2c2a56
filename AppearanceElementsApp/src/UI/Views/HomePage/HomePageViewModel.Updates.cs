using System.Windows;
using AppearanceElementsApp.Business.Services.App;

namespace AppearanceElementsApp.UI.Views.HomePage;

public partial class HomePageViewModel
{
    #region Update message

    /// <summary>
    /// Sets <see cref="UpdateText"/> from the last update check: the version that can be installed, when there is
    /// one (not on a development build). Nothing is shown before the first check has finished.
    /// </summary>
    private void ShowUpdateText(AppVersionInfo? versionInfo)
    {
        // A null versionInfo fails the property pattern, so UpdateText keeps its current value.
        if (versionInfo is { UpdateStatus: UpdateStatus.UpdateAvailable, IsDevMachine: false })
        {
            UpdateText = string.Format((string)Application.Current.Resources["LOC_Update_Available_Banner"], versionInfo.RemoteVersion?.Version);
        }
    }

    #endregion
}
