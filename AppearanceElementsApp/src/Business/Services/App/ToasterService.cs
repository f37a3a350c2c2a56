/*
 * A process-wide singleton that keeps the current toasts by Id and raises one event, carrying the
 * toast, whenever one is added, replaced or removed.
 */
using System;
using System.Collections.Concurrent;
using AppearanceElementsApp.Models.Toasts;

namespace AppearanceElementsApp.Business.Services.App;

public class ToasterService
{
    public static ToasterService Instance => _instance.Value;
    private static readonly Lazy<ToasterService> _instance = new(() => new ToasterService());
    public event Action<ToastBase>? ToastsUpdatedAction;
    public readonly ConcurrentDictionary<Guid, ToastBase> Toasts = new();

    private ToasterService()
    {
    }

    private void ToastsUpdated(ToastBase toast)
    {
        ToastsUpdatedAction?.Invoke(toast);
    }

    public void AddToast(ToastBase toast)
    {
        // A toast with an existing Id replaces the stored one; timed toasts start their timer
        // here.
        Toasts[toast.Id] = toast;
        if (toast is ToastTimed toastTimed)
        {
            toastTimed.StartTimer();
        }
        ToastsUpdated(toast);
    }

    public void RemoveToast(Guid id)
    {
        // Removing an unknown id raises no event.
        if (Toasts.TryRemove(id, out ToastBase? toast))
        {
            ToastsUpdated(toast);
        }
    }
}
