/*
 * Exposes a side panel's settings as dependency properties so a parent view can bind them:
 * availability flags, a nullable calibration status and command slots. The control holds no logic
 * of its own; each wrapper only reads and writes the WPF property store through GetValue and
 * SetValue, so values from bindings, styles or local assignment all land in the same registered
 * property. The availability flags default to false, the measurement-button flag defaults to true,
 * and the status and commands stay null until a parent supplies them.
 */
using AppearanceElementsApp.Models.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.LeftPanel;

public partial class LeftPanelUserControl : UserControl
{
    public LeftPanelUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Defaults to false, so measurement stays unavailable until a parent binds or sets it.
    /// </summary>
    public static readonly DependencyProperty IsMeasureAvailableProperty =
        DependencyProperty.Register(nameof(IsMeasureAvailable), typeof(bool), typeof(LeftPanelUserControl),
            new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Bindings go straight to the registered property and skip this wrapper's setter, so any extra
    /// logic placed here would not run for bound values.
    /// </summary>
    public bool IsMeasureAvailable
    {
        get => (bool)GetValue(IsMeasureAvailableProperty);
        set => SetValue(IsMeasureAvailableProperty, value);
    }

    public static readonly DependencyProperty IsCalibrationAvailableProperty =
        DependencyProperty.Register(nameof(IsCalibrationAvailable), typeof(bool), typeof(LeftPanelUserControl),
            new FrameworkPropertyMetadata(false));

    public bool IsCalibrationAvailable
    {
        get => (bool)GetValue(IsCalibrationAvailableProperty);
        set => SetValue(IsCalibrationAvailableProperty, value);
    }

    /// <summary>
    /// A nullable enum with a null default lets the panel represent a missing status apart from
    /// every CalibrationStatus value.
    /// </summary>
    public static readonly DependencyProperty CalibrationIconProperty =
        DependencyProperty.Register(nameof(CalibrationIcon), typeof(CalibrationStatus?), typeof(LeftPanelUserControl),
            new FrameworkPropertyMetadata(null));

    public CalibrationStatus? CalibrationIcon
    {
        // The cast to the nullable type accepts the null default held in the property store.
        get => (CalibrationStatus?)GetValue(CalibrationIconProperty);
        set => SetValue(CalibrationIconProperty, value);
    }

    public static readonly DependencyProperty IsPreviewAvailableProperty =
        DependencyProperty.Register(nameof(IsPreviewAvailable), typeof(bool), typeof(LeftPanelUserControl),
            new FrameworkPropertyMetadata(false));

    public bool IsPreviewAvailable
    {
        get => (bool)GetValue(IsPreviewAvailableProperty);
        set => SetValue(IsPreviewAvailableProperty, value);
    }
    
    /// <summary>
    /// Unlike the availability flags, this defaults to true, so the measurement button shows unless
    /// a parent turns it off.
    /// </summary>
    public static readonly DependencyProperty IsMeasurementButtonVisibleProperty =
        DependencyProperty.Register(nameof(IsMeasurementButtonVisible), typeof(bool), typeof(LeftPanelUserControl),
            new FrameworkPropertyMetadata(true));

    public bool IsMeasurementButtonVisible
    {
        get => (bool)GetValue(IsMeasurementButtonVisibleProperty);
        set => SetValue(IsMeasurementButtonVisibleProperty, value);
    }

    /// <summary>
    /// Command slots use UIPropertyMetadata with a null default and stay null until a parent
    /// supplies a command.
    /// </summary>
    public static readonly DependencyProperty ShowCalibrationManagerCommandProperty =
        DependencyProperty.Register(nameof(ShowCalibrationManagerCommand), typeof(ICommand), typeof(LeftPanelUserControl),
            new UIPropertyMetadata(null));
    
    public ICommand ShowCalibrationManagerCommand
    {
        get => (ICommand)GetValue(ShowCalibrationManagerCommandProperty);
        set => SetValue(ShowCalibrationManagerCommandProperty, value);
    }
    
    public static readonly DependencyProperty NavigateToTableCommandProperty =
        DependencyProperty.Register(nameof(NavigateToTableCommand), typeof(ICommand), typeof(LeftPanelUserControl),
            new UIPropertyMetadata(null));

    public ICommand NavigateToTableCommand
    {
        get => (ICommand)GetValue(NavigateToTableCommandProperty);
        set => SetValue(NavigateToTableCommandProperty, value);
    }

    public static readonly DependencyProperty NavigateToPreviewCommandProperty =
        DependencyProperty.Register(nameof(NavigateToPreviewCommand), typeof(ICommand), typeof(LeftPanelUserControl),
            new UIPropertyMetadata(null));

    public ICommand NavigateToPreviewCommand
    {
        get => (ICommand)GetValue(NavigateToPreviewCommandProperty);
        set => SetValue(NavigateToPreviewCommandProperty, value);
    }

    /// <summary>
    /// Follows the same pattern as the other command slots: null until bound by the parent.
    /// </summary>
    public static readonly DependencyProperty ShowControl2DManagerCommandProperty =
        DependencyProperty.Register(nameof(ShowControl2DManagerCommand), typeof(ICommand), typeof(LeftPanelUserControl),
            new UIPropertyMetadata(null));

    public ICommand ShowControl2DManagerCommand
    {
        get => (ICommand)GetValue(ShowControl2DManagerCommandProperty);
        set => SetValue(ShowControl2DManagerCommandProperty, value);
    }
}
