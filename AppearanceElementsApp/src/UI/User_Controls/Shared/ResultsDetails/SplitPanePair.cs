using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ResultsDetails;

/// <summary>Which persisted ratio a <see cref="SplitPanePair"/> links to.</summary>
public enum SplitRatioSetting
{
    /// <summary>
    /// Each value maps to its own User property. WriteRatio and ReadRatio send any unlisted value
    /// to DetailsColumnsRatio.
    /// </summary>
    DetailsColumns,
    BoringImageData,
    PreviewResultsRail
}

/// <summary>
/// Two panes side by side with a draggable handle between them, the split ratio saved per user
/// under the chosen <see cref="Setting"/> or defaulting to <see cref="InitialRatio"/>.
/// <see cref="IsLeftCollapsed"/> hides the left pane so the right pane fills the control with no
/// handle, and both panes' minimum widths can be set from the control.
/// </summary>
public class SplitPanePair : PersistedSplitControl
{
    private ColumnDefinition? _leftColumn;
    private ColumnDefinition? _rightColumn;
    private GridSplitter? _splitter;

    // The left pane's own minimum, cached so expanding out of a collapse can restore it;
    // seeded from LeftMinWidth the first time the template is applied.
    private double _leftMinWidth;

    public static readonly DependencyProperty LeftProperty =
        DependencyProperty.Register(nameof(Left), typeof(object), typeof(SplitPanePair), new PropertyMetadata(null));

    public static readonly DependencyProperty RightProperty =
        DependencyProperty.Register(nameof(Right), typeof(object), typeof(SplitPanePair), new PropertyMetadata(null));

    /// <summary>
    /// Switching setting immediately reapplies the sizes using the other stored ratio.
    /// </summary>
    public static readonly DependencyProperty SettingProperty =
        DependencyProperty.Register(nameof(Setting), typeof(SplitRatioSetting), typeof(SplitPanePair),
            new PropertyMetadata(SplitRatioSetting.DetailsColumns, (d, _) => ((SplitPanePair)d).ApplyStoredRatio()));

    public static readonly DependencyProperty InitialRatioProperty =
        DependencyProperty.Register(nameof(InitialRatio), typeof(double), typeof(SplitPanePair),
            new PropertyMetadata(0.5, (d, _) => ((SplitPanePair)d).ApplyStoredRatio()));

    public static readonly DependencyProperty IsLeftCollapsedProperty =
        DependencyProperty.Register(nameof(IsLeftCollapsed), typeof(bool), typeof(SplitPanePair),
            new PropertyMetadata(false, (d, _) => ((SplitPanePair)d).ApplyStoredRatio()));

    /// <summary>
    /// NaN is the default, so the template's column minimum stays in force until a width is set.
    /// </summary>
    public static readonly DependencyProperty LeftMinWidthProperty =
        DependencyProperty.Register(nameof(LeftMinWidth), typeof(double), typeof(SplitPanePair),
            new PropertyMetadata(double.NaN, (d, _) => ((SplitPanePair)d).ApplyStoredRatio()));

    public static readonly DependencyProperty RightMinWidthProperty =
        DependencyProperty.Register(nameof(RightMinWidth), typeof(double), typeof(SplitPanePair),
            new PropertyMetadata(double.NaN, (d, _) => ((SplitPanePair)d).ApplyStoredRatio()));

