/*
 * Runs an action immediately when there is no dispatcher or the caller already owns its thread;
 * otherwise it blocks while Invoke runs the action there.
 */
using System;
using System.Windows.Threading;

namespace AppearanceElementsApp.Core.Base.Helpers;

public static class DispatcherHelper
{
    public static void ExecuteWithDispatcher(Dispatcher? dispatcher, Action action)
    {
        if (dispatcher == null)
        {
            action();
            return;
        }
        if (dispatcher.CheckAccess()) action();
        else dispatcher.Invoke(action);
    }
}
