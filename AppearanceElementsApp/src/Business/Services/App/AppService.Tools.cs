using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.Business.Services.App;

public partial class AppService
{
    #region Tools

    /// <summary>
    /// Whether a helper program the app starts (for example <c>usbview.exe</c> in <see cref="ToolsPath"/>) is
    /// installed; when it is not, the user is told which file is missing.
    /// </summary>
    public static bool IsToolPresent(string toolPath)
    {
        if (File.Exists(toolPath))
            return true;

        // Reached only when the file is missing: logs it and shows an error naming the path. Needs
        // IDialogService registered in Ioc.
        RLog.Warning("The tool {tool} is not installed.", toolPath);
        Ioc.Resolve<IDialogService>().ShowMessageBox("LOC_Error", "LOC_Tool_Not_Found", toolPath, MessageIcons.Error);
        return false;
    }

    #endregion
}
