/*
 * Brings another running instance of the same program to the front: it finds processes by name,
 * skips the current one, and focuses and restores the first that has a main window.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace AppearanceElementsApp.Business.Services.App;

public static class WindowActivator
{
    /// <summary>
    /// 9 is the Win32 ShowWindow command that restores a minimised window.
    /// </summary>
    private const int _swRestore = 9;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    public static bool TryActivateExistingWindow(string appName)
    {
        Process currentProcess = Process.GetCurrentProcess();

        foreach (Process process in Process.GetProcessesByName(appName).Where(p => p.Id != currentProcess.Id))
        {
            IntPtr windowHandle = process.MainWindowHandle;

            // A zero handle means the process has no main window, so the next process is tried.
            if (windowHandle == IntPtr.Zero)
            {
                continue;
            }

            SetForegroundWindow(windowHandle);

            if (IsIconic(windowHandle))
            {
                ShowWindow(windowHandle, _swRestore);
            }

            // Only the first match is activated; true tells the caller another instance exists.
            return true;
        }

        return false;
    }
}
