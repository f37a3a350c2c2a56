using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AppearanceElementsApp.Core.Base.Helpers;

/// <summary>
/// An ObservableCollection that can temporarily suppress CollectionChanged
/// and PropertyChanged notifications during batch updates.
/// Raising a Reset when resuming notifications.
/// </summary>
/// <typeparam name="T">The type of items in the collection.</typeparam>
public class SuppressibleObservableCollection<T> : ObservableCollection<T>
{
    private bool _suppressNotifications;

    /// <summary>
    /// Begins batch updates by suppressing notifications until resumed.
    /// </summary>
    public void SuspendNotifications() => _suppressNotifications = true;

    /// <summary>
    /// Ends batch updates and raises a Reset notification 
    /// to allow the UI to update all bindings at once.
    /// </summary>
    public void ResumeNotifications(bool suppressFinalEvent = false)
    {
        // The flag must be cleared first, or the OnCollectionChanged override would swallow the
        // Reset raised below.
        _suppressNotifications = false;
        // If suppressFinalEvent is true, listeners are never told about changes made while
        // suspended.
        if (!suppressFinalEvent)
        {
            // Raise one Reset event to allow bindings to update
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Events raised during suspension are dropped, not queued; the single Reset on resume
        // stands in for all of them.
        if (!_suppressNotifications)
            base.OnCollectionChanged(e);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (!_suppressNotifications)
            base.OnPropertyChanged(e);
    }
}
