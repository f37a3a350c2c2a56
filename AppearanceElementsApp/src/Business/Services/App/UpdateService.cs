/*
 * Downloads an update installer into the user's Downloads folder, or into a folder the user picks,
 * and later launches it and closes the main window. DownloadUpdate returns the saved file path, or
 * null when the user cancels or the server status is not OK, and DownloadActive is true while it
 * runs. RunInstaller takes such a path and starts it, opening Explorer on the file if starting
 * fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Core.Business.Services.Download;
using AutomaticInterface;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.Business.Services.App;

[GenerateAutomaticInterface]
public class UpdateService : IUpdateService
{
    public bool DownloadActive { get; private set; }

    public async Task<string?> DownloadUpdate(AppVersionInfo versionInfo, Action<double>? progress = null)
    {
        string downloadPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // The user is asked for a folder only when Downloads is missing; cancelling, or choosing a
        // folder that does not exist, returns null before any download starts.
        if (!Directory.Exists(downloadPath))
        {
            // Prompt for the path
            System.Windows.Forms.FolderBrowserDialog dialog = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || !Directory.Exists(dialog.SelectedPath))
            {
                return null;
            }
            downloadPath = dialog.SelectedPath;
        }

        // Reset in finally, so it returns to false after success, after a non-OK status, or after
        // an exception from the download, which still propagates to the caller.
        DownloadActive = true;
        try
        {
            IDownloadService? downloadService = Ioc.Resolve<IDownloadService>();

            string filename = $"Appearance-Elements_{versionInfo.RemoteVersion!.Version!}";

            (HttpStatusCode status, string? filePath) = await downloadService.Download(
                "appearance-elements-2",
                versionInfo.RemoteVersion.Category!,
                versionInfo.RemoteVersion.Version!,
                "exe",
                downloadPath,
                filename,
                progress);
            if (status != HttpStatusCode.OK)
            {
                IDialogService? dialogService = Ioc.Resolve<IDialogService>();
                // The message shows the status and the path formatted together as a tuple string.
                dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Download_Update", (status, filePath).ToString(), icon: MessageIcons.Warning);
                return null;
            }

            RLog.Info("Update downloaded successfully to {filename}.", filePath!);
            return filePath;
        }
        finally
        {
            DownloadActive = false;
        }
    }

    public void RunInstaller(string filepath)
    {
        try
        {
            ProcessStartInfo startInfo;
            // A .msi package is passed to msiexec /i, and any other file is started directly; the
            // extension comparison is case-sensitive, so a .MSI file takes the direct path.
            if (System.IO.Path.GetExtension(filepath) == ".msi")
            {
                startInfo = new ProcessStartInfo()
                {
                    FileName = "msiexec",
                    Arguments = $"/i \"{filepath}\"",
                };
            }
            else
            {
                startInfo = new ProcessStartInfo()
                {
                    FileName = filepath,
                };
            }
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Error starting installer. Fallback to Explorer.");
            // If starting fails, Explorer opens with the file selected so the user can run it; an
            // exception from this call is not caught here.
            Process.Start(new ProcessStartInfo()
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filepath}\"",
            });
        }

        // Cleared whether the installer or Explorer was started, just before the main window
        // closes.
        AppService.Instance.AppDataDirty = false;

        // We have to close the application now because we potentially cannot overwrite our DLLs.
        DispatcherHelper.ExecuteWithDispatcher(Application.Current.Dispatcher, () => Application.Current.MainWindow?.Close());
    }
}
