/*
 * Provides a panel control whose state comes entirely from dependency properties, so a hosting
 * view can bind values onto it. It exposes five boolean availability or visibility flags, a
 * nullable calibration status and five commands. Each CLR property is only a typed wrapper around
 * GetValue and SetValue on its registered field. The control holds no other state and has no logic
 * beyond InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.LeftPanel;

/// <summary>
/// Interaction logic for LeftPanelUserControl.xaml
/// </summary>
public partial class LeftPanelUserControl : UserControl
{
    /// <summary>
    /// Registered with a default of false and no metadata options, so a change triggers no layout
    /// or render invalidation flags.
    /// </summary>
    public static readonly DependencyProperty IsMeasureAvailableProperty = DependencyProperty.Register(
        nameof(IsMeasureAvailable), typeof(bool), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsCalibrationAvailableProperty = DependencyProperty.Register(
        nameof(IsCalibrationAvailable), typeof(bool), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// The nullable enum type lets the default be null, meaning no calibration status until one is
    /// bound or set.
    /// </summary>
    public static readonly DependencyProperty CalibrationIconProperty = DependencyProperty.Register(
        nameof(CalibrationIcon), typeof(CalibrationStatus?), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(default(CalibrationStatus?), FrameworkPropertyMetadataOptions.None
        ));

    public static readonly DependencyProperty IsPreviewAvailableProperty = DependencyProperty.Register(
        nameof(IsPreviewAvailable), typeof(bool), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// This is the only flag that defaults to true, so the measurement button's flag reads as shown
    /// unless a binding sets it to false.
    /// </summary>
    public static readonly DependencyProperty IsMeasurementButtonVisibleProperty = DependencyProperty.Register(
        nameof(IsMeasurementButtonVisible), typeof(bool), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsAlgorithmSelectionAvailableProperty = DependencyProperty.Register(
        nameof(IsAlgorithmSelectionAvailable), typeof(bool), typeof(LeftPanelUserControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Each command property defaults to null. Until a command is bound, reading the wrapper
    /// returns null.
    /// </summary>
    public static readonly DependencyProperty ShowCalibrationManagerCommandProperty = DependencyProperty.Register(
        nameof(ShowCalibrationManagerCommand), typeof(ICommand), typeof(LeftPanelUserControl),
        new UIPropertyMetadata(default(ICommand)));

    public static readonly DependencyProperty NavigateToTableCommandProperty = DependencyProperty.Register(
        nameof(NavigateToTableCommand), typeof(ICommand), typeof(LeftPanelUserControl),
        new UIPropertyMetadata(default(ICommand)));

    public static readonly DependencyProperty NavigateToPreviewCommandProperty = DependencyProperty.Register(
        nameof(NavigateToPreviewCommand), typeof(ICommand), typeof(LeftPanelUserControl),
        new UIPropertyMetadata(default(ICommand)));

    public static readonly DependencyProperty ShowAlgorithmManagerCommandProperty = DependencyProperty.Register(
        nameof(ShowAlgorithmManagerCommand), typeof(ICommand), typeof(LeftPanelUserControl),
        new UIPropertyMetadata(default(ICommand)));

    public static readonly DependencyProperty RecalculateMeasurementCommandProperty = DependencyProperty.Register(
        nameof(RecalculateMeasurementCommand), typeof(ICommand), typeof(LeftPanelUserControl),
        new UIPropertyMetadata(default(ICommand)));

    public LeftPanelUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WPF bindings and XAML set values through SetValue directly and bypass this setter, so any
    /// logic added here would not run for bound values.
    /// </summary>
    public bool IsMeasureAvailable
    {
        // DebuggerStepThrough makes the debugger step over these accessors instead of into them.
        [DebuggerStepThrough] get => (bool)GetValue(IsMeasureAvailableProperty);
        [DebuggerStepThrough] set => SetValue(IsMeasureAvailableProperty, value);
    }

    public bool IsCalibrationAvailable
    {
        [DebuggerStepThrough] get => (bool)GetValue(IsCalibrationAvailableProperty);
        [DebuggerStepThrough] set => SetValue(IsCalibrationAvailableProperty, value);
    }

    public CalibrationStatus? CalibrationIcon
    {
        // Casting the boxed value to the nullable type yields null when nothing is set.
        [DebuggerStepThrough] get => (CalibrationStatus?)GetValue(CalibrationIconProperty);
        [DebuggerStepThrough] set => SetValue(CalibrationIconProperty, value);
    }

    public bool IsPreviewAvailable
    {
        [DebuggerStepThrough] get => (bool)GetValue(IsPreviewAvailableProperty);
        [DebuggerStepThrough] set => SetValue(IsPreviewAvailableProperty, value);
    }

    public bool IsMeasurementButtonVisible
    {
        [DebuggerStepThrough] get => (bool)GetValue(IsMeasurementButtonVisibleProperty);
        [DebuggerStepThrough] set => SetValue(IsMeasurementButtonVisibleProperty, value);
    }

    public bool IsAlgorithmSelectionAvailable
    {
        [DebuggerStepThrough] get => (bool)GetValue(IsAlgorithmSelectionAvailableProperty);
        [DebuggerStepThrough] set => SetValue(IsAlgorithmSelectionAvailableProperty, value);
    }

    public ICommand ShowCalibrationManagerCommand
    {
        // The cast succeeds for null and for any ICommand implementation, since the property is
        // registered with type ICommand.
        [DebuggerStepThrough] get => (ICommand)GetValue(ShowCalibrationManagerCommandProperty);
        [DebuggerStepThrough] set => SetValue(ShowCalibrationManagerCommandProperty, value);
    }

    public ICommand NavigateToTableCommand
    {
        [DebuggerStepThrough] get => (ICommand)GetValue(NavigateToTableCommandProperty);
        [DebuggerStepThrough] set => SetValue(NavigateToTableCommandProperty, value);
    }

    public ICommand NavigateToPreviewCommand
    {
        [DebuggerStepThrough] get => (ICommand)GetValue(NavigateToPreviewCommandProperty);
        [DebuggerStepThrough] set => SetValue(NavigateToPreviewCommandProperty, value);
    }

    public ICommand ShowAlgorithmManagerCommand
    {
        [DebuggerStepThrough] get => (ICommand)GetValue(ShowAlgorithmManagerCommandProperty);
        [DebuggerStepThrough] set => SetValue(ShowAlgorithmManagerCommandProperty, value);
    }

    public ICommand RecalculateMeasurementCommand
    {
        [DebuggerStepThrough] get => (ICommand)GetValue(RecalculateMeasurementCommandProperty);
        [DebuggerStepThrough] set => SetValue(RecalculateMeasurementCommandProperty, value);
    }
}
