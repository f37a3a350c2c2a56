using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ResultsDetails;

/// <summary>
/// Base for a draggable split between two areas whose ratio is remembered per user: drag to
/// resize (saved on release), double-click to reset. Where the sizes are applied and which
/// <see cref="User"/> property is written are supplied by concrete splitters.
/// </summary>
public abstract class PersistedSplitControl : Control
{
    /// <summary>
    /// Ratios are kept between 15% and 85% so neither side can be dragged or stored down to
    /// nothing. For example, a stored 0.9 is applied as 0.85.
    /// </summary>
    private const double MinRatio = 0.15;
    private const double MaxRatio = 0.85;
    private GridSplitter? _splitter;

    /// <summary>The ratio used before anything is stored for this split.</summary>
    protected abstract double DefaultRatio { get; }

    /// <summary>Reads this split's stored ratio off the current <see cref="User"/>.</summary>
    protected abstract double ReadRatio(User user);

    /// <summary>Writes this split's ratio onto the current <see cref="User"/>.</summary>
    protected abstract void WriteRatio(User user, double ratio);

    /// <summary>Applies the fractional size to the split's definitions.</summary>
    protected abstract void ApplySizes(double ratio);

    /// <summary>Reads the live first:remainder ratio off the split, for persisting a drag.</summary>
    protected abstract double CurrentRatio { get; }

    /// <summary>The current user's stored ratio, clamped; falls back to <see cref="DefaultRatio"/>.</summary>
    protected double StoredRatio
    {
        get
        {
            var user = UserService.Instance.CurrentUser;
            // The stored value is clamped too, so out-of-range or NaN data on the User cannot
            // break the layout.
            return Clamp(user is not null ? ReadRatio(user) : DefaultRatio);
        }
    }

    /// <summary>Clamps a ratio into the usable band, replacing NaN with the stored default.</summary>
    protected double Clamp(double ratio) => double.IsNaN(ratio) ? DefaultRatio : Math.Clamp(ratio, MinRatio, MaxRatio);

    /// <summary>
    /// Attach the control's <see cref="GridSplitter"/> so drags persist and a double-click resets;
    /// call from <c>OnApplyTemplate</c> once the splitter part is found.
    /// </summary>
    protected void AttachSplitter(GridSplitter? splitter)
    {
        // OnApplyTemplate can run more than once. Unhooking the previous splitter keeps handlers
        // from stacking or keeping an old part alive.
        if (_splitter is not null)
        {
            _splitter.DragCompleted -= Splitter_DragCompleted;
            _splitter.MouseDoubleClick -= Splitter_MouseDoubleClick;
        }

        _splitter = splitter;

        if (_splitter is not null)
        {
            _splitter.DragCompleted += Splitter_DragCompleted;
            _splitter.MouseDoubleClick += Splitter_MouseDoubleClick;
        }
    }

    private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        // NaN means the definitions are missing or not star-sized. Then nothing is saved.
        var ratio = CurrentRatio;

        if (double.IsNaN(ratio))
        {
            return;
        }

        Persist(Clamp(ratio));
    }

    private void Splitter_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ApplySizes(DefaultRatio);
        Persist(DefaultRatio);
        // Handled stops the double-click from also reaching parent controls.
        e.Handled = true;
    }

    private void Persist(double ratio)
    {
        var user = UserService.Instance.CurrentUser;

        // Changes under 0.001 are not saved, so a click without movement does not trigger a write.
        if (user is null || Math.Abs(ReadRatio(user) - ratio) < 0.001)
        {
            return;
        }

        WriteRatio(user, ratio);
        // The save runs fire-and-forget, so the UI thread does not wait on it.
        AsyncHelper.RunAndForget(UserService.Instance.SaveUsersAsync());
    }

    /// <summary>
    /// The fractional share of <paramref name="primary"/> between two star-sized grid lengths,
    /// or <c>NaN</c> if either isn't a star length or their sum is zero.
    /// </summary>
    protected static double StarShare(DefinitionBase primary, GridLength primaryLength, GridLength otherLength)
    {
        if (!primaryLength.IsStar || !otherLength.IsStar)
        {
            return double.NaN;
        }

        // For example, 2* and 3* give 2 / 5 = 0.4.
        var total = primaryLength.Value + otherLength.Value;

        return total <= 0 ? double.NaN : primaryLength.Value / total;
    }
}
