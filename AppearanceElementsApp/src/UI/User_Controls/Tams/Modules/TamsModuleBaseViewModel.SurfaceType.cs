using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// The surface type the TAMS device measures with: the device names the module of each result it returns after it
/// ("HighGloss", "LowGloss"), and the results service shows a result only in the table of that module.
/// </summary>
public abstract partial class TamsModuleBaseViewModel
{
    #region Methods

    /// <summary>
    /// Tells the connected device the surface type of <paramref name="module"/> (the "surfacetype" command), so that
    /// the result it measures next belongs to that module. The demonstration module has no surface type and leaves
    /// the device as it is.
    /// </summary>
    private static async Task SendSurfaceTypeAsync(TamsModule module)
    {
        var moduleName = module?.Name;
        // Only HighGloss and LowGloss are sent. A null module, any other module, or a missing
        // device or command returns without contacting the device.
        if (moduleName is not (nameof(TamsModuleNames.HighGloss) or nameof(TamsModuleNames.LowGloss)) ||
            CommsService.Instance.ConnectedDevice is not { } device || CommsService.Instance.Command is not { } command)
        {
            return;
        }

        try
        {
            await command.ExecuteCommand(device, "surfacetype", [new DeviceOperationParameter { Key = "state", Value = moduleName }]);
        }
        catch (Exception exception)
        {
            // A rejected command is only logged, so the caller carries on measuring with whatever
            // surface type the device already has.
            RLog.Warning(exception, "The TAMS device did not take the surface type {SurfaceType}.", moduleName);
        }
    }

    #endregion
}
