/*
 * Stacks a table row above a details row and sizes them with star heights taken from a per-user
 * ratio stored in User.DetailsPanelRatio. OnApplyTemplate finds the template parts, hands the
 * splitter to the base class, then calls ApplyLayout. After that, a finished drag saves
 * CurrentRatio and a double-click resets the split to DefaultRatio. Changing DetailsVisibility
 * runs ApplyLayout again, which either folds the details row to zero or re-applies the stored
 * ratio. Until both rows are found, every sizing call returns without doing anything.
 */
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ResultsDetails;

/// <summary>
/// A two-area control with a drag handle between a main table and a details area that can be
/// hidden. The split ratio is saved per user; double-click resets it to the default.
/// </summary>
public class SplitDetailsPanel : PersistedSplitControl
{
    /// <summary>
    /// Applied only while details are expanded; ApplyLayout clears it when collapsing so the row
    /// can shrink to zero.
    /// </summary>
    private const double DetailsMinHeight = 150;
    private RowDefinition? _tableRow;
    private RowDefinition? _detailsRow;
    private GridSplitter? _splitter;
    private FrameworkElement? _detailsHost;

    public static readonly DependencyProperty TableProperty =
        DependencyProperty.Register(nameof(Table), typeof(object), typeof(SplitDetailsPanel), new PropertyMetadata(null));

    public static readonly DependencyProperty DetailsProperty =
        DependencyProperty.Register(nameof(Details), typeof(object), typeof(SplitDetailsPanel), new PropertyMetadata(null));

    /// <summary>
    /// Defaults to Collapsed, so details stay hidden until set Visible; a change before the
    /// template is applied is harmless because ApplyLayout returns while the rows are null.
    /// </summary>
    public static readonly DependencyProperty DetailsVisibilityProperty =
        DependencyProperty.Register(nameof(DetailsVisibility), typeof(Visibility), typeof(SplitDetailsPanel),
            new PropertyMetadata(Visibility.Collapsed,
                (d, _) => ((SplitDetailsPanel)d).ApplyLayout()));

    static SplitDetailsPanel() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitDetailsPanel),
            new FrameworkPropertyMetadata(typeof(SplitDetailsPanel)));

    public object? Table
    {
        get => GetValue(TableProperty);
        set => SetValue(TableProperty, value);
    }

    public object? Details
    {
        get => GetValue(DetailsProperty);
        set => SetValue(DetailsProperty, value);
    }

    public Visibility DetailsVisibility
    {
        get => (Visibility)GetValue(DetailsVisibilityProperty);
        set => SetValue(DetailsVisibilityProperty, value);
    }

    /// <summary>
    /// Gives details 40% and the table 60%, and is also the double-click reset value; it lies
    /// inside the base clamp band of 0.15 to 0.85.
    /// </summary>
    protected override double DefaultRatio => 0.4;

    protected override double ReadRatio(User user) => user.DetailsPanelRatio;

    protected override void WriteRatio(User user, double ratio) => user.DetailsPanelRatio = ratio;

    /// <summary>
    /// Details is the primary share, matching ApplySizes: details 0.4* and table 0.6* give 0.4; a
    /// pixel height, as when collapsed, yields NaN, and the drag is not saved.
    /// </summary>
    protected override double CurrentRatio => _tableRow is not null && _detailsRow is not null
        ? StarShare(_detailsRow, _detailsRow.Height, _tableRow.Height)
        : double.NaN;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _tableRow = GetTemplateChild("PART_TableRow") as RowDefinition;
        _detailsRow = GetTemplateChild("PART_DetailsRow") as RowDefinition;
        _splitter = GetTemplateChild("PART_Splitter") as GridSplitter;
        _detailsHost = GetTemplateChild("PART_DetailsHost") as FrameworkElement;

        // Unhooks any splitter from an earlier template so handlers are not attached twice.
        AttachSplitter(_splitter);
        ApplyLayout();
    }

    protected override void ApplySizes(double ratio)
    {
        if (_tableRow is null || _detailsRow is null)
        {
            return;
        }

        _detailsRow.MinHeight = DetailsMinHeight;
        // A ratio of 0.3 gives details 0.3* and the table 0.7*.
        _detailsRow.Height = new GridLength(ratio, GridUnitType.Star);
        _tableRow.Height = new GridLength(1.0 - ratio, GridUnitType.Star);
    }

    private void ApplyLayout()
    {
        if (_tableRow is null || _detailsRow is null)
        {
            return;
        }

        // Any value but Visible, including Hidden, counts as collapsed, and Hidden is turned into
        // Collapsed for the splitter and the host.
        var expanded = DetailsVisibility == Visibility.Visible;
        var visibility = expanded ? Visibility.Visible : Visibility.Collapsed;

        if (_splitter is not null)
        {
            _splitter.Visibility = visibility;
        }

        if (_detailsHost is not null)
        {
            _detailsHost.Visibility = visibility;
        }

        if (!expanded)
        {
            // MinHeight must drop first, or the 150 minimum would keep the row open.
            _detailsRow.MinHeight = 0;
            _detailsRow.Height = new GridLength(0);
            _tableRow.Height = new GridLength(1, GridUnitType.Star);
            return;
        }

        // Re-expanding uses the saved, clamped user ratio, or 0.4 when there is no current user.
        ApplySizes(StoredRatio);
    }
}