    static SplitPanePair() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPanePair),
            new FrameworkPropertyMetadata(typeof(SplitPanePair)));

    public object? Left
    {
        get => GetValue(LeftProperty);
        set => SetValue(LeftProperty, value);
    }

    public object? Right
    {
        get => GetValue(RightProperty);
        set => SetValue(RightProperty, value);
    }

    public SplitRatioSetting Setting
    {
        get => (SplitRatioSetting)GetValue(SettingProperty);
        set => SetValue(SettingProperty, value);
    }

    /// <summary>The ratio used when nothing is stored for this split yet.</summary>
    public double InitialRatio
    {
        get => (double)GetValue(InitialRatioProperty);
        set => SetValue(InitialRatioProperty, value);
    }

    /// <summary>
    /// When set, hides the left pane and removes the handle, and the right pane fills the
    /// control - without touching the right pane's own minimum width.
    /// </summary>
    public bool IsLeftCollapsed
    {
        get => (bool)GetValue(IsLeftCollapsedProperty);
        set => SetValue(IsLeftCollapsedProperty, value);
    }

    /// <summary>The left pane's minimum width; NaN leaves it entirely up to the template.</summary>
    public double LeftMinWidth
    {
        get => (double)GetValue(LeftMinWidthProperty);
        set => SetValue(LeftMinWidthProperty, value);
    }

    /// <summary>The right pane's minimum width; NaN leaves it entirely up to the template.</summary>
    public double RightMinWidth
    {
        get => (double)GetValue(RightMinWidthProperty);
        set => SetValue(RightMinWidthProperty, value);
    }

    /// <summary>
    /// Also used for NaN ratios and for the double-click reset.
    /// </summary>
    protected override double DefaultRatio => InitialRatio;

    /// <summary>
    /// The stored ratio here is the left pane's share.
    /// </summary>
    protected override double ReadRatio(User user) => Setting switch
    {
        SplitRatioSetting.BoringImageData => user.BoringImageDataRatio,
        SplitRatioSetting.PreviewResultsRail => user.PreviewResultsRailRatio,
        _ => user.DetailsColumnsRatio
    };

    protected override void WriteRatio(User user, double ratio)
    {
        switch (Setting)
        {
            case SplitRatioSetting.BoringImageData:
                user.BoringImageDataRatio = ratio;
                break;
            case SplitRatioSetting.PreviewResultsRail:
                user.PreviewResultsRailRatio = ratio;
                break;
            default:
                user.DetailsColumnsRatio = ratio;
                break;
        }
    }

    /// <summary>
    /// Re-read the width dependency properties (in case a caller set or changed them after the
    /// template was applied) and re-apply the current ratio/collapse state to the columns.
    /// </summary>
    private void ApplyStoredRatio()
    {
        if (_leftColumn is null || _rightColumn is null)
        {
            return;
        }

        // Setting LeftMinWidth back to NaN keeps the last cached value.
        if (!double.IsNaN(LeftMinWidth))
        {
            _leftMinWidth = LeftMinWidth;
        }

        if (!double.IsNaN(RightMinWidth))
        {
            _rightColumn.MinWidth = RightMinWidth;
        }

        ApplySizes(StoredRatio);
    }

    protected override double CurrentRatio => _leftColumn is not null && _rightColumn is not null
        ? StarShare(_leftColumn, _leftColumn.Width, _rightColumn.Width)
        : double.NaN;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _leftColumn = GetTemplateChild("PART_LeftColumn") as ColumnDefinition;
        _rightColumn = GetTemplateChild("PART_RightColumn") as ColumnDefinition;
        _splitter = GetTemplateChild("PART_Splitter") as GridSplitter;

        // This is captured before ApplySizes can zero the column's MinWidth during a collapse.
        // Otherwise collapsing first would lose the template's minimum.
        _leftMinWidth = double.IsNaN(LeftMinWidth) ? (_leftColumn?.MinWidth ?? 0) : LeftMinWidth;

        if (_rightColumn is not null && !double.IsNaN(RightMinWidth))
        {
            _rightColumn.MinWidth = RightMinWidth;
        }

        AttachSplitter(_splitter);
        // Property callbacks that fired before the template return early, so the current state is
        // applied here.
        ApplySizes(StoredRatio);
    }

    protected override void ApplySizes(double ratio)
    {
        if (_leftColumn is null || _rightColumn is null)
        {
            return;
        }

        if (IsLeftCollapsed)
        {
            // MinWidth is zeroed as well, or the column's minimum would keep the left pane
            // visible. _leftMinWidth still holds the value to restore.
            _leftColumn.MinWidth = 0;
            _leftColumn.Width = new GridLength(0);
            _rightColumn.Width = new GridLength(1, GridUnitType.Star);

            if (_splitter is not null)
            {
                _splitter.Visibility = Visibility.Collapsed;
            }

            return;
        }

        // Restores the cached minimum after a collapse.
        _leftColumn.MinWidth = _leftMinWidth;
        _leftColumn.Width = new GridLength(ratio, GridUnitType.Star);
        _rightColumn.Width = new GridLength(1.0 - ratio, GridUnitType.Star);

        if (_splitter is not null)
        {
            _splitter.Visibility = Visibility.Visible;
        }
    }
}
