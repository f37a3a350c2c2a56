/*
 * Runs a fixed list of system checks and shows one row per reported result, with side commands for
 * a USB viewer and a diagnose tool. RunChecks starts once from the constructor and again from its
 * command. It builds a new check run, registers each check with its options and localized label,
 * then lets the service run them. Each result passes through CheckUpdated, which adds or updates a
 * CheckRow in Checks, while ChecksRunning stops runs from overlapping. The diagnose tool is
 * launched if its executable exists; otherwise its installer is downloaded with a cancellable
 * progress window and started, with an error message and the download URL as fallback.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Core.Business.Services.Download;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Views.HomePage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using static Jalsavo.SeltaVex.Services.Ioc.Ioc;
namespace AppearanceElementsApp.UI.Views.SystemCheck;

public partial class SystemCheckViewModel : ObservableRecipient
{
    /// <summary>
    /// Rows for the current run, at most one per result RunIdentifier; cleared at the start of each
    /// run and filled by CheckUpdated as results arrive.
    /// </summary>
    [ObservableProperty] private ObservableCollection<CheckRow> _checks = new();

    /// <summary>
    /// The run returned by SpawnSystemCheckRun for the latest RunChecks call; every AddCheck and
    /// the final RunChecks call target this same object.
    /// </summary>
    [ObservableProperty] private SystemCheckRun _checkRun;

    /// <summary>
    /// Set while RunChecks is between its guard and its finally block; a call that sees it set
    /// returns at once instead of starting an overlapping run.
    /// </summary>
    [ObservableProperty] private bool _checksRunning;

    /// <summary>
    /// Set from a file check at construction and refreshed only when LaunchOrDownloadDiagnoseTool
    /// runs, so it can be stale if the tool is installed or removed in between.
    /// </summary>
    [ObservableProperty] private bool _isDiagnoseToolInstalled;

    /// <summary>
    /// Fixed per-user location of the diagnose tool executable under the local application data
    /// folder, used both to detect and to launch it.
    /// </summary>
    private static readonly string DiagnoseToolPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "com.jalsavoinstruments.symmetron.release",
        "current",
        "Symmetron.Host.exe");

    public SystemCheckViewModel()
    {
        IsDiagnoseToolInstalled = File.Exists(DiagnoseToolPath);
        // Starts the first run without awaiting it, so construction returns before any check
        // finishes.
        AsyncHelper.RunAndForget(RunChecks());
    }

    [RelayCommand]
    [LogCommand]
    private async Task RunChecks()
    {
        RLog.Info("RunChecks Started...");

        // Guard shared by the constructor-started run and the command; for example, a click during
        // the initial run only logs the start message and returns.
        if (ChecksRunning)
        {
            return;
        }

        ChecksRunning = true;

        try
        {
            var systemCheckService = Resolve<ISystemCheckService>();
            // Cleared before the new run is spawned because CheckUpdated matches rows only by
            // RunIdentifier, so old rows would otherwise stay alongside the new ones.
            Checks.Clear();

            CheckRun = systemCheckService.SpawnSystemCheckRun();

            // Labels come from application resources; the ?.ToString() turns a missing resource
            // into a null label instead of throwing.
            systemCheckService.AddCheck(CheckRun, typeof(OperatingSystemCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Operating_System"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(DotNetRuntimeCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Dotnet_Runtime"]?.ToString());

            // Options are string key/value pairs read by the check; here only the x64 architecture
            // is allowed.
            var processorArchOptions = new SystemCheckOptions()
            {
                Options = { { "allow", "x64" } }
            };
            systemCheckService.AddCheck(CheckRun, typeof(ProcessorArchitectureCheck),
                processorArchOptions,
                Application.Current.Resources["LOC_System_Check_Processor_Architecture"]?.ToString());

            // The threshold is passed as the string "14" and interpreted by MinimumMemoryCheck.
            var totalMemOptions = new SystemCheckOptions()
            {
                Options = { { "required", "14" } }
            };
            systemCheckService.AddCheck(CheckRun, typeof(MinimumMemoryCheck),
                totalMemOptions,
                Application.Current.Resources["LOC_System_Check_Total_Memory"]?.ToString());

            var freeMemOptions = new SystemCheckOptions()
            {
                Options = { { "required", "4" } }
            };
            systemCheckService.AddCheck(CheckRun, typeof(FreeMemoryCheck),
                freeMemOptions,
                Application.Current.Resources["LOC_System_Check_Free_Memory"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(UsbControllerVersion3AvailableCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Usb3"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(Usb3PortInventoryCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Usb3_Ports"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(UsbPnpInventoryCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Usb_Devices"]?.ToString());
            systemCheckService.AddCheck(CheckRun, typeof(UsbStorageAccessCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Usb_Storage"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(PortAvailabilityCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Port_Availability"]?.ToString());
            
            systemCheckService.AddCheck(CheckRun, typeof(FirewallCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Firewall"]?.ToString());

            systemCheckService.AddCheck(CheckRun, typeof(AntivirusInfoCheck),
                null,
                Application.Current.Resources["LOC_System_Check_Antivirus"]?.ToString());

            // Runs the registered checks and reports each result through CheckUpdated; awaiting
            // keeps ChecksRunning set until the service finishes.
            await systemCheckService.RunChecks(CheckRun, CheckUpdated);
        }
        catch (Exception ex)
        {
            // Failures inside the try, such as a service that cannot be resolved, are logged here
            // and not rethrown to the fire-and-forget caller.
            RLog.Error(ex, "Failed to run system checks.");
        }
        finally
        {
            // Reset in finally so a failed run does not leave the guard set and block every later
            // run.
            ChecksRunning = false;
            RLog.Info("RunChecks Finished!");
        }
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateHomeView()
    {
        NavigationService.Instance.NavigateToMain<HomePageViewModel>();
    }

    private void CheckUpdated(SystemCheckResult checkResult)
    {
        // The first result for an identifier adds a row; later results with the same identifier
        // update that row in place.
        var checkRow = Checks.FirstOrDefault(row => row.CheckResult.RunIdentifier == checkResult.RunIdentifier);
        if (checkRow == null)
        {
            checkRow = new CheckRow()
            {
                CheckResult = checkResult
            };
            Checks.Add(checkRow);
        }

        // Copied on every call, including right after a row is created, so the row shows the
        // latest reported result.
        checkRow.Status = checkResult.Status;
        checkRow.Details = checkResult.Details;
    }

    [RelayCommand]
    [LogCommand]
    private static void RunUsbViewer()
    {
        // The viewer is expected in the application's tools folder; if AppService does not report
        // it present, the command returns without starting anything.
        var process = new Process
        {
            StartInfo =
            {
                FileName = Path.Combine(AppService.ToolsPath, "usbview.exe")
            }
        };

        if (!AppService.IsToolPresent(process.StartInfo.FileName))
            return;
        process.Start();
    }

    [RelayCommand]
    [LogCommand]
    private async Task LaunchOrDownloadDiagnoseTool()
    {
        // Existence is checked again here rather than read from IsDiagnoseToolInstalled, which may
        // be stale; the flag is then brought up to date.
        if (File.Exists(DiagnoseToolPath))
        {
            ShellHelper.ExecuteFile(DiagnoseToolPath);
            IsDiagnoseToolInstalled = true;
            return;
        }

        IsDiagnoseToolInstalled = false;
        await DownloadAndRunDiagnoseToolInstaller();
    }

    private const string DiagnoseToolDownloadUrl = "https://download.vendor-tools.example/diagnose";

    private static async Task DownloadAndRunDiagnoseToolInstaller()
    {
        var dialogService = Resolve<IDialogService>();
        var downloadService = Resolve<IDownloadService>();

        // Prefers the user's Downloads folder and falls back to the temp folder when that folder
        // does not exist.
        var downloadDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        if (!Directory.Exists(downloadDir))
        {
            downloadDir = Path.GetTempPath();
        }

        var progressHandler = dialogService.ShowProgressWindow("LOC_System_Check_Downloading_Diagnose_Tool");
        // The same source is handed to the progress window and its token is passed to the
        // download, tying the window to cancellation of the download.
        var cts = new CancellationTokenSource();
        progressHandler.CancellationTokenSource = cts;

        try
        {
            // Negative progress values are clamped to zero before display; for example, -1 is
            // shown as 0.
            var (status, filepath) = await downloadService.DownloadDirectUrl(
                DiagnoseToolDownloadUrl,
                downloadDir,
                progress => progressHandler.SetProgress(Math.Max(0, progress)),
                cts.Token);

            // Anything other than HTTP 200 with a non-empty file path counts as failure.
            if (status != HttpStatusCode.OK || string.IsNullOrEmpty(filepath))
            {
                RLog.Warning("Diagnose Tool download failed with status {status}.", status);
                FallbackToBrowser(dialogService);
                return;
            }

            RLog.Info("Diagnose Tool downloaded to {filename}. Starting installer...", filepath);
            // Exceptions thrown from StartInstaller, including from its Explorer fallback, reach
            // the general catch below and trigger the browser fallback.
            StartInstaller(filepath);
        }
        catch (OperationCanceledException)
        {
            // Caught before the general handler, so cancellation is only logged and shows no
            // error.
            RLog.Info("Diagnose Tool download cancelled by user.");
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Diagnose Tool download failed.");
            FallbackToBrowser(dialogService);
        }
        finally
        {
            // Closes the progress window on every exit: success, failed status, cancellation or
            // exception.
            progressHandler.Close();
        }
    }

    private static void StartInstaller(string filepath)
    {
        try
        {
            // The extension comparison ignores case, so Setup.MSI also goes through msiexec; any
            // other file is started through the shell.
            if (Path.GetExtension(filepath).Equals(".msi", StringComparison.OrdinalIgnoreCase))
            {
                // The path is quoted so spaces in the download folder do not split the argument.
                var msiExec = new ProcessStartInfo
                {
                    FileName = "msiexec",
                    Arguments = $"/i \"{filepath}\"",
                    UseShellExecute = true
                };
                Process.Start(msiExec);
            }
            else
            {
                var installer = new ProcessStartInfo
                {
                    FileName = filepath,
                    UseShellExecute = true
                };
                Process.Start(installer);
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to start Diagnose Tool installer. Falling back to Explorer.");
            // If the installer cannot be started, Explorer opens with the downloaded file selected
            // so the user can run it manually.
            Process.Start(new ProcessStartInfo()
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filepath}\""
            });
        }
    }

    private static void FallbackToBrowser(IDialogService dialogService)
    {
        // Shows an error built from resource keys, then hands the download URL to
        // ShellHelper.ExecuteFile, the same helper used to launch the installed tool.
        dialogService.ShowMessageBox(
            "LOC_Error",
            "LOC_System_Check_Diagnose_Tool_Download_Failed",
            MessageIcons.Error);
        ShellHelper.ExecuteFile(DiagnoseToolDownloadUrl);
    }
}
