using System.Threading;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

/// <summary>
/// Re-entrancy aware defer state for a results service.
///
/// Defer regions may nest. Refreshes that are suppressed while a region is
/// open are recorded and handed back by the Leave that closes the outermost
/// region. The depth counter is changed with Interlocked operations.
/// </summary>
public sealed class DeferredRefreshState
{
    private int _depth;
    private volatile bool _batchRefresh;
    private volatile bool _resultRefresh;

    /// <summary>True while at least one defer region is open.</summary>
    public bool IsDeferring => Volatile.Read(ref _depth) > 0;

    public void Enter() => Interlocked.Increment(ref _depth);

    /// <summary>
    /// Closes a defer region. Returns true if it was the last one, in which
    /// case the flags were handed over and the caller must apply them.
    /// </summary>
    public bool Leave(out bool batchRefresh, out bool resultRefresh)
    {
        // Only the Leave that brings the depth to zero hands over the flags. Enter, Enter,
        // Record(true, false), Leave gives false with no flags, then the second Leave gives true
        // with batchRefresh true.
        if (Interlocked.Decrement(ref _depth) > 0)
        {
            batchRefresh = false;
            resultRefresh = false;
            return false;
        }

        // Flags are read and then cleared, so the next outermost region starts with nothing
        // pending.
        batchRefresh = _batchRefresh;
        resultRefresh = _resultRefresh;
        _batchRefresh = false;
        _resultRefresh = false;
        return true;
    }

    /// <summary>
    /// Records a refresh that was suppressed while deferring, to be replayed by
    /// the Leave that closes the outermost region. Returns false when no region
    /// is open, in which case the caller refreshes inline instead.
    /// </summary>
    public bool Record(bool batchRefresh, bool resultRefresh)
    {
        if (!IsDeferring)
        {
            return false;
        }

        // OR-ing means a later false argument never clears a refresh recorded earlier in the same
        // region.
        _batchRefresh |= batchRefresh;
        _resultRefresh |= resultRefresh;
        return true;
    }
}
