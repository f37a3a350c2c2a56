using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using MessageIcons = Jalsavo.SeltaVex.Services.Dialog.MessageIcons;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Shared licence-refusal messages. A licence naming a dongle attached to another
/// RILbase workstation is refused, and the dialog says which device instead of the
/// previous generic "Module not licenced" — with no hint why.
/// </summary>
public static class LicenceMessages
{
    /// <summary>
    /// Call when a module is refused. Uses the licence issued for another device to
    /// explain why; with none available the call degenerates to the original message.
    /// </summary>
    public static void ShowModuleNotLicensed(IDialogService dialogService, ILicenceService licenceService,
                                             string moduleId, string moduleName)
    {
        var foreignLicence = licenceService.GetLicenceForOtherDevice(moduleId);
        if (foreignLicence == null)
        {
            RLog.Info("No license for module (" + moduleName + ").");
            dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Licences_For_Module", new object[] { moduleName }, MessageIcons.Warning);
            return;
        }

        var issuedFor = string.Join(", ", foreignLicence.IssuedFor);
        RLog.Warning("Module {ModuleName} has {Count} licence(s) for other devices ({IssuedFor}); connected is {Connected}.",
            moduleName, foreignLicence.IssuedFor.Count, issuedFor, foreignLicence.ConnectedDevice);

        dialogService.ShowMessageBox("LOC_Warning", "LOC_Licence_For_Other_Device",
            new object[] { moduleName, issuedFor, foreignLicence.ConnectedDevice }, MessageIcons.Warning);
    }
}
