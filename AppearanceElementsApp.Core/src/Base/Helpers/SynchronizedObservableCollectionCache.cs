/*
 * Keeps an immutable list as the authoritative copy of a collection and mirrors it into a
 * SuppressibleObservableCollection on a dispatcher's thread. Reads use the current snapshot
 * without locking, while each write swaps in a new list under a lock and then updates the target.
 * In rebuild mode the target is cleared and refilled from a snapshot with notifications suspended,
 * producing one Reset. In incremental mode the matching single change is posted to the dispatcher
 * without waiting. AddRange and ReplaceRange always rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Threading;

namespace AppearanceElementsApp.Core.Base.Helpers;

public class SynchronizedObservableCollectionCache<T>(SuppressibleObservableCollection<T> target, Dispatcher? dispatcher, bool incrementalUpdates = false)
{
    // --- cache (immutable, thread-safe for reads) ---
    private ImmutableList<T> _cache = ImmutableList<T>.Empty;
    // --- lock ---
    private readonly object _lock = new();
    /// <summary>
    /// Reads take no lock and see whichever list was last assigned.
    /// </summary>
    public int Count => _cache.Count;
    public T this[int index]
    {
        get => _cache[index];
        set
        {
            lock (_lock)
            {
                _cache = _cache.SetItem(index, value);
                // An incremental set is posted asynchronously, so the target can briefly lag the
                // cache. A rebuild instead waits for the dispatcher while the lock is still held.
                if (incrementalUpdates) PostWithDispatcher(() => target[index] = value);
                else UpdateTargetCore();
            }
        }
    }


    public void UpdateTarget()
    {
        lock (_lock)
        {
            UpdateTargetCore();
        }
    }

    private void UpdateTargetCore()
    {
        // The list is captured once so the dispatcher callback copies one fixed version of the
        // cache.
        var snapshot = _cache;
        ExecuteWithDispatcher(() =>
        {
            // Suspending turns the clear and every add into a single Reset, raised by
            // ResumeNotifications.
            target.SuspendNotifications();
            target.Clear();
            foreach (var item in snapshot)
                target.Add(item);

            target.ResumeNotifications();
        });
    }

    private void ExecuteWithDispatcher(Action action)
    {
        if (dispatcher == null)
        {
            action();
            return;
        }
        if (dispatcher.CheckAccess()) action();
        else dispatcher.Invoke(action, DispatcherPriority.Normal);
    }

    private void PostWithDispatcher(Action action)
    {
        // On the owning thread, or without a dispatcher, the change runs inline and keeps the
        // order of calls made on that thread.
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        _ = dispatcher.BeginInvoke(action);
    }

    public ImmutableList<T> Fetch() => _cache;

    // --- Mimic ObservableCollection API ---
    public void Insert(int index, T item, bool updateTarget = true)
    {
        lock (_lock)
        {
            _cache = _cache.Insert(index, item);
            if (updateTarget)
                ApplyIncrementalOrRebuild(() => target.Insert(index, item));
        }
    }
    
    public void Remove(T item, bool updateTarget = true)
    {
        lock (_lock)
        {
            // Removes only the first equal item and does nothing if the item is absent;
            // target.Remove behaves the same way.
            _cache = _cache.Remove(item);
            if (updateTarget)
                ApplyIncrementalOrRebuild(() => target.Remove(item));
        }
    }

    public void Add(T item, bool updateTarget = true)
    {
        lock (_lock)
        {
            _cache = _cache.Add(item);
            if (updateTarget)
                ApplyIncrementalOrRebuild(() => target.Add(item));
        }
    }

    private void ApplyIncrementalOrRebuild(Action incrementalTargetOperation)
    {
        // Incremental changes replay the same index or item on the target, which assumes the
        // target already matches the cache. After writes made with updateTarget false, call
        // UpdateTarget to realign the two.
        if (incrementalUpdates)
        {
            PostWithDispatcher(incrementalTargetOperation);
            return;
        }

        UpdateTargetCore();
    }

    public void AddRange(IEnumerable<T> items, bool updateTarget = true)
    {
        lock (_lock)
        {
            _cache = _cache.AddRange(items);
            if (updateTarget) UpdateTargetCore();
        }
    }

    public void ReplaceRange(IEnumerable<T> items, bool updateTarget = true)
    {
        lock (_lock)
        {
            _cache = ImmutableList<T>.Empty.AddRange(items);
            if (updateTarget) UpdateTargetCore();
        }
    }

    public int IndexOf(T item) => _cache.IndexOf(item);

    public T? FirstOrDefault(Func<T, bool> predicate) => _cache.FirstOrDefault(predicate);
    
    public T First(Func<T, bool> predicate) => _cache.First(predicate);

    public void Move(int oldIndex, int newIndex, bool updateTarget = true)
    {
        lock (_lock)
        {
            // Moving index 0 to 2 in [a,b,c] first gives [b,c] and then [b,c,a], the same result
            // as ObservableCollection.Move.
            var item = _cache[oldIndex];
            _cache = _cache.RemoveAt(oldIndex);
            _cache = _cache.Insert(newIndex, item);
            if (updateTarget)
                ApplyIncrementalOrRebuild(() => target.Move(oldIndex, newIndex));
        }
    }

    public void Clear(bool updateTarget = true)
    {
        lock (_lock)
        {
            _cache = ImmutableList<T>.Empty;
            if (updateTarget)
                ApplyIncrementalOrRebuild(target.Clear);
        }
    }

    public bool Contains(T item) => _cache.Contains(item);
}
