using System;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Business.Services.App;

[GeneratedCode("AutomaticInterface", "")]
public interface IScreenshotService
{
    event EventHandler<bool>? ScreenshotProcessStateChanged;

    Task Initialize();

    void TakeScreenshot();

    string CaptureScreenshotAutomatic();

    void CleanupTempScreenshot(string filePath);
}
