using System;
using System.Threading.Tasks;
using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Business.Services.App;

[GeneratedCode("AutomaticInterface", "")]
public interface IUpdateService
{
    bool DownloadActive { get; }

    Task<string> DownloadUpdate(
        AppVersionInfo versionInfo,
        Action<double>? progress = null);

    void RunInstaller(string filepath);
}
