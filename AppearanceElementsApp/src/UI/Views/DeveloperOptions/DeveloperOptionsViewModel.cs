/*
 * Backs a developer options page: most commands run one diagnostic action through app-wide
 * services, such as navigating, clearing settings, crashing on purpose, showing dialogs and
 * toasts, starting a download or launching a tool. The log viewer reads a chosen file, splits it
 * into timestamped entries, passes each through a character-shifting decoder and refills
 * DecryptedLogLines for display. The decoder's shift counter lives across the whole file, so
 * entries must be processed in file order. A synthetic surface fills TestPlotData at construction
 * for plot testing.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Models.Toasts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using SharpGL;
using OpenGL = SharpGL.OpenGL;
using AppearanceElementsApp.Models.Updating;

namespace AppearanceElementsApp.UI.Views.DeveloperOptions;

public partial class DeveloperOptionsViewModel : ObservableRecipient
{
    [ObservableProperty] private _3DPlotData _testPlotData;

    /// <summary>
    /// Passes straight through to the AppService singleton and raises no change notification of its
    /// own, so bound views do not see changes made elsewhere.
    /// </summary>
    public bool IsAesthetixKernelAutoStartEnabled
    {
        get => AppService.Instance.IsAesthetixKernelAutoStartEnabled;
        set => AppService.Instance.IsAesthetixKernelAutoStartEnabled = value;
    }

    public ObservableCollection<string> DecryptedLogLines { get; } = new();

    [ObservableProperty] private AesthetixResultService _resultsService = AesthetixResultService.Instance;

    public DeveloperOptionsViewModel()
    {
        // Rows and Columns must match the 1000 by 1000 grid the generator fills, or the plot would
        // index the flat array wrongly.
        TestPlotData = new _3DPlotData(GenerateSignWavePlotData()) {Rows = 1000, Columns = 1000, PixelSizeX = 1, PixelSizeY = 1};
    }

    [RelayCommand]
    [LogCommand]
    private void NavigateHomeView()
    {
        NavigationService.Instance.NavigateToMain<HomePage.HomePageViewModel>();
    }

    [RelayCommand]
    [LogCommand]
    private async Task ClearUserSettings()
    {
        await UserService.Instance.ClearUserModuleSettings();
    }

    [RelayCommand]
    [LogCommand]
    private void CrashApplication()
    {
        // Thrown on purpose and never caught here, so it reaches whatever unhandled-exception
        // handling the app has.
        throw new ApplicationException("This is a developer test exception.");
    }

    [RelayCommand]
    [LogCommand]
    private void TestMessageBox()
    {
        // The dialog service is resolved from the container on each call rather than held in a
        // field.
        IDialogService dialogService = Ioc.Resolve<IDialogService>();
        dialogService.ShowErrorMessage(21, "LOC_Error", "LOC_App_Is_Unstable_Description", Array.Empty<object>(), MessageIcons.Error);
    }

    [RelayCommand]
    [LogCommand]
    private async void TestUpdateDownload()
    {
        // Builds a current and a remote version pair marked as having an update, so the download
        // path can run without a real version check.
        ReleaseVersionInfo releaseVersionInfo = new ReleaseVersionInfo
        {
            BuildTime = "2025-01-22T16:00:42Z",
            Category = "rc",
            ExpirationDate = "2027-01-17T23:59:59Z",
            Version = "0.0.0"
        };
        ReleaseVersionInfo remoteVersionInfo = new ReleaseVersionInfo
        {
            BuildTime = "2026-01-22T16:00:42Z",
            Category = "rc",
            ExpirationDate = "2027-01-17T23:59:59Z",
            Version = "2.2.0+rc.3336.3fe701.20260122"
        };
        AppVersionInfo appVersionInfo = new AppVersionInfo {
            CurrentVersion = releaseVersionInfo,
            IsDevMachine = false,
            RemoteVersion = remoteVersionInfo,
            UpdateStatus = UpdateStatus.UpdateAvailable
        };
        IUpdateService updateService = Ioc.Resolve<IUpdateService>();
        await updateService.DownloadUpdate(appVersionInfo, null);
    }

    [RelayCommand]
    [LogCommand]
    private async Task DecryptLog()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog
        {
            InitialDirectory = AppService.LogPath, Multiselect = false
        };

        bool? dialogResult = openFileDialog.ShowDialog();
        // Cancel or closing the dialog yields false or null, and either leaves the list unchanged.
        if (dialogResult == null || !dialogResult.Value)
        {
            return;
        }

        string filePath = openFileDialog.FileName;

        StringBuilder sb = new StringBuilder();
        
        // The shift counter is shared with DecryptContent and carries over between entries and
        // lines; only the asterisk marker line resets it.
        int increase;
        if (File.Exists(filePath))
        {
            increase = 0;
            string[] logLines = await File.ReadAllLinesAsync(filePath, Encoding.ASCII);
            int lineNumber = 0;
            // The capturing group makes Regex.Split keep each timestamp as its own element,
            // directly followed by the text after it.
            string pattern = @"(\s*\[\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}Z\])";
            foreach (string logLine in logLines)
            {
                string[] splitLines = Regex.Split(logLine, pattern);
                for (int i = 0; i < splitLines.Length; i++)
                {
                    string part = splitLines[i];

                    if (Regex.IsMatch(part, @"^\s*\[\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}\.\d{3}Z\]$"))
                    {
                        string timestamp = part.TrimStart();
                        // Consumes the next element as this timestamp's content, so the loop skips
                        // it; a timestamp at the very end gets empty content.
                        string content = i + 1 < splitLines.Length ? splitLines[++i] : string.Empty;
                        content = content.TrimStart();
                        if(content == "*******  *******  ******* *******  ******* *******  *******  *******") increase = 0;
                        string line = $"{lineNumber}: {timestamp} {DecryptContent(content)}";
                        sb.AppendLine(line);
                        // lineNumber counts output entries, not file lines, so a line holding
                        // three timestamps produces three numbered entries.
                        lineNumber++;
                    }
                    else if (!string.IsNullOrWhiteSpace(part))
                    {
                        string content = part;
                        if(content.TrimStart() == "*******  *******  ******* *******  ******* *******  *******  *******") increase = 0;
                        string line = $"{lineNumber}: {DecryptContent(content)}";
                        sb.AppendLine(line);
                        lineNumber++;
                    }
                }
            }

            DecryptedLogLines.Clear();
            // AppendLine ends each entry with Environment.NewLine, which is \r\n on Windows, so
            // the list ends with one empty string.
            foreach (string line in sb.ToString().Split(new[] {"\r\n"}, StringSplitOptions.None))
            {
                DecryptedLogLines.Add(line);
            }
        }

        string DecryptContent(string content)
        {
            StringBuilder sb = new StringBuilder();

            bool clean_next = false;
            // Each char is narrowed to sbyte; with the ASCII read every value stays within 0 to
            // 127 before shifting.
            foreach (sbyte chr in content)
            {
                if (clean_next == true)
                {
                    sb.Append((char)chr);
                    clean_next = false;
                    continue;
                }
                switch (chr)
                {
                    // Line breaks, spaces, asterisks and '>' are copied as they are and do not
                    // advance the counter.
                    case (sbyte)'\n':
                    case (sbyte)' ':
                    case (sbyte)'*':
                    case (sbyte)'>':
                        sb.Append((char)chr);
                        continue;
                    default:
                        break;
                }

                // The shift cycles 1, 2, ... 10, 0, 1, ... so, starting from zero, "bb" becomes
                // "a`" as the shifts are 1 then 2.
                if (++increase > 10)
                {
                    increase = 0;
                }
                // A '~' uses up one shift step and is dropped, and the next character is then
                // copied unshifted without advancing the counter.
                if(chr == '~') clean_next = true;
                else sb.Append((char)(sbyte)(chr - increase));
            }

            return sb.ToString();
        }
    }
    
    [RelayCommand]
    [LogCommand]
    private static void TestTimedAlert()
    {
        // The GUID suffixes make each test toast's text unique, so repeated clicks are told apart.
        string header = "Header_" + Guid.NewGuid().ToString();
        string description = "Description_" + Guid.NewGuid().ToString();

        ToasterService.Instance.AddToast(new ToastTimed(5000, header, description));
    }

    [RelayCommand]
    [LogCommand]
    private static void TestSimpleAlert()
    {
        string header = "Header_" + Guid.NewGuid().ToString();
        string description = "Description_" + Guid.NewGuid().ToString();

        ToasterService.Instance.AddToast(new ToastBase(header, description));
    }
    
    [RelayCommand]
    [LogCommand]
    private static void RunUsbViewer()
    {
        Process process = new Process
        {
            StartInfo = new ProcessStartInfo {FileName = Path.Combine(AppService.ToolsPath, "usbview.exe")}
        };
        // Returns quietly when the tool is not in the tools folder, so no process is started.
        if (!AppService.IsToolPresent(process.StartInfo.FileName))
            return;
        process.Start();
    }

    /// <summary>
    /// Fills a row-major 1000 by 1000 grid at index i*1000+j with sin(0.02j)+sin(0.02i), giving
    /// values between -2 and 2; for example i=0, j=0 gives 0, and one full wave spans about 314
    /// samples.
    /// </summary>
    float[] GenerateSignWavePlotData()
    {
        float[] vertexData = new float[1000000];

        for (int i = 0; i < 1000; i++)
        {
            for (int j = 0; j < 1000; j++)
            {
                float nn = (float)(Math.Sin(j * 0.02f) + Math.Sin(i * 0.02f));
                vertexData[i * 1000 + j] = nn;
            }
        }

        return vertexData;
    }
}
