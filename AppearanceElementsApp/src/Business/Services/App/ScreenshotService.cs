/*
 * Installs a bundled screenshot tool from a ZIP shipped with the application into a versioned
 * folder under local app data, then launches it on demand, and separately captures the main window
 * for feedback. Initialize must run first: it creates the save folder and extracts the archive.
 * Only a successful install, or an executable already present, sets _isInstalled, which
 * TakeScreenshot checks before launching. After extraction the tool's config files are copied with
 * the screenshot folder filled in. ScreenshotProcessStateChanged reports when a launched process
 * starts and when the wait for it ends, while the automatic capture and cleanup methods work on
 * temp files regardless of the install.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using AppearanceElementsApp.Base.Aspects;
using AutomaticInterface;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.Business.Services.App;

[GenerateAutomaticInterface]
public class ScreenshotService : IScreenshotService
{
    /// <summary>
    /// Raised with true right after the tool process starts, and with false once the wait ends by
    /// exit or by the 30 second timeout; false is also raised when launching throws, even if true
    /// was never sent, and nothing is raised when Process.Start returns null.
    /// </summary>
    public event EventHandler<bool>? ScreenshotProcessStateChanged;

    private readonly string _screenshotToolVersion = "19.0.2";
    private readonly string _screenshotExeFilename = "ShareX.exe";

    private readonly string _screenshotApplicationSourcePath;
    private readonly string _screenshotZipFile;
    private readonly string _screenshotExecutablePath;
    private readonly string _screenshotApplication;
    private readonly string _screenshotSavePath;

    /// <summary>
    /// Set only by InstallScreenshotService once the executable is present; it stays false when the
    /// ZIP is missing or extraction fails, and TakeScreenshot then refuses to launch.
    /// </summary>
    private bool _isInstalled;

    public ScreenshotService()
    {
        string? currentCodeBase = AppDomain.CurrentDomain.BaseDirectory;
        // The install folder name carries the tool version, so each version gets its own folder
        // rather than reusing an older one.
        _screenshotExecutablePath = System.IO.Path.Combine(AppService.LocalAppData, $"ShareX-{_screenshotToolVersion}");
        _screenshotApplication = System.IO.Path.Combine(_screenshotExecutablePath, _screenshotExeFilename);
        // The ZIP and the config templates are read from a Tools folder under the application base
        // directory, not from the install folder.
        _screenshotApplicationSourcePath = System.IO.Path.Combine(currentCodeBase, "Tools", "ShareX");
        _screenshotZipFile = System.IO.Path.Combine(_screenshotApplicationSourcePath, $"ShareX-{_screenshotToolVersion}.zip");

        // Screenshots go to the local app data folder
        _screenshotSavePath = System.IO.Path.Combine(AppService.LocalAppData, "Screenshots");
    }
        
    /// <summary>
    /// Must complete before TakeScreenshot can succeed, because installation is what sets
    /// _isInstalled.
    /// </summary>
    public async Task Initialize()
    {
        // Ensure screenshot save directory exists
        try
        {
            // CreateDirectory does nothing if the folder exists; a failure here is only logged,
            // and installation is still attempted.
            Directory.CreateDirectory(_screenshotSavePath);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to create screenshot save directory {path}.", _screenshotSavePath);
        }

        await InstallScreenshotService();
    }

    [Log]
    private async Task InstallScreenshotService()
    {
        // An existing executable counts as installed and skips both extraction and
        // PrepareConfigurations, so config files are written only on the first extraction into
        // this versioned folder.
        if (File.Exists(_screenshotApplication))
        {
            _isInstalled = true;
            return;
        }

        try
        {
            if (!File.Exists(_screenshotZipFile))
            {
                // Without the archive nothing is installed and _isInstalled stays false.
                RLog.Error("Screenshot application ZIP file not found at: {screenshotZipFile}", _screenshotZipFile);
                return;
            }

            // Extract the ZIP file directly to the final location
            await ZipFile.ExtractToDirectoryAsync(_screenshotZipFile, _screenshotExecutablePath);

            // Prepare configurations after extraction
            PrepareConfigurations();

            // Reached only after both extraction and config preparation succeed; an exception from
            // either is caught below and leaves the service marked as not installed.
            _isInstalled = true;
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to install screenshot service.");
        }
    }

    /// <summary>
    /// Copies every file in the source config folder into a ShareX subfolder of the install folder,
    /// filling in the #ScreenshotPath# placeholder; a missing source config folder makes
    /// Directory.GetFiles throw, which InstallScreenshotService catches.
    /// </summary>
    private void PrepareConfigurations()
    {
        string? configPath = Path.Combine(_screenshotApplicationSourcePath, "config");
        string? destinationPath = Path.Combine(_screenshotExecutablePath, "ShareX");
        Directory.CreateDirectory(destinationPath);
        string[] existingFiles = Directory.GetFiles(configPath, "*.*");
        foreach (string file in existingFiles)
        {
            string destinationFile = Path.Combine(destinationPath, Path.GetFileName(file));
            string fileContent = File.ReadAllText(file);
            // Backslashes are doubled before insertion, so a save path C:\Data\Screenshots is
            // written into the file as C:\\Data\\Screenshots.
            fileContent = fileContent.Replace("#ScreenshotPath#", _screenshotSavePath.Replace("\\", "\\\\"));
            File.WriteAllText(destinationFile, fileContent);
        }
    }

    [Log]
    public async void TakeScreenshot()
    {
        // Checks the flag first and then the file itself, so an executable removed after
        // installation is reported to the user instead of failing inside Process.Start.
        if (!_isInstalled)
        {
            RLog.Warning("Screenshot service not installed, skipping screenshot.");
            Ioc.Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Screenshot_Executable_Not_Found", _screenshotApplication, icon: MessageIcons.Error);
            return;
        }

        try
        {
            if (!File.Exists(_screenshotApplication))
            {
                    RLog.Error("Screenshot executable not found at: {screenshotPath}", _screenshotApplication);
                    IDialogService? dialogService = Ioc.Resolve<IDialogService>();
                    dialogService.ShowMessageBox("LOC_Error", "LOC_Screenshot_Executable_Not_Found", _screenshotApplication, icon: MessageIcons.Error);
                    return;
            }
            // Run ShareX with the capture workflow
            string arguments = "-portable -nohotkeys -autoclose -workflow \"ril-capture\"";
            // With UseShellExecute false and CreateNoWindow true, the executable is started
            // directly with the flags above and no console window opens.
            ProcessStartInfo startInfo = new()
            {
                FileName = _screenshotApplication,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(_screenshotExecutablePath),
            };

            Process? process = Process.Start(startInfo);
            // A null process returns here, before either state event is raised.
            if (process is null)
            {
                return;
            }

            ScreenshotProcessStateChanged?.Invoke(this, true);

            // Wait for the screenshot process to exit (max 30 seconds)
            try
            {
                Task waitTask = process.WaitForExitAsync();
                Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));

                // Races the process exit against a 30 second delay; only the log message differs
                // between the two outcomes, and false is raised afterwards either way.
                Task completedTask = await Task.WhenAny(waitTask, timeoutTask);
                if (completedTask == waitTask)
                {
                    RLog.Info("Screenshot application closed.");
                }
                else
                {
                    RLog.Info("Screenshot application not closed after {timeoutSeconds} seconds.", 30);
                }
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Error waiting for screenshot process to exit.");
            }

            ScreenshotProcessStateChanged?.Invoke(this, false);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to take screenshot.");

            // Launch failures are shown to the user with the exception message, and false is
            // raised so listeners do not stay in the running state.
            IDialogService? dialogService = Ioc.Resolve<IDialogService>();
            dialogService.ShowMessageBox("LOC_Error", "LOC_Screenshot_Failed", ex.Message, icon: MessageIcons.Error);
            ScreenshotProcessStateChanged?.Invoke(this, false);
        }
    }

    /// <summary>
    /// Captures an automatic screenshot for feedback purposes
    /// </summary>
    public string? CaptureScreenshotAutomatic()
    {
        try
        {
            RLog.Info("Capturing automatic screenshot for feedback...");

            // Create timestamp-based filename
            string timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            string filename = $"{timestamp}-feedback-screenshot.png";
            // The PNG goes to the user temp folder with a name like
            // yyyyMMdd-HHmmss-feedback-screenshot.png; the returned path is for the caller, and
            // CleanupTempScreenshot deletes it.
            string screenshotPath = Path.Combine(Path.GetTempPath(), filename);

            // Get the main window bounds or fall back to primary screen
            System.Drawing.Rectangle bounds;
            // The main window and its position must be read on the WPF UI thread; from another
            // thread WPF throws, and the catch below turns that into null.
            System.Windows.Window? mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow is not null)
            {
                // Window coordinates are in device-independent units, and TransformToDevice scales
                // them to pixels: at 150% scaling M11 is 1.5, so Left 100 and width 800 become x
                // 150 and width 1200. Without a presentation source, the identity matrix leaves
                // the values unscaled.
                System.Windows.Media.Matrix toDevice = System.Windows.PresentationSource.FromVisual(mainWindow)?.CompositionTarget?.TransformToDevice ?? System.Windows.Media.Matrix.Identity;
                int left = (int)Math.Round(mainWindow.Left * toDevice.M11);
                int top = (int)Math.Round(mainWindow.Top * toDevice.M22);
                int width = (int)Math.Round(mainWindow.ActualWidth * toDevice.M11);
                int height = (int)Math.Round(mainWindow.ActualHeight * toDevice.M22);
                bounds = new System.Drawing.Rectangle(left, top, width, height);
                RLog.Info("Capturing main window at ({left}, {top}) size {width}x{height}", left, top, width, height);
            }
            else
            {
                RLog.Warning("Main window not available, falling back to primary screen");
                // The fallback captures the whole primary screen in pixels.
                bounds = System.Windows.Forms.Screen.PrimaryScreen!.Bounds;
            }

            // Capture the region
            using var bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height);
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                // Copies the screen area starting at the window's top-left corner into the bitmap
                // at (0, 0), so whatever is visible on screen there is captured, including
                // anything lying over the window.
                graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            }

            // Save as PNG
            bitmap.Save(screenshotPath, System.Drawing.Imaging.ImageFormat.Png);

            // Get file size for logging
            var fileInfo = new System.IO.FileInfo(screenshotPath);
            // Converts bytes to mebibytes for the log; for example, 1,572,864 bytes gives 1.50.
            double fileSizeMB = fileInfo.Length / (1024.0 * 1024.0);

            RLog.Info("Screenshot captured: {path} ({size:F2} MB)", screenshotPath, fileSizeMB);
            return screenshotPath;
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to capture automatic screenshot.");
            // Any failure, from window access to saving the file, yields null instead of an
            // exception.
            return null;
        }
    }

    /// <summary>
    /// Deletes temporary screenshot files
    /// </summary>
    public void CleanupTempScreenshot(string? filePath)
    {
        // Null or empty paths, such as a null result from CaptureScreenshotAutomatic, are ignored.
        if (string.IsNullOrEmpty(filePath))
            return;

        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                RLog.Info("Cleaned up temporary screenshot: {file}", filePath);
            }
        }
        catch (Exception ex)
        {
            // Deletion errors are logged as warnings and swallowed, so cleanup does not throw.
            RLog.Warning(ex, "Failed to cleanup temporary screenshot: {file}", filePath);
        }
    }

}
