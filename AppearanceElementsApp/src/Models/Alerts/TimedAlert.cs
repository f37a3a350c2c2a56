/*
 * Adds a timeout to an alert. StartAnimation hands AsyncHelper.RunInThread a delegate that waits
 * TimeoutMs milliseconds and then marks the alert read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.Models.Alerts;

public partial class TimedAlert : SimpleAlert
{
    [ObservableProperty]
    private int _timeoutMs;

    public TimedAlert(int timeoutMs, string header_Key, string description_Key) : base (header_Key, description_Key)
    {
        TimeoutMs = timeoutMs;
    }

    public TimedAlert(int timeoutMs, string header_Key, string description_Key, object[] args) :  base(header_Key, description_Key, args)
    {
        TimeoutMs = timeoutMs;
    }

    public void StartAnimation()
    {
        AsyncHelper.RunInThread(() =>
        {
            // For example, 3000 keeps the alert unread for about three seconds after the call.
            // This Sleep blocks whichever thread runs the delegate.
            System.Threading.Thread.Sleep(TimeoutMs);
            IsRead = true;
        });
    }
}
