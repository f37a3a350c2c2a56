namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// The steps of the shutdown progress window, in the order of its step titles
/// (<c>LOC_Application_Closing_*</c>); the value is the step index passed to
/// <see cref="Jalsavo.SeltaVex.Services.Dialog.IProcessProgressHandler.SetProgress"/>.
/// </summary>
public enum ShutdownProgress
{
    /// <summary>Disconnecting from every connected device.</summary>
    DisconnectingFromDevices = 0,

    /// <summary>Cancelling running result work and letting the Ometrix sync drain.</summary>
    FinishingSync = 1,

    /// <summary>The services have shut down and the application closes.</summary>
    ShuttingDown = 2,
}
