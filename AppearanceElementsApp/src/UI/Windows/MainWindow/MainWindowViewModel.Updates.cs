using System.Windows;
using AppearanceElementsApp.Business.Services.App;

namespace AppearanceElementsApp.UI.Windows.MainWindow;

public partial class MainWindowViewModel
{
    #region Update checks

    /// <summary>
    /// An update check has finished (also the scheduled one, every five minutes): keeps its version information and
    /// offers the update when it found a version that was not offered yet; a version already offered and dismissed
    /// stays in its toast.
    /// </summary>
    private void OnVersionInformationChecked(object? sender, AppVersionInfo versionInfo) =>
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            // Read before VersionInfo is overwritten, so a repeated check that reports the same
            // remote version does not reopen a modal the user already dismissed.
            var offeredVersion = VersionInfo?.RemoteVersion?.Version;
            VersionInfo = versionInfo;
            if (versionInfo.UpdateStatus == UpdateStatus.UpdateAvailable && !Updating &&
                versionInfo.RemoteVersion?.Version != offeredVersion)
            {
                // Skipped while Updating, so a check that lands during a download never reopens
                // the modal on top of it.
                IsUpdateModalVisible = true;
            }
        });

    #endregion
}
