using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace Jalsavo.SeltaVex.Extensions;

/// <summary>
/// Runs user-started actions so that a failure is logged and reported to the user instead of being lost.
/// </summary>
public static class MethodExtensions
{
    /// <summary>The message shown when an action failed: it names the error ({0}) and asks to try again.</summary>
    public const string RetryMessageKey = "LOC_Error_Retry";

    /// <summary>
    /// Awaits <paramref name="method"/>; if it throws, logs the exception and tells the user, through the
    /// <see cref="IDialogService"/>, that the action failed and can be tried again.
    /// </summary>
    public static async Task CatchExceptionsAndInformToRetry(Func<Task> method)
    {
        try
        {
            await method();
        }
        catch (Exception e)
        {
            RLog.Error(e, "{method} failed; the user is asked to try again.", method.Method.Name);
            Ioc.Resolve<IDialogService>().ShowMessageBox("LOC_Error", RetryMessageKey, e.Message, MessageIcons.Error);
        }
    }
}
